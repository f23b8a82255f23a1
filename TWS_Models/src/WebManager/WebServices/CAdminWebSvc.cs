using System.ServiceModel;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// The TWS server's admin web service; the console calls none of its operations.
	/// </summary>
	[ServiceContract(Namespace = "http://telvirex.fr")]
	public interface IAdminService
	{
	}

	public class CAdminWebSvc : CWebSvc<IAdminService>
	{
		public CAdminWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_AdminWebSvc/TWS_AdminWebSvc.svc")
		{
		}
	}
}
