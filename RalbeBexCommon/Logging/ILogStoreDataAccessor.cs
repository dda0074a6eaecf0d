using System.Collections.ObjectModel;
using RalbeBexCommon.ObjectModel;

namespace RalbeBexCommon.Logging
{
	/// <summary>
	///
	/// </summary>
	internal interface ILogStoreDataAccessor
	{
		/// <summary>
		///
		/// </summary>
		/// <param name="logMessage"></param>
		void Add(RalbeBexCommon.ObjectModel.LogMessage logMessage);
		/// <summary>
		/// 
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="type"></param>
		/// <param name="source"></param>
		/// <param name="alias"></param>
		/// <param name="maxRecords"></param>
		/// <param name="totalCount"></param>
		/// <returns></returns>
		Collection<LogMessage> Query(System.DateTime? startDate, System.DateTime? endDate, LogMessageType? type, string source, string alias, int? maxRecords, out int totalCount);

		/// <summary>
		///
		/// </summary>
		void ClearLogs();
	}
}
