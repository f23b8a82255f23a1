using System.ServiceModel;
using DorsaLix;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// The TWS server's directory web service, with the operations the console calls.
	/// </summary>
	[ServiceContract(Namespace = "http://telvirex.fr")]
	public interface IDirectoryService
	{
		[OperationContract]
		CContact[] TWS_SearchContacts(string token, string text);
	}

	public class CDirectoryWebSvc : CWebSvc<IDirectoryService>
	{
		public CDirectoryWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_DirectoryWebSvc/TWS_DirectoryWebSvc.svc")
		{
		}
	}
}
