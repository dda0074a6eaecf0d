namespace RalbeBexCommon
{
	/// <summary>
	/// 
	/// </summary>
	public enum SystemQueryType
	{
		/// <summary>
		/// 
		/// </summary>
		ResolveHostname,
		/// <summary>
		/// 
		/// </summary>
		GetAMTFirmwareVersion
	}
}
