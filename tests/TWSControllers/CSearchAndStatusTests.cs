/*
 * Drives the search and status controllers through a fresh session whose web services are fakes.
 * The tests check the arguments each controller sends and what it reports to its view or to the
 * current presence.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_ContextPO;
using TWS_Models;
using TWS_Interface.Views.Search;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    /// <summary>
    /// (A found contact becomes a CContactExt, whose constructors need PresentationCore: the
    /// results themselves cannot be built under Mono.)
    /// </summary>
    [Collection("TWS_Controllers")]
    public class CSearchAndStatusTests
    {
        private class CSearchBarView : ISearchBarView
        {
            /// <summary>
            /// Each report is kept as the info text and the result flag joined by a colon, for
            /// example "0:False".
            /// </summary>
            public readonly List<string> Infos = new List<string>();
            public void DisplaySearchInfo(string infoResult, bool? isResult) { Infos.Add(infoResult + ":" + isResult); }
            public void SearchTextEmpty() { }
        }

        [Fact]
        public void Search_AsksTheDirectory_AndTellsTheSearchBarWhatItFound_WhileNoTextOnlyClears()
        {
            CSession session = new CSession();
            CSearchBarView view = new CSearchBarView();
            CContextPO.Controllers.Search.SetView(view);
            // An empty array makes the search return no contacts.
            session.Directory.Reply = (name, args) => new CContact[0];

            CContextPO.Controllers.Search.Search("Zed");
            // A text made only of a space is expected to cause no directory call, which the count
            // of 1 below checks.
            CContextPO.Controllers.Search.Search(" ");

            Assert.Equal(new object[] { "token", "Zed" }, session.Directory.Args("TWS_SearchContacts"));
            Assert.Equal(1, session.Directory.Count("TWS_SearchContacts"));
            // The single report comes from the "Zed" search: zero results with the flag false.
            Assert.Equal(new[] { "0:False" }, view.Infos);
            Assert.Empty(CContextPO.Controllers.Search.SearchResult);
        }

        [Fact]
        public void Status_GoesOnlineOrOfflineWithAForward_ThroughTheUserService_AndIsTheCurrentPresence()
        {
            CSession session = new CSession();

            CContextPO.Controllers.StatusController.SetOfflineStatusTws("0600");
            // offline: the alerter shows no queue toasts
            Assert.Equal("OFFLINE", CDataUtils.CurrentTwsPresence.StatusBusy);
            CContextPO.Controllers.StatusController.SetOnlineStatusTws(true);

            // The token set by the session comes first in both service calls, ahead of the forward
            // number or the online flag.
            Assert.Equal(new object[] { "token", "0600" }, session.User.Args("TWS_SetOfflineStatusTws"));
            Assert.Equal(new object[] { "token", true }, session.User.Args("TWS_SetOnlineStatusTws"));
            Assert.Equal("ONLINE", CDataUtils.CurrentTwsPresence.StatusBusy);
        }
    }
}
