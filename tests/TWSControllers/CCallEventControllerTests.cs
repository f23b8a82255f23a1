/*
 * Checks that saving a transfer records a relation between the held caller and the active call's
 * party. The controllers' relation-calls controller is swapped for a recording fake.
 */
using System.Reflection;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_ContextPO;
using TWS_Interface.Controllers;
using Xunit;
using CCall = TWS.Tests.TWSModels.CAlerterInformationTests.CCall;

namespace TWS.Tests.TWSControllers
{
    [Collection("TWS_Controllers")]
    public class CCallEventControllerTests
    {
        [Fact]
        public void Transfer_WithTheHeldCallInTheHeldList_RelatesTheHeldCallerToTheCurrentParty()
        {
            new CSession();
            // (CRelationsCalls reads the preferences, which need PresentationCore: a fake records the relation.)
            CFakeService<IRelationsCallsController> relations = new CFakeService<IRelationsCallsController>();
            // Reflection replaces the private field so the call event controller's call lands on
            // the fake rather than the real controller.
            typeof(CControllers).GetField("_relationCallsController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(CContextPO.Controllers, relations.Client);
            ICallEventController calls = CContextPO.Controllers.CallEventController;
            calls.ActiveCallEvent.Add(new CCall { m_currentState = EConnectionState.CallStateEstablished, m_Users = new[] { new CGenericUser { m_publicUserNumber = "0611111111" } } });
            calls.HoldCallEvent.Add(new CCall { m_currentState = EConnectionState.CallStateEstablished, m_Users = new[] { new CGenericUser { m_publicUserNumber = "0622222222" } } });

            calls.SaveTransfertInRelationCalls();

            // The held call's number comes first and the active call's second, in the order
            // SaveOrCreateRelationsCalls received them.
            Assert.Equal(new object[] { "0622222222", "0611111111" }, relations.Args("SaveOrCreateRelationsCalls"));
        }
    }
}
