using System;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	public abstract class ServiceEventReceivedArgs : EventArgs
	{
		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		public abstract System.Collections.ObjectModel.Collection<RalbeBexCommon.NotificationData> Data { get; }
	}
}
