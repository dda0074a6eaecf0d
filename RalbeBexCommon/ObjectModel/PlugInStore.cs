/*
 * Stores PlugInData objects in the shared ObjectStore and tells subscribers about additions and
 * removals. Adding and removing raise PluginEvent asynchronously, while UpdatePlugIn raises
 * nothing. Plug-ins can be looked up by store ID or by PlugInId GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalbeBexCommon;
using ObjectDAL;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	public static class PlugInStore
	{
		/// <summary>
		///
		/// </summary>
		public static event PluginEventHandler PluginEvent;
		/// <summary>
		/// 
		/// </summary>
		static PlugInStore()
		{
			// The empty private subscriber keeps PluginEvent non-null, so the GetInvocationList
			// calls below have at least one handler to walk.
			PluginEvent += new PluginEventHandler(PlugInHandler);
		}
		/// <summary>
		///
		/// </summary>
		/// <param name="plugin"></param>
		public static void AddPlugIn(RalbeBexCommon.ObjectModel.PlugInData plugin)
		{
			ObjectStore.Instance.AddObject(plugin);
			PlugInEventArgs pluginEventArgs = new PlugInEventArgs(plugin, PluginEventType.Added);
			// Each subscriber is started separately with BeginInvoke on a thread-pool thread and a
			// null sender. AddPlugIn returns without waiting, and handlers may run after the
			// caller continues.
			foreach (PluginEventHandler handler in PluginEvent.GetInvocationList())
			{
				handler.BeginInvoke(null, pluginEventArgs, null, null);
			}
		}
		/// <summary>
		///
		/// </summary>
		/// <param name="plugin"></param>
		public static void RemovePlugIn(RalbeBexCommon.ObjectModel.PlugInData plugin)
		{
			ObjectStore.Instance.RemoveObject(plugin);
			PlugInEventArgs pluginEventArgs = new PlugInEventArgs(plugin, PluginEventType.Removed);
			foreach (PluginEventHandler handler in PluginEvent.GetInvocationList())
			{
				handler.BeginInvoke(null, pluginEventArgs, null, null);
			}
		}
		/// <summary>
		///
		/// </summary>
		/// <param name="plugin"></param>
		public static void UpdatePlugIn(RalbeBexCommon.ObjectModel.PlugInData plugin)
		{
			// Unlike add and remove, an update raises no PluginEvent.
			ObjectStore.Instance.UpdateObject(plugin);
		}
		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		public static List<RalbeBexCommon.ObjectModel.PlugInData> GetPlugIns()
		{
			List<ObjectDAL.IDataObject> dataObjects = ObjectDAL.ObjectStore.Instance.GetObjectsFromCategory(ObjectType.Plugin.ToString());
			return ConvertList(dataObjects);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uniqueId"></param>
		public static PlugInData GetPlugIn(int uniqueId)
		{
			// An ID whose stored object is not a PlugInData throws InvalidCastException.
			return (PlugInData)ObjectDAL.ObjectStore.Instance.GetObject(uniqueId);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="guid"></param>
		public static PlugInData GetPlugIn(Guid guid)
		{
			List<PlugInData> plugInList = GetPlugIns();
			// Every stored plug-in is loaded and scanned. The first one whose PlugInId matches is
			// returned, or null if none match.
			return plugInList.FirstOrDefault(plugin => plugin.PlugInId.Equals(guid));
		}

		private static void PlugInHandler(object sender, RalbeBexCommon.ObjectModel.PlugInEventArgs e)
		{
		}

		private static List<RalbeBexCommon.ObjectModel.PlugInData> ConvertList(List<ObjectDAL.IDataObject> dataObjects)
		{
			List<PlugInData> pluginList = new List<PlugInData>();
			// A null category result gives an empty list.
			if (dataObjects != null)
			{
				PlugInData plugin;
				foreach (ObjectDAL.IDataObject dataObject in dataObjects)
				{
					plugin = (PlugInData)dataObject;
					pluginList.Add(plugin);
				}
			}

			return pluginList;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void PluginEventHandler(object sender, PlugInEventArgs e);
	}
}
