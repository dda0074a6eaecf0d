using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	[Serializable]
	[DataContract]
	public class NotificationData
	{
		private string _plugInName;
		private Guid _plugInId;
		private DateTime _timeStamp;
		private PlugInEventData _eventData;
		private string _customEventData;
		private bool _newNotification;

		/// <summary>
		/// Gets or sets the name of the plug in.
		/// </summary>
		/// <value>The name of the plug in.</value>
		[DataMember]
		public string PlugInName
		{
			get
			{
				return _plugInName;
			}
			set
			{
				_plugInName = value;
			}
		}

		/// <summary>
		/// Gets or sets the plug in id.
		/// </summary>
		/// <value>The plug in id.</value>
		[DataMember]
		public Guid PlugInId
		{
			get
			{
				return _plugInId;
			}
			set
			{
				_plugInId = value;
			}
		}

		/// <summary>
		/// Gets or sets the event data.
		/// </summary>
		/// <value>The event data.</value>
		[DataMember]
		public PlugInEventData EventData
		{
			get
			{
				return _eventData;
			}
			set
			{
				_eventData = value;
			}
		}

		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>The timestamp.</value>
		[DataMember]
		public DateTime Timestamp
		{
        get
            {
                return _timeStamp;
            }
            set
            {
                _timeStamp = value;
            }
		}

		/// <summary>
		/// Gets or sets the custom event data.
		/// </summary>
		/// <value>The custom event data.</value>
		[DataMember]
		public string CustomEventData
		{
			get
			{
				return _customEventData;
			}
			set
			{
				_customEventData = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [new notification].
		/// </summary>
		/// <value><c>true</c> if [new notification]; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool NewNotification
		{
			get
			{
				return _newNotification;
			}
			set
			{
				_newNotification = value;
			}
		}
	}
}
