/*
 * Carries the removed Client to event handlers; the constructor stores it, and the property stays
 * settable.
 */
using System;

namespace RalbeBexCommon.ObjectModel
{
    //event args of client removed event
    public class ClientRemovedEventArgs : System.EventArgs
    {
        public ClientRemovedEventArgs(Client client)
        {
            Client = client;
        }
        public Client Client
        {
            get;
            set;
        }
    }
}
