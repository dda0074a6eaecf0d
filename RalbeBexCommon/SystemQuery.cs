/*
 * Reads the AMT firmware version of a client's device and reports the lookup through started and
 * completed events. BeginGetAMTFirmwareVersion runs the read on a BackgroundWorker, and
 * GetAMTFirmwareVersion calls the same two handlers in order on the caller's thread. The worker
 * writes the result to _AMTFirmwareVersion and the completion handler reads it. When the save flag
 * is true, the version is written to the client and committed to the ObjectStore.
 */
#region using statements
using System;
using System.ComponentModel;
using RalbeBexCommon;
using RalbeBexCommon.ObjectModel;
using RalbeBexCommon.Properties;
using Intel.Manageability;
using ObjectDAL;
#endregion

namespace RalbeBexCommon
{
	/// <summary>
	/// 
	/// </summary>
	public class SystemQueryEventArgs : EventArgs
	{
		/// <summary>
		/// 
		/// </summary>
		public Client ClientSystem
		{
			get;
			set;
		}
		/// <summary>
		/// 
		/// </summary>
		public SystemQueryType QueryType
		{
			get;
			set;
		}
		/// <summary>
		/// 
		/// </summary>
		public string IpAddress
		{
			get;
			set;
		}
		/// <summary>
		/// 
		/// </summary>
		public string AMTFirmwareVersion
		{
			get;
			set;
		}
	}

	/// <summary>
	/// 
	/// </summary>
	public class SystemQuery
	{
		/// <summary>
		/// One instance serves a single client. The version field is shared between the work step
		/// and the completion step, so the two steps depend on running in that order.
		/// </summary>
		private BackgroundWorker _DnsQueryThread = null;
		private BackgroundWorker _AMTFirmwareThread = null;
		private string _IpAddressString;
		private string _AMTFirmwareVersion;
		private Client _client;
		/// <summary>
		/// Event triggered when Intel(R) Manageability Commander begins to resolve a hostname.
		/// </summary>
		public event SystemQueryStartedEventHandler SystemQueryStartedEvent;
		/// <summary>
		/// Event triggered when Intel(R) Manageability Commander completes an IP address lookup.
		/// </summary>
		public event SystemQueryCompletedEventHandler SystemQueryCompletedEvent;

		/// <summary>
		/// System Query Constructor
		/// </summary>
		/// <param name="client"></param>
		/// <remarks></remarks>
		public SystemQuery(Client client)
		{
			_client = client;

			// Subscribing private handlers here means both events have a subscriber when DoWork
			// and RunWorkerCompleted raise them without a null check.
			SystemQueryStartedEvent += new SystemQueryStartedEventHandler(SystemQuery_SystemQueryStartedEvent);
			SystemQueryCompletedEvent += new SystemQueryCompletedEventHandler(SystemQuery_SystemQueryCompletedEvent);
		}

		private void SystemQuery_SystemQueryStartedEvent(object sender, SystemQueryEventArgs e)
		{
			if (e.ClientSystem.AmtDevice.Host != null)
			{
			}
		}

		private void SystemQuery_SystemQueryCompletedEvent(object sender, SystemQueryEventArgs e)
		{
			string statusText = "Undefined";
			string ipAddressText = "Undefined";

			if (e.QueryType == SystemQueryType.ResolveHostname)
			{
				if (statusText != null) statusText = e.ClientSystem.AmtDevice.Host;
				if (ipAddressText != null) ipAddressText = e.IpAddress;
			}
			else if (e.QueryType == SystemQueryType.GetAMTFirmwareVersion)
			{
				if (statusText != null) statusText = e.ClientSystem.AmtDevice.Host;
				if (ipAddressText != null) ipAddressText = e.AMTFirmwareVersion;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="SaveClient"></param>
		/// <remarks></remarks>
		public void BeginGetAMTFirmwareVersion(bool SaveClient)
		{
			_AMTFirmwareThread = new BackgroundWorker();
			_AMTFirmwareThread.DoWork += new DoWorkEventHandler(_AMTFirmwareThread_DoWork);
			_AMTFirmwareThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_AMTFirmwareThread_RunWorkerCompleted);
			// SaveClient is passed as the worker argument, comes back from DoWork as e.Result, and
			// decides whether the completion handler saves the client.
			_AMTFirmwareThread.RunWorkerAsync(SaveClient);
		}


		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public string GetAMTFirmwareVersion()
		{
			try
			{
				// The handlers are called directly with false as both argument and result, so this
				// path never updates or commits the client.
				_AMTFirmwareThread_DoWork(this, new DoWorkEventArgs(false));
				_AMTFirmwareThread_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(false, null, false));
			}

			catch (System.ArgumentException)
			{
				// An ArgumentException from the work step makes this method return null instead of
				// a version string.
				return null;
			}

			return _AMTFirmwareVersion;
		}

		private void _AMTFirmwareThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			SystemQueryEventArgs systemArgs = new SystemQueryEventArgs();
			systemArgs.QueryType = SystemQueryType.GetAMTFirmwareVersion;
			systemArgs.AMTFirmwareVersion = _AMTFirmwareVersion;
			systemArgs.ClientSystem = _client;
			SystemQueryCompletedEvent(this, systemArgs);

			// True only when the asynchronous path was started with SaveClient set.
			bool isFinalAction = (bool)e.Result;

			if (isFinalAction)
			{
				_client.AmtDevice.VersionInfo = _AMTFirmwareVersion;
				// UpdateClient throws DuplicateAliasException if another client shares this alias,
				// and in that case Commit is not reached.
				ClientStore.UpdateClient(_client);
				ObjectStore.Instance.Commit();
			}
		}

		private void _AMTFirmwareThread_DoWork(object sender, DoWorkEventArgs e)
		{
			bool isFinalAction = (bool)e.Argument;

			SystemQueryEventArgs systemArgs = new SystemQueryEventArgs();
			systemArgs.QueryType = SystemQueryType.GetAMTFirmwareVersion;
			systemArgs.ClientSystem = _client;
			SystemQueryStartedEvent(this, systemArgs);
			// The field is cleared before each attempt, so a value from an earlier read does not
			// remain if this one fails.
			_AMTFirmwareVersion = string.Empty;
			try
			{
				IAMTInstance instance = AMTInstanceFactory.Create(_client.AmtDevice.ConnectInfo);
				// The version is built as "Major.Minor", so major 6 and minor 2 give "6.2".
				_AMTFirmwareVersion = instance.MajorVersion + "." + instance.MinorVersion;
			}
			catch (Exception)
			{
				// Any failure while connecting or reading the version is replaced by the
				// resource's unknown-version text instead of propagating.
				_AMTFirmwareVersion = Resources.AmtFirmwareVersionUnknown;
			}

			if (String.IsNullOrEmpty(_AMTFirmwareVersion)) throw new System.ArgumentException(string.Format("Unable to get Intel(R) AMT Firmware version for hostname {0}.", _client.AmtDevice.Host));
			e.Result = isFinalAction;
		}

		/// <summary>
		/// System DNS Query Status complete Event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void SystemQueryCompletedEventHandler(object sender, SystemQueryEventArgs e);

		/// <summary>
		/// System Query Started Event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void SystemQueryStartedEventHandler(object sender, SystemQueryEventArgs e);
	}
}
