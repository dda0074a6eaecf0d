using System;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	public class ClientUpdatedEventArgs : EventArgs
	{
		/// <summary>
		///
		/// </summary>
		/// <param name="updatedClient"></param>
		public ClientUpdatedEventArgs(Client updatedClient)
		{
			Client = updatedClient;
		}

		/// <summary>
		/// Gets or sets the client.
		/// </summary>
		/// <value>The client.</value>
		public Client Client { get; set; }
	}
}
