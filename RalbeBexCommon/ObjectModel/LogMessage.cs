using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Threading;
using RalbeBexCommon.Properties;
using System.Data.Linq.Mapping;

namespace RalbeBexCommon.ObjectModel
{
    /// <summary>
    /// Represents a LogMessage.
    /// </summary>
    [Serializable]
    [DataContract]
    [Table(Name = "LogMessage")]
    public class LogMessage
    {
        private LogMessageType _type;
        private string _logMessageString = string.Empty;
        private DateTime _timeStamp = DateTime.Now;
        private string _source = string.Empty;
        private string _host = string.Empty;
        private string _alias = string.Empty;

        /// <summary>
        /// Required for serialization
        /// </summary>
        public LogMessage()
        {
        }


        /// <summary>
        /// Constructs a LogMessage where the Timestamp will be system time and Source will be the calling Module.
        /// </summary>
        /// <param name="message">The LogMessageString associated with this LogMessage.</param>
        /// <param name="type">The LogMessageType of this LogMessage.</param>
        public LogMessage(string message, LogMessageType type)
            : this(message, type, null)
        {
        }

        /// <summary>
        /// Constructs a LogMessage where the Timestamp will be system time and Source will be the calling Module.
        /// </summary>
        /// <param name="message">The LogMessageString associated with this LogMessage.</param>
        /// <param name="type">The LogMessageType of this LogMessage.</param>
        /// <param name="client">The <see cref="Client"/> that originated the message.</param>
        public LogMessage(string message, LogMessageType type, Client client)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessageString = message;
            Type = type;
            if (client != null)
            {
                Host = client.AmtDevice.Host;
                Alias = client.Alias;
            }

            TimeStamp = DateTime.Now;
            Source = AppDomain.CurrentDomain.FriendlyName;

            //no matter the exe name, let consoleApplication machine display as Console
            if (Source.StartsWith("IntelMRC", StringComparison.OrdinalIgnoreCase)
                && Source.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                Source = Resources.CONSOLE;
            }
        }

        private void sourceNameConvert()
        {
            if (Source == Resources.CONSOLE)
            {
                return;
            }

            if (Thread.CurrentThread.CurrentCulture.Name == "zh-CN")
            {
                //The source names for plugins
                if (Source == "Alarm Clock")
                {
                    Source = "闹钟";
                }
                else if (Source == "Hardware Asset Info")
                {
                    Source = "硬件资产信息";
                }
                else if (Source == "Network Isolation")
                {
                    Source = "网络隔离";
                }
                else if (Source == "Proof of Play")
                {
                    Source = "Proof of Play";
                }
                else if (Source == "KVM Remote Control")
                {
                    Source = "KVM 远程控制";
                }
                else if (Source == "Remote Power Management")
                {
                    Source = "远程电源管理";
                }
                else if (Source == "Remote Diagnosis and Repair")
                {
                    Source = "远程诊断和修复";
                }
            }
        }

        #region Data members

        /// <summary>
        /// Unique ID for this LogMessage.
        /// </summary>
        [Column(Name = "LogMessageID", AutoSync = AutoSync.OnInsert, IsPrimaryKey = true, IsDbGenerated = true)]
        public int UniqueID { get; private set; }

        /// <summary>
        /// Actual string for this LogMessage.
        /// </summary>
        [Column]
        [DataMember]
        public string LogMessageString
        {
            get { return _logMessageString; }
            internal set
            {
                if (value.Trim() == string.Empty)
                {
                    throw new ArgumentException("Message string cannot be empty");
                }
                _logMessageString = value.Trim();
            }
        }

        /// <summary>
        /// Get or Set the Type of this LogMessage.
        /// </summary>
        [DataMember]
        [Column(Name = "LogMessageTypeID")]
        public LogMessageType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        /// <summary>
        /// Get or Set the TimeStamp of when this LogMessage was generated.
        /// </summary>
        [DataMember]
        [Column]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            internal set { _timeStamp = value; }
        }

        /// <summary>
        /// Get or Set the Source for this LogMessage.
        /// </summary>
        [DataMember]
        [Column]
        public string Source
        {
            get { return _source; }
            internal set { _source = value; }
        }

        /// <summary>
        /// Hostname for the client the LogMessage is associated with.
        /// </summary>
        [Column(Name = "Host")]
        [DataMember]
        public string Host
        {
            get { return _host; }
            internal set { _host = value == null ? string.Empty : value.Trim(); }
        }

        /// <summary>
        /// Name for the client the LogMessage is associated with.
        /// </summary>
        [DataMember]
        [Column(Name = "Alias")]
        public string Alias
        {
            get { return _alias; }
            internal set { _alias = value == null ? string.Empty : value.Trim(); }
        }

        #endregion
    }
}
