using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	[Serializable]
	public class DeviceNotPresentException : Exception
	{
		/// <summary>
		///
		/// </summary>
		/// <param name="msg"></param>
		public DeviceNotPresentException(string msg) : base(msg) { }

		/// <summary>
		///
		/// </summary>
		public DeviceNotPresentException() : base() { }

		/// <summary>
		///
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="innerEx"></param>
		public DeviceNotPresentException(string msg, Exception innerEx) : base(msg, innerEx) { }

		/// <summary>
		///
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DeviceNotPresentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
