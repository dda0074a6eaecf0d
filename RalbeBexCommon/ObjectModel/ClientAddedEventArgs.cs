using System;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	public class ClientAddedEventArgs : EventArgs
	{
		/// <summary>
		///
		/// </summary>
		/// <param name="client"></param>
		public ClientAddedEventArgs(Client client)
		{
			Client = client;
		}

		/// <summary>
		/// Gets or sets the client.
		/// </summary>
		/// <value>The client.</value>
		public Client Client { get; set; }
	}
}
