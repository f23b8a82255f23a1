using System.ServiceModel;
using System.ServiceModel.Channels;

namespace TWS_Context.TWS_MediaService
{
    /// <summary>
    /// Contract of the TWS server's media web service (SOAP over BasicHttpBinding), with the operations this
    /// side calls.
    /// </summary>
    [ServiceContract(Namespace = "http://telvirex.fr", ConfigurationName = "TWS_MediaService.IMediaService")]
    public interface IMediaService
    {
        /// <summary>
        /// Numbers of the media devices (virtual devices) of a domain.
        /// </summary>
        [OperationContract]
        string[] TWS_GetMediaDeviceNumberListByDomain(string guidDomain);
    }

    /// <summary>
    /// WCF client of IMediaService; CServices builds one per domain with its binding and address.
    /// </summary>
    public class MediaServiceClient : ClientBase<IMediaService>, IMediaService
    {
        public MediaServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string[] TWS_GetMediaDeviceNumberListByDomain(string guidDomain)
        {
            return base.Channel.TWS_GetMediaDeviceNumberListByDomain(guidDomain);
        }
    }
}
