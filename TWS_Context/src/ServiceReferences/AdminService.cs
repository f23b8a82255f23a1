using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_AdminService
{
    /// <summary>
    /// Contract of the TWS server's admin web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_AdminService.IAdminService")]
    public interface IAdminService
    {
    }

    /// <summary>
    /// WCF client of IAdminService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class AdminServiceClient : ClientBase<IAdminService>, IAdminService
    {
        public AdminServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
