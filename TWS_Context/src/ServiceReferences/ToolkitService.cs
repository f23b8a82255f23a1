using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_ToolkitService
{
    /// <summary>
    /// Contract of the TWS server's toolkit web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_ToolkitService.IToolkitWebSvc")]
    public interface IToolkitWebSvc
    {
    }

    /// <summary>
    /// WCF client of IToolkitWebSvc; CServices builds one per domain with its binding and address.
    /// </summary>
    public class ToolkitWebSvcClient : ClientBase<IToolkitWebSvc>, IToolkitWebSvc
    {
        public ToolkitWebSvcClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
