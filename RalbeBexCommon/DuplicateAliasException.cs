using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
	/// <summary>
	/// Thrown when a client's alias or hostname is already in use.
	/// </summary>
	public class DuplicateAliasException : Exception
	{
		/// <summary>
		///
		/// </summary>
		/// <param name="message"></param>
		public DuplicateAliasException(string message) : base(message) { }

		/// <summary>
		///
		/// </summary>
		public DuplicateAliasException() { }

		/// <summary>
		///
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DuplicateAliasException(SerializationInfo info, StreamingContext context) { }
	}
}
