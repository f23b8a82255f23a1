using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_RulesService
{
    /// <summary>
    /// Contract of the TWS server's rules web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_RulesService.IRulesService")]
    public interface IRulesService
    {
    }

    /// <summary>
    /// WCF client of IRulesService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class RulesServiceClient : ClientBase<IRulesService>, IRulesService
    {
        public RulesServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
