/*
 * Keeps the list of managed clients and their per-plug-in data in the shared ObjectStore, adds
 * duplicate checks on top of it, and raises an event after each change. AddClient, UpdateClient
 * and RemoveClient each write to the store first and then raise ClientAdded, ClientUpdated or
 * ClientRemoved with a null sender. Plug-in data is saved as a "Client-PlugIn" relation between a
 * client and a PlugInData object. String payloads are Base64-encoded when saved and decoded when
 * read.
 */
using System;
using System.Collections.Generic;
using ObjectDAL;
using System.Linq;
using RalbeBexCommon.ObjectModel;
using RalbeBexCommon.Properties;
using Intel.Manageability;
using System.Text;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	public static class ClientStore
	{
		/// <summary>
		///
		/// </summary>
		public static event ClientRemovedEventHandler ClientRemoved;
		/// <summary>
		///
		/// </summary>
		public static event ClientAddedEventHandler ClientAdded;
		/// <summary>
		///
		/// </summary>
		public static event ClientUpdatedEventHandler ClientUpdated;
		/// <summary>
		/// Registers the default event handlers.
		/// </summary>
		static ClientStore()
		{
			// Each event gets an empty private subscriber here, so it is not null when AddClient,
			// RemoveClient and UpdateClient raise it without a null check.
			ClientRemoved += new ClientRemovedEventHandler(ClientRemovedHandler);
			ClientAdded += new ClientAddedEventHandler(ClientAddedHandler);
			ClientUpdated += new ClientUpdatedEventHandler(ClientUpdatedHandler);
		}

		private static void ClientUpdatedHandler(object sender, ClientUpdatedEventArgs e)
		{
		}

		private static void ClientAddedHandler(object sender, ClientAddedEventArgs e)
		{
		}

		private static void ClientRemovedHandler(object sender, ClientRemovedEventArgs e)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="client"></param>
		public static void AddClient(Client client)
		{
			List<Client> clients = GetClients();
			// Hosts are compared after ToLowerInvariant, so adding "Host1" when "host1" is already
			// stored throws. The check runs against every stored client, and only the host is
			// compared here, not the alias.
			if (clients.Any(c=> c.AmtDevice.Host.ToLowerInvariant().Equals(client.AmtDevice.Host.ToLowerInvariant())))
				throw new DuplicateAliasException(Resources.DuplicateHostnameMessage);

			// The client is stored before ClientAdded is raised, so handlers that call GetClients
			// will already see it.
			ObjectStore.Instance.AddObject(client);
			ClientAddedEventArgs eventArgs = new ClientAddedEventArgs(client);
			ClientAdded(null, eventArgs);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="client"></param>
		public static void RemoveClient(Client client)
		{
			ObjectStore.Instance.RemoveObject(client);
			ClientRemovedEventArgs eventArgs = new ClientRemovedEventArgs(client);
			ClientRemoved(null, eventArgs);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="client"></param>
		public static void UpdateClient(Client client)
		{
			List<Client> clients = GetClients();
			// The client being updated is left out by UniqueID, so keeping its own alias is
			// allowed. Any other client with the same alias, ignoring case, causes a throw before
			// anything is written.
			if (clients.Where(c=>c.UniqueID != client.UniqueID).Any(c => c.Alias.ToLowerInvariant().Equals(client.Alias.ToLowerInvariant())))
				throw new DuplicateAliasException(Resources.DuplicateAliasMessage);
			ObjectStore.Instance.UpdateObject(client);
			ClientUpdatedEventArgs eventArgs = new ClientUpdatedEventArgs(client);
			ClientUpdated(null, eventArgs);
		}

		/// <summary>
		/// 
		/// </summary>
		public static List<Client> GetClients()
		{
			List<IDataObject> dataObjects = ObjectDAL.ObjectStore.Instance.GetObjectsFromCategory(ObjectType.Client.ToString());
			// If the store has no Client category, the result is an empty list rather than null.
			if (dataObjects == null) return new List<Client>();
			return ConvertList(dataObjects);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uniqueId"></param>
		public static Client GetClient(int uniqueId)
		{
			BaseObject dataObject = (BaseObject)ObjectStore.Instance.GetObject(uniqueId);
			// The raw store object is cast to BaseObject and turned into a Client by the factory,
			// unlike GetClients, which casts the stored objects directly.
			return (Client)BaseObjectFactory.CreateByReflection(dataObject);
		}

		#region Plugin Methods
		/// <summary>
		/// 
		/// </summary>
		/// <param name="uniqueSystemID"></param>
		/// <param name="plugInID"></param>
		/// <param name="customData"></param>
		public static void SetPlugInData(int uniqueSystemID, int plugInID, object customData)
		{
			DataObjectRelation objRelation = new DataObjectRelation();
			// A system ID of 0 means no client, so the relation is stored with a null FirstObject
			// and holds data that belongs to the plug-in only.
			Client client = (uniqueSystemID == 0) ? null : GetClient(uniqueSystemID);
			PlugInData plugIn = PlugInStore.GetPlugIn(plugInID);
			objRelation.FirstObject = client;
			objRelation.RelatedObject = plugIn;
			objRelation.Relationship = "Client-PlugIn";

			if (customData == null) objRelation.CustomData = string.Empty;
            else if (customData.GetType() == typeof(string))
            {
                // Strings are stored as Base64 of their UTF-8 bytes, so "ab" (bytes 0x61 0x62) is
                // stored as "YWI=". A null payload is stored as an empty string, and any other
                // type is stored unchanged.
                objRelation.CustomData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes((string)customData));
            }
			else objRelation.CustomData = customData;

			// Any existing relation for the same system and plug-in pair is removed first, so the
			// pair keeps a single relation.
			if (GetPlugInData(uniqueSystemID, plugInID) != null) RemovePlugInData(uniqueSystemID, plugInID);
			ObjectStore.Instance.AddObjectRelationship(objRelation);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="uniqueSystemID"></param>
		/// <param name="plugInID"></param>
		public static void RemovePlugInData(int uniqueSystemID, int plugInID)
		{
			DataObjectRelation objRelation = new DataObjectRelation();
			Client client = uniqueSystemID == 0 ? null : GetClient(uniqueSystemID);
			PlugInData plugIn = PlugInStore.GetPlugIn(plugInID);
			objRelation.FirstObject = client;
			objRelation.RelatedObject = plugIn;
			objRelation.Relationship = "Client-PlugIn";

			// The relation to remove is rebuilt from the same client, plug-in and relationship
			// name that SetPlugInData uses.
			ObjectStore.Instance.RemoveObjectRelationship(objRelation);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="uniqueSystemID"></param>
		/// <param name="plugInID"></param>
		/// <returns></returns>
		public static object GetPlugInData(int uniqueSystemID, int plugInID)
		{
			DataObjectRelation objRelation = ObjectStore.Instance.GetObjectRelationship(uniqueSystemID, plugInID);

			if (objRelation == null) return null;

			//Decode customdata back to string before returning
            if (objRelation.CustomData.GetType() == typeof(string))
            {
                // This reverses the encoding in SetPlugInData: "YWI=" comes back as "ab". Because
                // the check is on the runtime type, a stored empty string decodes to an empty
                // string and is returned, not null.
                return Encoding.UTF8.GetString(Convert.FromBase64String((string)objRelation.CustomData));
            }
			else return objRelation.CustomData;
		}
		#endregion

		private static List<Client> ConvertList(List<IDataObject> dataObjects)
		{
			List<Client> groupList = new List<Client>();
			if (dataObjects != null)
				foreach (IDataObject dataObject in dataObjects)
				{
					// The direct cast throws InvalidCastException if the Client category holds an
					// object that is not a Client.
					groupList.Add((Client)dataObject);
				}

			return groupList;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void ClientAddedEventHandler(object sender, ClientAddedEventArgs e);
		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void ClientRemovedEventHandler(object sender, ClientRemovedEventArgs e);
		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void ClientUpdatedEventHandler(object sender, ClientUpdatedEventArgs e);
	}
}
