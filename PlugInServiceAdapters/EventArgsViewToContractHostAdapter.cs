using System;

using System.AddIn.Pipeline;

using ServiceContracts;

using RalbeBexCommon;

namespace PlugInServiceAdapters
{
    public class EventArgsViewToContractHostAdapter : ContractBase, IEventArgsContract
    {
        EventArgs _view;

        public PlugInEventData EventData
        {
            get { return ((PlugInNotificationEventArgs)_view).EventData; }
        }

        public string CustomPlugInData
        {
            get { return ((PlugInNotificationEventArgs)_view).CustomPlugInData; }
        }

        public EventArgsViewToContractHostAdapter(EventArgs view)
            : base()
        {
            _view = view;
        }
    }
}
