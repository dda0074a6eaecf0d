/*
 * Wraps a RemotePowerManagementEvent for the host's notification channel. The event travels as
 * Base64 text of its BinaryFormatter bytes in CustomPlugInData, while EventData holds the routing
 * fields that the sender fills in.
 */
using System;
using System.AddIn;

using RalbeBexCommon;
using RemotePowerManagementShared;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RemotePowerManagement.ServicePlugIn
{
    internal class ServicePlugInEventArgs : PlugInNotificationEventArgs
    {
        private string _status;
        private PlugInEventData _data;

        private string _rpmEvent;

        /// <summary>
        /// The event object is serialized here, so changes the caller makes to it afterwards are
        /// not carried. EventData starts empty, and ServicePlugIn sets its NotificationId and
        /// PlugInId.
        /// </summary>
        public ServicePlugInEventArgs(string status, RemotePowerManagementEvent eventObj)
            : base()
        {
            _status = status;
            _data = new PlugInEventData();

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, eventObj);
            _rpmEvent = Convert.ToBase64String(ms.ToArray());
        }

        public override PlugInEventData EventData
        {
            get
            {
                return _data;
            }
        }

        public override string CustomPlugInData
        {
            get
            {
                return _rpmEvent;
            }
        }
    }
}
