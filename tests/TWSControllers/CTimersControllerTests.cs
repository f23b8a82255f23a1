/*
 * Tests CTimersController through TimersEvent, whose sender is the dictionary of running timers
 * keyed by call id. nextTick runs an action and then waits for the next event. Every assertion
 * therefore reads the timers one tick after the action.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TWS_Models;
using TWS_Controllers;
using Xunit;

namespace TWS.Tests.TWSControllers
{
    public class CTimersControllerTests
    {
        /// <summary>
        /// The next TimersEvent after the call, as its sender, within 10 s (the tick runs on the thread pool, slow to start on a loaded machine).
        /// </summary>
        private static Dictionary<string, CTimer> nextTick(CTimersController timers, Action action)
        {
            Dictionary<string, CTimer> result = null;
            ManualResetEvent ticked = new ManualResetEvent(false);
            EventHandler handler = (sender, e) => { result = (Dictionary<string, CTimer>)sender; ticked.Set(); };
            // The action runs before the handler is attached, so any tick raised during it is
            // missed and the result comes from a later tick.
            action();
            timers.TimersEvent += handler;
            Assert.True(ticked.WaitOne(10000), "no TimersEvent");
            timers.TimersEvent -= handler;
            return result;
        }

        [Fact]
        public void TimersEvent_EachSecond_GivesTheElapsedTimeOfEachCall()
        {
            CTimersController timers = new CTimersController();
            nextTick(timers, () => timers.AddTimer("call-1"));
            // The second tick is read rather than the first, so that elapsed time has built up
            // since the add.
            Dictionary<string, CTimer> tick = nextTick(timers, () => { });

            Assert.Equal(new[] { "call-1" }, tick.Keys);
            Assert.InRange(tick["call-1"].TimeSpanCall.TotalSeconds, 0.5, 10);
        }

        [Fact]
        public void AddTimer_KeepsARunningTimer_ResetTimer_RestartsIt_DeleteTimer_DropsIt()
        {
            CTimersController timers = new CTimersController();
            timers.AddTimer("call-1");
            timers.AddTimer("call-2");
            nextTick(timers, () => { });
            // Adding call-1 again must keep its running timer. Its Start is the baseline that the
            // reset below is compared with.
            DateTime start = nextTick(timers, () => timers.AddTimer("call-1"))["call-1"].Start;

            DateTime resetAt = DateTime.MinValue;
            // resetAt is taken just before ResetTimer, so the time since resetAt is an upper bound
            // on the restarted TimeSpanCall.
            Dictionary<string, CTimer> tick = nextTick(timers, () => { resetAt = DateTime.Now; timers.ResetTimer("call-1"); timers.DeleteTimer("call-2"); });

            Assert.Equal(new[] { "call-1" }, tick.Keys);
            Assert.True(tick["call-1"].Start > start);
            // Counted from the reset, not from the first start a tick or more earlier.
            Assert.True(tick["call-1"].TimeSpanCall <= DateTime.Now - resetAt);
        }
    }
}
