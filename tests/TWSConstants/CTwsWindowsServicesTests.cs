/*
 * Checks that CTwsWindowsServices.GetByPbxType turns a set of PBX types into the service names the
 * test expects, in that order, and gives an empty result for null or empty input.
 */
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    public class CTwsWindowsServicesTests
    {
        [Fact]
        public void GetByPbxType_GivesEachTypesServicesOnce()
        {
            string[] services = CTwsWindowsServices.GetByPbxType(new[] { EPbxType.AASTRA, EPbxType.MITEL, EPbxType.A400, EPbxType.AVAYA });

            Assert.Equal(new[] { CTwsWindowsServices.Vti, CTwsWindowsServices.Csta, CTwsWindowsServices.Mitai, CTwsWindowsServices.Atpc3 }, services);
        }

        [Fact]
        public void GetByPbxType_NullOrEmpty_GivesNoService()
        {
            Assert.Empty(CTwsWindowsServices.GetByPbxType(null));
            Assert.Empty(CTwsWindowsServices.GetByPbxType(new EPbxType[0]));
        }
    }
}
