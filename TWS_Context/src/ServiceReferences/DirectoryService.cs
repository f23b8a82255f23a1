using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_DirectoryService
{
    /// <summary>
    /// Contract of the TWS server's directory web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_DirectoryService.IDirectoryService")]
    public interface IDirectoryService
    {
    }

    /// <summary>
    /// WCF client of IDirectoryService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class DirectoryServiceClient : ClientBase<IDirectoryService>, IDirectoryService
    {
        public DirectoryServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
