/*
 * Exposes a plug-in service view to the host as a contract, forwarding each member straight to the
 * wrapped IPlugInService. Event subscriptions arrive as IEventHandlerContract objects and are
 * wrapped in view-side delegates. A dictionary keyed by the contract keeps each wrapper so that a
 * later remove can detach the same delegate.
 */
using System;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.AddIn.Contract;

using ServiceContracts;

using RalbeBexCommon;
using PlugInServiceViews;

namespace PlugInServiceAdapters
{
    [AddInAdapter]
    public class PlugInServiceAdapter : ContractBase, IServicePlugInContract
    {
        private IPlugInService _view;

        public PlugInServiceAdapter(IPlugInService view)
            : base()
        {
            _view = view;
        }

        public Guid PlugInId
        {
            get { return _view.PlugInId; }
        }

        public virtual void SetPlugInState(RalbeBexCommon.PlugInState stateInfo)
        {
            _view.SetPlugInState(stateInfo);
        }

        public virtual RalbeBexCommon.PlugInState GetPlugInState()
        {
            return _view.GetPlugInState();
        }

        public void EnableNotification(int notificationId, bool enable)
        {
            _view.EnableNotification(notificationId, enable);
        }

        // remember the mappings between contracts and event handlers
        Dictionary<IEventHandlerContract, EventHandler<PlugInNotificationEventArgs>> ServiceEvent_handlers = new Dictionary<IEventHandlerContract, EventHandler<PlugInNotificationEventArgs>>();
     
        public void ServicePlugInEventAdd(IEventHandlerContract handler)
        {
            // Each add builds a new wrapper delegate. Adding the same contract twice attaches two
            // delegates, but the dictionary keeps only the last, so a single remove detaches just
            // that one.
            EventHandler<PlugInNotificationEventArgs> viewHandler = new EventHandlerContractToViewAddInAdapter(handler).Handler;

            _view.ServicePlugInEvent += viewHandler;
            ServiceEvent_handlers[handler] = viewHandler;
        }

        public void ServicePlugInEventRemove(IEventHandlerContract handler)
        {
            EventHandler<PlugInNotificationEventArgs> viewHandler = null;
            // A contract that is not in the map is ignored, so removing it twice, or removing one
            // never added, does nothing.
            if (ServiceEvent_handlers.TryGetValue(handler, out viewHandler))
            {
                ServiceEvent_handlers.Remove(handler);
                _view.ServicePlugInEvent -= viewHandler;
            }
        }
    }
}
