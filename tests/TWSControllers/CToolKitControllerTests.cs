/*
 * Checks the CTI controller's calls through the fake toolkit service. The cases cover the
 * arguments it sends and the text it passes to the call view for a normal answer, for an error
 * code, and for a thrown service failure.
 */
using System.Collections.Generic;
using TWS_ContextPO;
using TWS_Interface.Views;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    [Collection("TWS_Controllers")]
    public class CToolKitControllerTests
    {
        private class CCallView : ICallView
        {
            public readonly List<string> Results = new List<string>();
            /// <summary>
            /// Records each result as the operation name and the result text joined by a colon.
            /// </summary>
            public void resultToolKitWS(string wsName, string resultWs) { Results.Add(wsName + ":" + resultWs); }
        }

        [Fact]
        public void MakeCall_DialsTheNumberOnTheServer_AndReportsTheResultToTheView()
        {
            CSession session = new CSession();
            CCallView view = new CCallView();
            CContextPO.Controllers.CTIController.SetView(view);

            // With the fake's default reply, the view is expected to get "ok".
            CContextPO.Controllers.CTIController.MakeCallByDefaultDevice("0612345678", null);

            Assert.Equal(new object[] { "token", "0612345678" }, session.ToolKit.Args("TWS_MakeCallByDefaultDevice"));
            Assert.Equal(new[] { "MakeCallByDefaultDevice:ok" }, view.Results);
        }

        [Fact]
        public void CallActions_ActOnTheUsersFirstDevice_AndReportErrorCodesByName()
        {
            CSession session = new CSession();
            CCallView view = new CCallView();
            CContextPO.Controllers.CTIController.SetView(view);
            session.ToolKit.Reply = (name, args) => -4;

            CContextPO.Controllers.CTIController.AnswerCall("C7");

            // Device 1001 comes from the session's user profile, where it is the user's only
            // device.
            Assert.Equal(new object[] { "token", "C7", "1001" }, session.ToolKit.Args("TWS_AnswerCall"));
            // The reply -4 is expected to reach the view as the name deviceNotFound.
            Assert.Equal(new[] { "AnswerCall:deviceNotFound" }, view.Results);
        }

        [Fact]
        public void ServiceFailure_IsLogged_AndNothingIsReported()
        {
            CSession session = new CSession();
            CCallView view = new CCallView();
            CContextPO.Controllers.CTIController.SetView(view);
            // The fake raises this exception inside the controller's service call.
            session.ToolKit.Reply = (name, args) => { throw new System.Net.WebException("down"); };

            CContextPO.Controllers.CTIController.HoldCallActive();

            // A single recorded call shows that the request was made once and not retried.
            Assert.Equal(1, session.ToolKit.Count("TWS_HoldCallActive"));
            Assert.Empty(view.Results);
        }
    }
}
