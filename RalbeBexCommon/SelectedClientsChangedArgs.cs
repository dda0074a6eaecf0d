using System;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	public abstract class SelectedClientsChangedArgs : EventArgs
	{
		/// <summary>
		/// Gets the selected clients.
		/// </summary>
		/// <value>The selected clients.</value>
		public abstract System.Collections.ObjectModel.Collection<RalbeBexCommon.ObjectModel.Client> SelectedClients { get; }
	}
}
