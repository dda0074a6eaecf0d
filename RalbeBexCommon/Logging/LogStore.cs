using System;
using System.Collections.ObjectModel;

namespace RalbeBexCommon.Logging
{
	/// <summary>
	///
	/// </summary>
	public class LogStore
	{
		private static readonly object _lockObj = new object();
        /// <summary>
        ///
        /// </summary>
        /// <param name="logMsg"></param>
        public static void LogMessageRecevied(ObjectModel.LogMessage logMsg)

        {
            Add(logMsg);
        }

		/// <summary>
		/// Current logs stored on local client
		/// </summary>
		public static Collection<ObjectModel.LogMessage> AllLogs
		{
            get
            {
                int totalRecords;
                lock (_lockObj)
                    return DataAccessor.Query(null, null, null, null, null, null, out totalRecords);
            }
        }

		internal static ILogStoreDataAccessor DataAccessor { get; set; }

		static LogStore()
		{
			DataAccessor = new LogStoreFileDataAccessor("LogMessages.txt");
		}
		/// <summary>
		/// Log a message
		/// </summary>
		/// <param name="logMessage">Log message to be logged.</param>
		public static void Add(ObjectModel.LogMessage logMessage)
		{
			if(logMessage == null) throw new ArgumentNullException("logMessage");
			lock (_lockObj)
				DataAccessor.Add(logMessage);
		}


		/// <summary>
		/// Queries the specified start date.
		/// </summary>
		/// <param name="startDate">The start date.</param>
		/// <param name="endDate">The end date.</param>
		/// <param name="type">The type.</param>
		/// <param name="source">The source.</param>
		/// <param name="alias"></param>
		/// <param name="maxRecords">The max records.</param>
		/// <param name="totalRecords">The total records.</param>
		/// <returns></returns>
		public static Collection<ObjectModel.LogMessage> Query(DateTime? startDate, DateTime? endDate, ObjectModel.LogMessageType? type, string source, string alias, int? maxRecords, out int totalRecords)
		{
			lock(_lockObj)
				return DataAccessor.Query(startDate, endDate, type, source, alias, maxRecords, out totalRecords);
        }

        /// <summary>
        /// Clears the logs.
        /// </summary>
        public static void ClearLogs()
        {
			lock(_lockObj)
				DataAccessor.ClearLogs();
		}
	}
}
