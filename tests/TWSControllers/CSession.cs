using System.Collections.Generic;
using System.Reflection;
using DorsaLix;
using TWS_ContextPO;
using TWS_Factory;
using TWS_Models;
using TWS_Models.WebManager;
using TWS_Models.WebManager.WebServices;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// The controllers share process-wide state (CContextPO, CDataUtils, CWebServicesManager):
    /// their tests run one at a time.
    /// </summary>
    [CollectionDefinition("TWS_Controllers", DisableParallelization = true)]
    public class CControllersCollection
    {
    }

    /// <summary>
    /// A logged-in session of user "U1" on device 1001, with the TWS server's web services replaced
    /// by fakes, and the controllers built afresh by the program's CFactory. (CPreferenceController
    /// cannot load under Mono: its brush field needs PresentationCore. The paths that read the
    /// preferences are left untested here.)
    /// </summary>
    public class CSession
    {
        public const string UserGuid = "U1";

        public CFakeService<IToolkitWebSvc> ToolKit;
        public CFakeService<IUserService> User;
        public CFakeService<IDirectoryService> Directory;
        public CFakeService<IRulesService> Rules;

        public CSession(params CMiniParameter[] parameters)
        {
            typeof(CContextPO).GetField("_controllers", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            CFactory.Init();

            CDataUtils.ServerName = "127.0.0.1";
            CWebServicesManager.Instance = null;
            ToolKit = new CFakeService<IToolkitWebSvc>().Into(CWebServicesManager.Instance.ToolKit);
            User = new CFakeService<IUserService>().Into(CWebServicesManager.Instance.User);
            Directory = new CFakeService<IDirectoryService>().Into(CWebServicesManager.Instance.Directory);
            Rules = new CFakeService<IRulesService>().Into(CWebServicesManager.Instance.Rules);

            CDataUtils.Token = "token";
            CDataUtils.UserProfile = new CUserProfile
            {
                User = new CContact
                {
                    Guid = UserGuid,
                    Devices = new List<CDevice> { new CDevice { Number = "1001" } },
                    UserInfos = new CUserInfos { Username = "operator", Culture = "en-US" }
                },
                AuthorizedApplications = new List<string> { "TWS-SMT" },
                Parameters = new List<CMiniParameter>(parameters),
                PhoneQueues = new List<CPhoneQueue>()
            };
        }

        /// <summary>
        /// Parameters sent by TWS_SetParametersForUser calls, in order.
        /// </summary>
        public List<CMiniParameter> SavedParameters()
        {
            List<CMiniParameter> result = new List<CMiniParameter>();
            lock (User.Calls)
            {
                foreach (var call in User.Calls)
                {
                    if (call.Key == "TWS_SetParametersForUser")
                        result.AddRange((CMiniParameter[])call.Value[1]);
                }
            }
            return result;
        }
    }
}
