using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	[Serializable]
	[DataContract]
	public class PlugInEventData
	{
		private int _notificationId;
		private Guid _plugInId;
		private bool _requireResponse;

		/// <summary>
		/// Gets or sets the notification id.
		/// </summary>
		/// <value>The notification id.</value>
		[DataMember]
		public int NotificationId
		{
			get
			{
				return _notificationId;
			}
			set
			{
				_notificationId = value;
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
		/// Gets or sets a value indicating whether [require response].
		/// </summary>
		/// <value><c>true</c> if [require response]; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool RequireResponse
		{
			get
			{
				return _requireResponse;
			}
			set
			{
				_requireResponse = value;
			}
		}
	}
	/// <summary>
	///
	/// </summary>
	public abstract class PlugInNotificationEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the event data.
		/// </summary>
		/// <value>The event data.</value>
		public abstract PlugInEventData EventData { get; }

		/// <summary>
		/// Gets the custom plug in data.
		/// </summary>
		/// <value>The custom plug in data.</value>
		public abstract string CustomPlugInData { get; }
	}
}
