/*
 * Abstract event data for a client store change; subclasses supply the updated, added and removed
 * Client.
 */
using System;

namespace RalbeBexCommon.ObjectModel
{
    public abstract class ClientStoreUpdatedEventArgs : System.EventArgs
    {
        public abstract Client UpdatedClient { get; }
        public abstract Client AddedClient { get; }
        public abstract Client RemovedClient { get; }
    }
}
