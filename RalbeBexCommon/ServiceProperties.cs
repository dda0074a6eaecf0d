using System;

namespace RalbeBexCommon
{
	/// <summary>
	/// The service status.
	/// </summary>
	public enum ServiceMessages
	{
		/// <summary>
		/// Null.
		/// </summary>
		NullMessage,
		/// <summary>
		/// Service starting.
		/// </summary>
		StartingUp,
		/// <summary>
		/// Service is shutting down.
		/// </summary>
		ShuttingDown
	}

	/// <summary>
	///
	/// </summary>
	public class ServiceGuid
	{
		/// <summary>
		/// 
		/// </summary>
		public static readonly Guid Id = new Guid("{99F2C09F-C40F-4073-8635-2369E053F295}");
	}
}
