using System;
using System.Collections.Generic;
using System.Diagnostics;
using RalbeBexCommon.ObjectModel;

namespace RalbeBexCommon
{
	/// <summary>
	///
	/// </summary>
	public class Log
	{
		/// <summary>
		/// Debugs the dump exception.
		/// </summary>
		/// <param name="e">The e.</param>
		/// <param name="frame">The frame.</param>
		public static void DebugDumpException(Exception e, StackFrame frame)
		{
			List<Exception> exceptionChain = GetExceptionChain(e);

			foreach (Exception ex in exceptionChain)
			{
				System.Reflection.MethodBase targetSite = ex.TargetSite;
			}
		}

		/// <summary>
		/// Gets the exception chain.
		/// </summary>
		/// <param name="e">The e.</param>
		/// <returns></returns>
		public static List<Exception> GetExceptionChain(Exception e)
		{
			List<Exception> exceptionList = new System.Collections.Generic.List<Exception>();

			Exception tempEx = e;

			exceptionList.Insert(0, tempEx);

			while (tempEx.InnerException != null)
			{
				exceptionList.Insert(0, tempEx.InnerException);
				tempEx = tempEx.InnerException;
			}

			return exceptionList;
		}
	}
}
