/*
 * Checks which server the media service client of the static context points at. A domain uses its
 * company's TwsServer, a company or container uses its own, and an unknown or null guid goes to
 * localhost. The client is cast to a WCF ClientBase to read its endpoint address.
 */
using System;
using System.ServiceModel;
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

            // The domain guid leads through the CCloudDomain's CompanyGuid to the CCloudCompany's
            // TwsServer.
            var media = CContext.Services.Media(guidDomain);

            Assert.Equal("tws-company.test", hostOf(media));
            Assert.Equal("/tws/TWS_MediaWebSvc/TWS_MediaWebSvc.svc", uriOf(media).AbsolutePath);
            // A second call for this guid returns the same client instance.
            Assert.Same(media, CContext.Services.Media(guidDomain));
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
            // A null guid is also accepted and gives the localhost client.
            Assert.Equal("localhost", hostOf(CContext.Services.Media(null)));
        }
    }
}
