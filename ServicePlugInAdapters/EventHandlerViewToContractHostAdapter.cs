#pragma warning disable 1591

namespace ServicePlugInAdapters
{
    using System;
    using System.AddIn.Pipeline;
    using RalbeBexCommon;
    using ServiceContracts;

    /// <summary>
    /// This proxy/adapter class converts the Event Contracts on the application (Contract) side to View strong types
    /// </summary>
    public class EventHandlerViewToContractHostAdapter : ContractBase, IEventHandlerContract
    {
        // This is the event to which plug-ins can subscribe
        internal EventHandler<PlugInNotificationEventArgs> _event;

        // This is the sender of the event
        private object _sender;
        public EventHandlerViewToContractHostAdapter(object sender)
        {
            _sender = sender;
        }

        public void Handler(IEventArgsContract args)
        {
            // Make sure to use BeginInvoke when invoking a delegate across the AppDomain boundary,
            // otherwise you'll hang the Plugin application
            if (_event != null)
            {
                PlugInNotificationEventArgs viewArgs = new EventArgsContractToViewHostAdapter(args);
                foreach (EventHandler<PlugInNotificationEventArgs> subscriber in _event.GetInvocationList())
                    subscriber.BeginInvoke(_sender, viewArgs, null, null);
            }
        }

    }

   
}

#pragma warning restore 1591
