/*
 * Carries a plug-in's identifier together with its previous and new status text, set once by the
 * constructor and read-only afterwards.
 */
using System;

namespace RalbeBexCommon.ObjectModel
{
    public class PlugInStatusChangedEventArgs : EventArgs
    {
        public PlugInStatusChangedEventArgs(Guid plugInId, string oldStatus, string newStatus)
        {
            PlugInId = plugInId;
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }

        public Guid PlugInId { get; private set; }

        public string OldStatus { get; private set; }

        public string NewStatus { get; private set; }
    }
}
