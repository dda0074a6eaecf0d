using System;
using ServicePlugInViews;
using System.AddIn.Pipeline;
using ServiceContracts;
using RalbeBexCommon;

namespace ServicePlugInAdapters
{
    /// <summary>
    /// This proxy/adapter class converts from the application side contract to the View's strongly typed interface.
    /// It also prevents the underlying contract object from being released by holding a ContractHandle to it.
    /// </summary>
    [HostAdapter]
    [Serializable]
    public class ServicePlugInAdapter : IServicePlugIn
    {
        private IServicePlugInContract _contract;
        private ContractHandle _handle;

        // local event proxy variable
        private EventHandlerViewToContractHostAdapter _servicePlugInEvent_Handler;

        public ServicePlugInAdapter(IServicePlugInContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public Guid PlugInId
        {
            get
            {
                return _contract.PlugInId;
            }
        }

        public void SetPlugInState(PlugInState stateInfo)
        {
            _contract.SetPlugInState(stateInfo);
        }

        public PlugInState GetPlugInState()
        {
            return _contract.GetPlugInState();
        }

        public void EnableNotification(int notificationId, bool enable)
        {
            _contract.EnableNotification(notificationId, enable);
        }

        /// <summary>
        /// Event to add or remove plug-in from the event.
        /// </summary>
        public event EventHandler<PlugInNotificationEventArgs> ServicePlugInEvent
        {
            add
            {
                if (_servicePlugInEvent_Handler == null)
                {
                    // (1) create strongly typed handler to wrap AddIn event, which is detectable across the AppDomains
                    _servicePlugInEvent_Handler = new EventHandlerViewToContractHostAdapter(this);
                    // (2) subscribe with the Application
                    _contract.ServicePlugInEventAdd(_servicePlugInEvent_Handler);
                }
                // (3) subscribe with the Service Plugin View Event
                _servicePlugInEvent_Handler._event += value;
            }
            remove
            {
                if (_servicePlugInEvent_Handler == null) return;
                // (4) Remove handler from this view
                _servicePlugInEvent_Handler._event -= value;

                // (5) If last subscriber is now removed, we can disconnect from Application side
                if (_servicePlugInEvent_Handler._event == null)
                {
                    _contract.ServicePlugInEventRemove(_servicePlugInEvent_Handler);
                    _servicePlugInEvent_Handler = null;
                }
            }
        }


        
       


       
    }
}
