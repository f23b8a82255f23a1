using System;
using System.Threading;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    public class CNamedPipeTests
    {
        [Fact]
        public void SendMessage_ReachesOnMessage()
        {
            string name = "tws_pipe_" + Guid.NewGuid().ToString("N");
            string received = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                CNamedPipe server = new CNamedPipe(name);
                server.OnMessage += m => { received = m; done.Set(); };

                CNamedPipe.SendMessage(name, "hello pipe");

                Assert.True(done.WaitOne(20000));
                Assert.Equal("hello pipe", received);
            }
        }
    }
}
