using System;

namespace RalbeBexCommon.ObjectModel
{
    /// <summary>
    /// Event Args that the server will fire off when clients fire off events into the PlugInBroker
    /// </summary>
    public class PlugInEventArgs : EventArgs
    {
        public PlugInEventArgs(PlugInData plugin, PluginEventType type)
        {
            PlugIn = plugin;
            EventType = type;
        }
        
        public PlugInData PlugIn { get; set; }

        /// <summary>
        /// The type of event that occurred.
        /// </summary>
        public PluginEventType EventType { get; set; }
    }
}
