using System.ServiceModel;
using Telvirex.TWS.GenericClass;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// The TWS server's rules web service, with the operations the console calls. It is an ASMX
	/// service: its SOAP action is the namespace and the operation name, its messages are written
	/// by the XmlSerializer.
	/// </summary>
	[ServiceContract(Namespace = "http://telvirex.fr")]
	[XmlSerializerFormat]
	public interface IRulesService
	{
		[OperationContract(Action = "http://telvirex.fr/TWS_GetRulesByUserGuid", ReplyAction = "*")]
		SRuleState TWS_GetRulesByUserGuid(string token, string userGuid);
	}

	public class CRulesWebSvc : CWebSvc<IRulesService>
	{
		public CRulesWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_RulesWebSvc/TWS_RulesWebSvc.asmx")
		{
		}
	}
}
