using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DorsaLix;
using DorsaLix.Cloud;
using TWS_Context;
using TWS_Context.TWS_MediaService;
using Xunit;

namespace TWS.Tests.TWSContext
{
    [Collection("CContext")]
    public class CServicesTests
    {
        public CServicesTests()
        {
            CContextSetup.Init();
        }

        private static Uri uriOf(IMediaService service)
        {
            return ((ClientBase<IMediaService>)service).Endpoint.Address.Uri;
        }

        private static string hostOf(IMediaService service)
        {
            return uriOf(service).Host;
        }

        [Fact]
        public void Media_ForADomain_PointsAtTheServerOfItsCompany_AndIsKept()
        {
            var guidCompany = CContextSetup.NewGuid();
            var guidDomain = CContextSetup.NewGuid();
            CContext.Database.Save(new CCloudCompany() { Guid = guidCompany, Email = "company@tws.test", TwsServer = "tws-company.test" });
            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain, CompanyGuid = guidCompany });

            var media = CContext.Services.Media(guidDomain);

            Assert.Equal("tws-company.test", hostOf(media));
            Assert.Equal("/tws/TWS_MediaWebSvc/TWS_MediaWebSvc.svc", uriOf(media).AbsolutePath);
            Assert.Same(media, CContext.Services.Media(guidDomain));
        }

        /// <summary>
        /// Faults the client's channel as a failed call can. Under Mono no failed call faults a
        /// basic HTTP client, so its runtime channel (behind the channel proxy) is faulted directly.
        /// </summary>
        private static void fault(IMediaService service)
        {
            var proxy = RemotingServices.GetRealProxy(((ClientBase<IMediaService>)service).InnerChannel);
            var channel = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
        }

        [Fact]
        public void Media_AFaultedClient_IsReplacedByANewOne()
        {
            var guidDomain = CContextSetup.NewGuid();
            var media = CContext.Services.Media(guidDomain);
            fault(media);
            Assert.Equal(CommunicationState.Faulted, ((ICommunicationObject)media).State);

            var next = CContext.Services.Media(guidDomain);
            Assert.NotSame(media, next);
            Assert.NotEqual(CommunicationState.Faulted, ((ICommunicationObject)next).State);
        }

        [Fact]
        public void Media_ForACompanyOrAContainer_PointsAtItsServer()
        {
            var guidCompany = CContextSetup.NewGuid();
            var guidContainer = CContextSetup.NewGuid();
            CContext.Database.Save(new CCloudCompany() { Guid = guidCompany, Email = "company@tws.test", TwsServer = "tws-direct.test" });
            CContext.Database.Save(new CCloudContainer() { Guid = guidContainer, TwsServer = "tws-container.test" });

            Assert.Equal("tws-direct.test", hostOf(CContext.Services.Media(guidCompany)));
            Assert.Equal("tws-container.test", hostOf(CContext.Services.Media(guidContainer)));
        }

        [Fact]
        public void Media_WithoutAStoredServer_PointsAtLocalhost()
        {
            Assert.Equal("localhost", hostOf(CContext.Services.Media(CContextSetup.NewGuid())));
            Assert.Equal("localhost", hostOf(CContext.Services.Media(null)));
        }
    }
}
