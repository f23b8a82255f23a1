using System.Runtime.Serialization;
using System.ServiceModel;
using DorsaLix;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// The TWS server's user web service, with the operations the console calls.
	/// </summary>
	[ServiceContract(Namespace = "http://telvirex.fr")]
	public interface IUserService
	{
		[OperationContract]
		CResult<CToken> TWS_GetMyToken2(string apiKey, string userName, string password);

		[OperationContract]
		CUserProfile TWS_GetMyProfile(string token);

		[OperationContract]
		string TWS_GetMyAlerter(string token);

		[OperationContract]
		CAutoConnectInfos TWS_GetAutoConnectInfos(string windowsUserName);

		[OperationContract]
		CResult TWS_SetDefaultPhone(string token, string personGuid, string phoneKey);

		[OperationContract]
		int TWS_SetParametersForUser(string token, CMiniParameter[] parameters);

		[OperationContract]
		int TWS_SetUserCulture(string token, string cultureId);

		[OperationContract]
		int TWS_SetOnlineStatusTws(string token, bool isForwarded);

		[OperationContract]
		int TWS_SetOfflineStatusTws(string token, string forwardNumber);

		[OperationContract]
		CContact[] TWS_GetMyContacts(string token);

		[OperationContract]
		CContact TWS_SaveContact(string token, CContact contact);

		[OperationContract]
		CContactsList[] TWS_GetMyContactsLists(string token);

		[OperationContract]
		CContactsList[] TWS_GetPublicContactsLists(string token);

		[OperationContract]
		CContactsList TWS_CreateContactsList(string token, CContactsList contactsList);

		[OperationContract]
		int TWS_UpdateContactsList(string token, CContactsList contactsList);

		/// <summary>
		/// Takes the list out of the user's lists; the server deletes it when the user owns it.
		/// </summary>
		[OperationContract]
		int TWS_DeleteContactsList(string token, string contactsListGuid);
	}

	/// <summary>
	/// How the server lets this Windows account log in (TWS_GetAutoConnectInfos).
	/// </summary>
	[DataContract]
	public class CAutoConnectInfos
	{
		[DataMember]
		public string AuthMethods { get; set; }
	}

	public class CUserWebSvc : CWebSvc<IUserService>
	{
		public CUserWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_UserWebSvc/TWS_UserWebSvc.svc")
		{
		}
	}

	/// <summary>
	/// The user web service of the server's authenticated site, asked for a token when the user
	/// web service gives none.
	/// </summary>
	public class CUserAuthWebSvc : CWebSvc<IUserService>
	{
		public CUserAuthWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port)
			: base(connectionType, serverName, port, "TWS_UserAuthWebSvc/TWS_UserAuthWebSvc.svc")
		{
		}
	}
}
