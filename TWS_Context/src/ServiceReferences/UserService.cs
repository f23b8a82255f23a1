using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_UserService
{
    /// <summary>
    /// Contract of the TWS server's user web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_UserService.IUserService")]
    public interface IUserService
    {
    }

    /// <summary>
    /// WCF client of IUserService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class UserServiceClient : ClientBase<IUserService>, IUserService
    {
        public UserServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
