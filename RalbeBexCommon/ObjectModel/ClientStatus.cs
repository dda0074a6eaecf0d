using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon.ObjectModel
{
    /// <summary>
    /// Associates a Client System with a status string. This object should be used by IP modules to communicate progress to the UI.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClientStatus
    {
        private Client _ClientSystem;
        private string _StatusString;

        /// <summary>
        /// For serialization.
        /// </summary>
        public ClientStatus()
        {
        }

        /// <summary>
        /// Instantiate a new ClientStatus object and populate the Client and StatusString fields.
        /// </summary>
        /// <param name="client">the Client System.</param>
        /// <param name="status">the status string.</param>
        public ClientStatus(Client client, string status)
        {
            ClientSystem = client;
            StatusString = status;
        }

        /// <summary>
        /// Get or Set the Client.
        /// </summary>
        [DataMember]
        public Client ClientSystem
        {
            get { return _ClientSystem; }
            internal set { _ClientSystem = value; }
        }

        /// <summary>
        /// Get or Set the StatusString.
        /// </summary>
        [DataMember]
        public string StatusString
        {
            get { return _StatusString; }
            internal set { _StatusString = value; }
        }
    }
}
