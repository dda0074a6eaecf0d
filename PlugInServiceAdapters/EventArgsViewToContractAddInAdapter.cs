/*
 * Wraps an add-in side EventArgs as an IEventArgsContract, so its event data and custom plug-in
 * data can cross the contract boundary.
 */
using System;

using System.AddIn.Pipeline;

using ServiceContracts;

using RalbeBexCommon;

namespace PlugInServiceAdapters
{
    public class EventArgsViewToContractAddInAdapter : ContractBase, IEventArgsContract
    {
        EventArgs _view;

        public PlugInEventData EventData
        {
            // Both properties cast on each read, so they throw InvalidCastException unless the
            // wrapped args are PlugInNotificationEventArgs.
            get { return ((PlugInNotificationEventArgs)_view).EventData; }
        }

        public string CustomPlugInData
        {
            get { return ((PlugInNotificationEventArgs)_view).CustomPlugInData; }
        }

        public EventArgsViewToContractAddInAdapter(EventArgs view)
            : base()
        {
            _view = view;
        }
    }
}
