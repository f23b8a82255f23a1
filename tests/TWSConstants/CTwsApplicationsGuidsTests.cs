/*
 * Checks the mapping between application names and the guid constants of CTwsApplicationsGuids.
 */
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    public class CTwsApplicationsGuidsTests
    {
        [Fact]
        public void GetAndParse_RoundTrip()
        {
            // Get matches the name regardless of case, and Parse gives the name back in upper
            // case.
            string guid = CTwsApplicationsGuids.Get("TWS-cal");

            Assert.Equal(CTwsApplicationsGuids.CAL, guid);
            Assert.Equal("TWS-CAL", CTwsApplicationsGuids.Parse(guid));
            Assert.Equal("TWS-CAL", CTwsApplicationsGuids.Parse(guid.ToUpper()));
            // The array form drops unknown values and repeats, keeping the order in which values
            // are first seen.
            Assert.Equal(new[] { "TWS-CAL", "TWS-OMK" },
                CTwsApplicationsGuids.Parse(new[] { guid, "not-a-guid", CTwsApplicationsGuids.OMK, guid }));
        }

        [Fact]
        public void UnknownName_GivesNull()
        {
            Assert.Null(CTwsApplicationsGuids.Get("TWS-XYZ"));
            // Get needs the full prefixed name, and a null name gives null rather than an error.
            Assert.Null(CTwsApplicationsGuids.Get("CAL"));
            Assert.Null(CTwsApplicationsGuids.Get(null));
            Assert.Null(CTwsApplicationsGuids.Parse("11111111-ffff-ffff-ffff-ffffffffffff"));
            Assert.Null(CTwsApplicationsGuids.Parse(""));
        }

        [Fact]
        public void GetClientApplications_AddsOmkOnlyForAll()
        {
            string[] basic = { CTwsApplicationsGuids.CAL, CTwsApplicationsGuids.SMT, CTwsApplicationsGuids.SRV, CTwsApplicationsGuids.SLF };

            // Without the flag the four applications come back in this order; with it, OMK is
            // appended last.
            Assert.Equal(basic, CTwsApplicationsGuids.GetClientApplications(false));
            Assert.Equal(new[] { basic[0], basic[1], basic[2], basic[3], CTwsApplicationsGuids.OMK }, CTwsApplicationsGuids.GetClientApplications(true));
        }
    }
}
