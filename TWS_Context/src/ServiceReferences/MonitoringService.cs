using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_MonitoringService
{
    /// <summary>
    /// Contract of the TWS server's monitoring web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_MonitoringService.IMonitoringService")]
    public interface IMonitoringService
    {
    }

    /// <summary>
    /// WCF client of IMonitoringService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class MonitoringServiceClient : ClientBase<IMonitoringService>, IMonitoringService
    {
        public MonitoringServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
    }
}
