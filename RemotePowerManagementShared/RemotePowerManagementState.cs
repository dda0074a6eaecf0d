/*
 * Describes the shutdown-notification state for one system, marked for both classic and
 * data-contract serialization.
 */
using System;
using System.Runtime.Serialization;

namespace RemotePowerManagementShared
{
    [Serializable]
    [DataContract]
    public class RemotePowerManagementState
    {
        /// <summary>
        /// Data-contract serialization includes only members marked DataMember, so any new property
        /// needs this attribute too.
        /// </summary>
        [DataMember]
        public bool ShowUserShutdownNotification { get; set; }

        [DataMember]
        public int WaitingTime { get; set; }

        [DataMember]
        public int SystemID { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }
    }
}
