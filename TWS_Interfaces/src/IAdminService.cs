/*
 * Declares the administrative web service contract. Each method is a WCF operation reachable over
 * HTTP through WebInvoke, so this interface fixes the verb, the parameter names and the data types
 * that clients exchange, and an implementing class supplies the behaviour. Operations are grouped
 * by entity type, and most groups share one shape: list by domain or fetch by guid, save one
 * object and get an object of the same type back, delete a batch by guid strings and get an int
 * back. Domains are listed per company and most other lists take a domain guid, so a client needs
 * a company guid to reach domains and a domain guid for most of what lies inside them.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using DorsaLix;
using TWS_Constants;

namespace TWS_Interfaces
{
    /// <summary>
    /// The Namespace value sets the XML namespace of the contract and its messages, so changing it
    /// changes the contract that existing clients were built against.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr")]
    [RequiredParametersBehavior]
    public interface IAdminService
    {
        #region <miniDatas...>
        /// <summary>
        /// A string array cannot be bound from a query string under WCF's default GET binding, so
        /// this lookup sends its guids in a POST body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CMiniData[] TWS_GetMiniData(EGuidType type, string[] guids);

        /// <summary>
        /// The EGuidType array has to travel in the body for the same reason, which is why this is
        /// a POST too.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CMiniData[] TWS_GetMiniDataByDomain(EGuidType[] guidTypes, string guidDomain);

        /// <summary>
        /// With no UriTemplate, WCF binds each GET parameter from the query-string value of the
        /// same name. Renaming a parameter here therefore changes the URL clients must build. GET
        /// operations can only take types the query-string converter handles, such as strings,
        /// numbers and enums.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CMiniData[] TWS_GetDeviceUse(string deviceNumber, string guidDomain);
        #endregion

        #region <adminUsers...>
        /// <summary>
        /// Takes no parameters, so the default URL is just the operation name under the endpoint
        /// address.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CAdminUser[] TWS_GetAllAdminUsers();

        /// <summary>
        /// The only operation marked IsInitiating = true. Every other operation keeps the WCF
        /// default, which is also true, so this flag does not make a session start here. It is a
        /// POST, so the username and password travel in the request body, not in the URL.
        /// </summary>
        [OperationContract(IsInitiating = true), WebInvoke(Method = "POST")]
        CAdminUser TWS_CheckAdminUser(string username, string password);

        /// <summary>
        /// Save operations take the whole object in the POST body and return an object of the same
        /// type, so callers get the object as the service returns it rather than relying on the
        /// instance they sent.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CAdminUser TWS_SaveAdminUser(CAdminUser adminUser);

        /// <summary>
        /// Delete operations take a batch of guid strings in one POST body and answer with a single
        /// int for the whole batch.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteAdminUsers(string[] guidsAdminUsers);
        #endregion

        #region <applications...>
        [OperationContract, WebInvoke(Method = "GET")]
        CApplication[] TWS_GetAllApplications();

        /// <summary>
        /// Applications are keyed here by short name rather than guid. The same short name keys
        /// bots groups, email configurations and parameters further down.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CApplication TWS_GetApplicationByShortName(string shortName);

        [OperationContract, WebInvoke(Method = "POST")]
        CApplication TWS_SaveApplication(CApplication application);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteApplications(string[] guidsApplications);
        #endregion

        #region <companies...>
        [OperationContract, WebInvoke(Method = "GET")]
        CCompany[] TWS_GetAllCompanies();

        [OperationContract, WebInvoke(Method = "POST")]
        CCompany TWS_SaveCompany(CCompany company);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteCompanies(string[] guidsCompanies);

        /// <summary>
        /// A single company is fetched by guid with GET, so the guid appears in the query string.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CCompany TWS_GetCompanyByGuid(string guidCompany);
        #endregion

        #region <domains...>
        [OperationContract, WebInvoke(Method = "GET")]
        CDomain[] TWS_GetDomainsByCompany(string guidCompany);

        /// <summary>
        /// Unlike TWS_SaveDomain, creation also takes four dialing-plan values as separate
        /// parameters. TWS_RunQuickConfig takes the same four values in the same order.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CDomain TWS_CreateDomain(CDomain domain, int dialingPlanInternalLength, string dialingPlanLocalCountryPrefix, string dialingPlanExternalPrefix, string dialingPlanInternationalPrefix);

        [OperationContract, WebInvoke(Method = "POST")]
        CDomain TWS_SaveDomain(CDomain domain);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteDomains(string[] guidsDomains);
        #endregion

        #region <tokens...>
		[OperationContract, WebInvoke(Method = "GET")]
        CToken TWS_GetTokenByUser(string guidUser);
        #endregion

        #region <users...>
        [OperationContract, WebInvoke(Method = "GET")]
        CContact TWS_GetUserByDeviceNumber(string deviceNumber, string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CContact TWS_GetUserByUserName(string userName, string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CContact[] TWS_GetUsersByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CContact[] TWS_GetUsersByDomainAndPbxLink(string guidDomain, string guidPbxLink);

        /// <summary>
        /// Returns only a count, so a caller can size a domain without transferring every CContact
        /// as TWS_GetUsersByDomain does.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        int TWS_CountUsersByDomain(string guidDomain);

        /// <summary>
        /// TWS_SaveUser and TWS_SaveContact both take and return CContact. The type does not
        /// distinguish them; only the choice of operation does.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CContact TWS_SaveUser(CContact user);

        [OperationContract, WebInvoke(Method = "POST")]
        CContact TWS_SaveContact(CContact contact);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteUsers(string[] guidsUsers);

        /// <summary>
        /// These bulk state changes modify data, so they are POST operations: following or
        /// prefetching a URL cannot trigger them.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteDisabledUsers(string guidDomain);

        /// <summary>
        /// Disable and enable act on a whole domain given only its guid, not on a list of user
        /// guids as TWS_DeleteUsers does.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DisableUsers(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_EnableUsers(string guidDomain);
        #endregion

        #region <groups...>
        [OperationContract, WebInvoke(Method = "GET")]
        CGroup[] TWS_GetGroupsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CGroup TWS_SaveGroup(CGroup group);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteGroups(string[] guidsGroups);

        /// <summary>
        /// The two membership queries return bare guid strings, not objects, so a caller needing
        /// details has to resolve them through other lookups such as TWS_GetMiniData.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        string[] TWS_GetUsersGuidsByGroup(string guidGroup);

        [OperationContract, WebInvoke(Method = "GET")]
        string[] TWS_GetGroupsGuidsByUser(string guidUser);

        /// <summary>
        /// Membership changes come in both directions: many users into one group, or one user into
        /// many groups. The two remove operations mirror them, and all four carry an array, which
        /// needs the POST body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_AddUsersToGroup(string[] guidsUsers, string guidGroup);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_AddUserToGroups(string guidUser, string[] guidsGroups);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_RemoveUsersFromGroup(string[] guidsUsers, string guidGroup);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_RemoveUserFromGroups(string guidUser, string[] guidsGroups);
        #endregion

        #region <directories...>
        /// <summary>
        /// User imports and directories share the CDirectory type and differ only in which
        /// operation lists them for the domain.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CDirectory[] TWS_GetUserImportsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CDirectory[] TWS_GetDirectoriesByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CDirectory TWS_GetDirectoryByGuid(string guidDirectory);

        [OperationContract, WebInvoke(Method = "POST")]
        CDirectory TWS_SaveDirectory(CDirectory directory);

        /// <summary>
        /// Unlike TWS_SaveDirectory, this sends a file's bytes and its extension along with the
        /// directory in the same POST body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CDirectory TWS_SaveDirectoryWithSource(CDirectory directory, byte[] dataFile, string fileExtension);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteDirectories(string[] guidsDirectories);
		#endregion
        
        /// <summary>
        /// Returns a CResult&lt;bool&gt; wrapper rather than a bare value or an int, unlike the
        /// directory operations above.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult<bool> TWS_GetGoogleAppsFile(string guidDirectory, string domainGuid);

        
        #region <authorizations...>

        /// <summary>
        /// Reads the grants on one target (guidWhat of type guidWhatType), filtered to the grantee
        /// kinds listed in guidWhoTypes. TWS_GetAuthorizedMiniDataBySomeone further down takes the
        /// reverse view, from one grantee to its targets.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CMiniData[] TWS_GetAuthorizedMiniDataBySomething(EGuidType guidWhatType, string guidWhat, EGuidType[] guidWhoTypes, string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_AddAuthorizations(CAuthorization[] authorizations);

        /// <summary>
        /// Authorizations are added as full CAuthorization objects but can be removed in two ways.
        /// This operation removes by grantee guids plus target and target type.
        /// TWS_DeleteAuthorizations removes by the authorization records' own guids.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_RemoveAuthorizations(string[] guidsWho, string guidWhat, EGuidType guidWhatType);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteAuthorizations(string[] guidsAuthorizations);
        #endregion

        #region <pbx links...>
        [OperationContract, WebInvoke(Method = "GET")]
        CPbxLink[] TWS_GetPbxLinksByDomain(string guidDomain);

        /// <summary>
        /// The EProtocol value is bound from its string form in the query string, so renaming an
        /// EProtocol member changes what clients must send.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CPbxLink[] TWS_GetPbxLinksByProtocol(string guidDomain, EProtocol protocol);

        [OperationContract, WebInvoke(Method = "POST")]
        CPbxLink TWS_SavePbxLink(CPbxLink pbxLink);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeletePbxLinks(string[] guidsPbxLinks);

        /// <summary>
        /// Returns plain user names for the pbx link, not CContact objects or guids.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        string[] TWS_GetUsernamesUsedPbxLink(string guidPbxLink);
        #endregion

        #region <dialing plans...>

        /// <summary>
        /// Three dialing-plan reads: one plan per domain, one picked by guid within a domain, and
        /// all plans of a domain as an array.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CDialingPlan TWS_GetDialingPlanByDomain(string guidDomain);

		[OperationContract, WebInvoke(Method = "GET")]
		CDialingPlan TWS_GetDialingPlan(string guidDomain, string guid);

		[OperationContract, WebInvoke(Method = "GET")]
		CDialingPlan[] TWS_GetDialingPlansByDomain(string guidDomain);

		
		[OperationContract, WebInvoke(Method = "POST")]
		CDialingPlan TWS_SaveDialingPlan(CDialingPlan dialingPlan);

		[OperationContract, WebInvoke(Method = "POST")]
		int TWS_DeleteDialingPlans(string[] guidsDialingPlans);


		/// <summary>
		/// Rules arrive as one text payload in content for a given rule type.
		/// TWS_ExportDialingPlanRules takes the same domain and type pair.
		/// </summary>
		[OperationContract, WebInvoke(Method = "POST")]
		int TWS_ImportDialingPlanRules(string guidDomain, EDialingPlanRuleType type, string content);

		/// <summary>
		/// The C# default of useCache is not part of the service contract. Only code calling
		/// through this interface type gets true filled in when the argument is left out.
		/// </summary>
		[OperationContract, WebInvoke(Method = "POST")]
		string TWS_NormalizeNumberByDialingPlan(string guidDomain, string guidDialingPlan, string number, EDialingPlanRuleType type, EDialingPlanRuleDirection direction, bool useCache = true);

		/// <summary>
		/// Export is a POST and returns only an int, not the rule text.
		/// </summary>
		[OperationContract, WebInvoke(Method = "POST")]
		int TWS_ExportDialingPlanRules(string guidDomain, EDialingPlanRuleType type);
        #endregion

        #region <bots groups...>
        /// <summary>
        /// Returns a single CBotsGroup for an application short name and domain, not an array.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CBotsGroup TWS_GetBotsGroupByApplicationShortName(string applicationShortName, string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CBotsGroup TWS_SaveBotsGroup(CBotsGroup botsGroup);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteBotsGroups(string[] guidsBotsGroups);
        #endregion

        #region <callback groups...>
        /// <summary>
        /// From callback groups through RCC connections, each group repeats the same three calls:
        /// list by domain guid, save one object, delete many by guid. Collaboration servers add a
        /// read by guid.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CCallbackGroup[] TWS_GetCallbackGroupsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CCallbackGroup TWS_SaveCallbackGroup(CCallbackGroup callbackGroup);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteCallbackGroups(string[] guidsCallbackGroups);
        #endregion


        #region <collaboration servers...>
        [OperationContract, WebInvoke(Method = "GET")]
        CCollaborationServer[] TWS_GetCollaborationServersByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CCollaborationServer TWS_GetCollaborationServerByGuid(string guidCollaborationServer);

        [OperationContract, WebInvoke(Method = "POST")]
        CCollaborationServer TWS_SaveCollaborationServer(CCollaborationServer collaborationServer);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteCollaborationServers(string[] guidsCollaborationServers);
        #endregion

        #region <intercom groups...>
        [OperationContract, WebInvoke(Method = "GET")]
        CIntercomGroup[] TWS_GetIntercomGroupsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CIntercomGroup TWS_SaveIntercomGroup(CIntercomGroup intercomGroup);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteIntercomGroups(string[] guidsIntercomGroups);
        #endregion

        #region <mail server...>
        [OperationContract, WebInvoke(Method = "GET")]
        CMailServer[] TWS_GetMailServersByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CMailServer TWS_SaveMailServer(CMailServer mailServer);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteMailServers(string[] guidsMailServers);
        #endregion

        #region <phone queues...>
        [OperationContract, WebInvoke(Method = "GET")]
        CPhoneQueue[] TWS_GetPhoneQueuesByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CPhoneQueue TWS_SavePhoneQueue(CPhoneQueue phoneQueue);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeletePhoneQueues(string[] guidsPhoneQueues);
        #endregion

        #region <scripts...>

        [OperationContract, WebInvoke(Method = "GET")]
        CScript[] TWS_GetScriptsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CScript TWS_SaveScript(CScript script);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteScripts(string[] guidsScripts);
        #endregion

        #region <sms providers...>

        [OperationContract, WebInvoke(Method = "GET")]
        CSmsProvider[] TWS_GetSmsProvidersByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CSmsProvider TWS_SaveSmsProvider(CSmsProvider smsProvider);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteSmsProviders(string[] guidsSmsProviders);
        #endregion

        #region <telenor links...>

        [OperationContract, WebInvoke(Method = "GET")]
        CTelenorLink[] TWS_GetTelenorLinksByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CTelenorLink TWS_SaveTelenorLink(CTelenorLink telenorLink);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteTelenorLinks(string[] guidsTelenorLinks);
        #endregion

        #region <directory servers A5000...>


        [OperationContract, WebInvoke(Method = "GET")]
        CDirectoryServerA5000[] TWS_GetDirectoryServersA5000ByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CDirectoryServerA5000 TWS_SaveDirectoryServerA5000(CDirectoryServerA5000 directoryServerA5000);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteDirectoryServersA5000(string[] guidsDirectoryServersA5000);
        #endregion

        #region <directory servers Intelligate...>


        [OperationContract, WebInvoke(Method = "GET")]
        CDirectoryServerIntelligate[] TWS_GetDirectoryServersIntelligateByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CDirectoryServerIntelligate TWS_SaveDirectoryServerIntelligate(CDirectoryServerIntelligate directoryServerIntelligate);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteDirectoryServersIntelligate(string[] guidsDirectoryServersIntelligate);
        #endregion

        #region <RCC connections...>
        [OperationContract, WebInvoke(Method = "GET")]
        CRccConnection[] TWS_GetRccConnectionsByDomain(string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CRccConnection TWS_SaveRccConnection(CRccConnection rccConnection);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteRccConnections(string[] guidsRccConnections);
        #endregion

        #region <email configurations...>
        /// <summary>
        /// Like bots groups, email configurations are found by application short name plus domain
        /// and come back as a single object.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CEmailConfiguration TWS_GetEmailConfigurationByApplicationShortName(string applicationShortName, string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CEmailConfiguration TWS_SaveEmailConfiguration(CEmailConfiguration emailConfiguration);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteEmailConfigurations(string[] guidsEmailConfigurations);
        #endregion

        #region <parameters...>

        /// <summary>
        /// Looked up by parameter name alone, with no domain, user or application guid.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GetParameterDefaultValue(string parameterName);

        [OperationContract, WebInvoke(Method = "GET")]
        CParameter[] TWS_GetParametersByApplication(string applicationShortName);

        [OperationContract, WebInvoke(Method = "POST")]
        CParameter TWS_SaveParameter(CParameter parameter);
        #endregion

        #region <targeted parameters...>
        /// <summary>
        /// A targeted parameter is found from its parent parameter's guid plus a domain guid.
        /// Parameters themselves are listed per application short name.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        CTargetedParameter[] TWS_GetTargetedParametersByParameter(string guidParameter, string guidDomain);

        [OperationContract, WebInvoke(Method = "POST")]
        CTargetedParameter TWS_SaveTargetedParameter(CTargetedParameter targetedParameter);

        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_DeleteTargetedParameters(string[] guidsTargetedParameters);
        #endregion

        /// <summary>
        /// Values for a group can be set one CMiniParameter at a time or as an array through
        /// TWS_SetParametersValuesForGroup. Both return a plain CResult with no payload type.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult TWS_SetParameterValueForParametersGroup(string guidGroup, CMiniParameter miniParameter);

        [OperationContract, WebInvoke(Method = "POST")]
        CResult TWS_SetParametersValuesForGroup(string guidGroup, CMiniParameter[] miniParameters);
        #region <services...>

        [OperationContract, WebInvoke(Method = "GET")]
        CTwsService[] TWS_GetServicesStatus();

        /// <summary>
        /// Start and stop take the service name in the body of a POST, so service control cannot
        /// be triggered from a plain URL.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_StartService(string serviceName);

        /// <summary>
        /// Returns an int like TWS_StartService, with the service name sent as a string in the
        /// body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_StopService(string serviceName);

        /// <summary>
        /// Returns void, so a caller over HTTP gets no status from this call. The password is
        /// passed in the body of the POST, not in the query string.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        void TWS_SetLocalAdminUser(string username, string domain, string password);

        /// <summary>
        /// Takes no parameters and returns an int over GET.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        int TWS_RemotingTest();
        #endregion

        #region <licences...>

        [OperationContract, WebInvoke(Method = "GET")]
        CLicenceInfos[] TWS_GetLicencesStatus();

        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GetDongleIdent();

        /// <summary>
        /// The licence text is passed as the content parameter of a GET, so it is bound from the
        /// query string like every other GET parameter here.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        int TWS_SaveLicenceFile(string content);
        #endregion

        #region <misc...>
        [OperationContract, WebInvoke(Method = "GET")]
        int TWS_KeepSessionAlive();

        /// <summary>
        /// The result is declared as Object, so the concrete type sent back depends on typeName,
        /// and the serializer must be able to recognise that type to write it.
        /// </summary>
        [OperationContract, WebInvoke(Method = "GET")]
        Object TWS_GetDefaultObject(string typeName, string parameter, string guidDomain);

        /// <summary>
        /// The only input is an ETwsVariant value, sent in the POST body.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        int TWS_InitDefaultData(ETwsVariant variant);

        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GetConfigPath();

        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GetVersion();

        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GetAdminMenu();

        /// <summary>
        /// Collects values for several entities in one POST. The four dialing-plan values follow
        /// the same order as in TWS_CreateDomain.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CQuickConfigResult TWS_RunQuickConfig(string companyName, string domainName, string pbxType, string pbxIpAddress, int dialingPlanInternalLength, string dialingPlanLocalCountryPrefix, string dialingPlanExternalPrefix, string dialingPlanInternationalPrefix, string username, string encryptedPassword);

        [OperationContract, WebInvoke(Method = "GET")]
        string[] TWS_GetHiddenItems(string guidDomain);

        [OperationContract, WebInvoke(Method = "GET")]
        CDevice[] TWS_GetDevicesByDomain(string guidDomain);

        /// <summary>
        /// Wraps its result in CResult&lt;CDevice&gt;, unlike most save operations in this
        /// contract, which return the bare object.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult<CDevice> TWS_SaveDevice(CDevice device);

        [OperationContract, WebInvoke(Method = "GET")]
        string TWS_GenerateLicencesReport();
        #endregion

        #region <FOR ADMIN>

        /// <summary>
        /// Reverse of TWS_GetAuthorizedMiniDataBySomething: starts from one grantee (guidWho of
        /// type guidWhoType) and filters its targets by the kinds in guidWhatTypes.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CMiniData[] TWS_GetAuthorizedMiniDataBySomeone(EGuidType guidWhoType, string guidWho, EGuidType[] guidWhatTypes, string guidDomain);
        #endregion

        #region <users search and settings...>

        /// <summary>
        /// Paged searches: page and count choose the slice. sortBy and sortDirection are free
        /// strings rather than enums, so this contract does not fix their valid values. They are
        /// POSTs, so the search text travels in the body, not the URL.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CSearchResult TWS_GetUsers(string domainGuid, int page, int count, string sortBy, string sortDirection, string search);

        [OperationContract, WebInvoke(Method = "POST")]
        CSearchResult TWS_GetUsersByPbxLink(string domainGuid, string pbxLinkGuid, int page, int count, string sortBy, string sortDirection, string search);

        [OperationContract, WebInvoke(Method = "POST")]
        CSearchResult TWS_GetUsersByPbxType(string domainGuid, EPbxType pbxType, int page, int count, string sortBy, string sortDirection, string search);
        

        /// <summary>
        /// The admin variant has no sort parameters, only paging and search text.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CSearchResult TWS_GetUsersForAdmin(string domainGuid, int page, int count, string search);

        
        /// <summary>
        /// Returns CResult&lt;CContact&gt; rather than the bare CContact of TWS_GetUserByUserName,
        /// so the caller reads the contact out of the wrapper.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult<CContact> TWS_GetUser(string domainGuid, string userGuid);

        /// <summary>
        /// Both uniqueness checks take the guid of the user being edited along with the value. The
        /// username check has no domain guid, while the device number check does.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult<bool> TWS_CheckUniqueUsername(string userGuid, string username);

        [OperationContract, WebInvoke(Method = "POST")]
        CResult<bool> TWS_CheckUniqueDeviceNumber(string userGuid, string domainGuid, string number);
        

        [OperationContract, WebInvoke(Method = "POST")]
        CMiniParameter TWS_GetMiniParameter(string parameterName, string userGuid, string domainGuid);

        /// <summary>
        /// Takes a caller-supplied defaultValue and one guid that may name a user or a domain.
        /// TWS_GetMiniParameter instead takes the user and domain guids separately.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        string TWS_GetParameterValue(string parameterName, string defaultValue, string guidUserOrDomain, string appShortName);

        /// <summary>
        /// User-level counterpart of TWS_SetParameterValueForParametersGroup, with the same
        /// CMiniParameter input and CResult output.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CResult TWS_SetMiniParameter(string userGuid, CMiniParameter miniParameter);
        

        /// <summary>
        /// Both contacts-list operations take the owning user's guid. Adding persons returns
        /// CContact objects rather than a count.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST")]
        CContactsList TWS_CreateContactsList(string userGuid, CContactsList contactsList);

        [OperationContract, WebInvoke(Method = "POST")]
        CContact[] TWS_AddPersonsInContactsList(string userGuid, string guidContactsList, string[] guidPersons);

        #endregion
    }
}
