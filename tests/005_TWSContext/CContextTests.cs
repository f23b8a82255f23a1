using DorsaLix;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TWSContext
{
    [Collection("CContext")]
    public class CContextTests
    {
        public CContextTests()
        {
            CContextSetup.Init();
        }

        [Fact]
        public void DataPathAndDataURL_ComeFromTheParameters()
        {
            CContext.Database.Save(new CParameter() { Name = "TWSDataDirectory", Value = "/srv/tws_data_test" });
            CContext.Database.Save(new CParameter() { Name = "TWSDataURL", Value = "http://tws.test/tws/TWS_Data" });

            Assert.Equal("/srv/tws_data_test", CContext.DataPath);
            Assert.Equal("http://tws.test/tws/TWS_Data", CContext.DataURL);
        }

        [Fact]
        public void TwsVariant_IsTheUsersProductName_ElseTheVariant()
        {
            var guidUser = CContextSetup.NewGuid();
            CContext.Database.Save(new CParameter() { Name = "ProductName", Value = "MyProduct", OwnerGuid = guidUser });

            Assert.Equal("MyProduct", CContext.TwsVariant(guidUser));
            Assert.Equal(CContext.Variant.ToString(), CContext.TwsVariant(CContextSetup.NewGuid()));
        }
    }
}
