using System.ServiceModel;
using System.ServiceModel.Channels;
using RalbeBexCommon.ObjectModel;

namespace ObraRel
{
	/// <summary>
	///
	/// </summary>
	[ServiceContract(Namespace = "http://RalbeBexService")]
	public interface IOSService
	{
		/// <summary>
		/// Gets the service version.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		string GetServiceVersion();
		/// <summary>
		///
		/// </summary>
		Client ServiceSystemData { [OperationContract]get; [OperationContract]set; }
	}
}
