using System;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	public abstract class ClientStatusUpdatedArgs : EventArgs
	{
		/// <summary>
		/// Gets the updated clients.
		/// </summary>
		/// <value>The clients updated.</value>
		public abstract System.Collections.ObjectModel.Collection<RalbeBexCommon.ObjectModel.ClientStatus> ClientsUpdated { get; }
	}
}
