using System;
using System.IO.Pipes;
using System.Reflection;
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

                // Once the message is read the server closes its stream; disposing then succeeds.
                var pipe = (NamedPipeServerStream)typeof(CNamedPipe).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
                Assert.True(SpinWait.SpinUntil(() => !pipe.IsConnected, 20000));
                server.Dispose();
            }
        }

        [Fact]
        public void Dispose_BeforeAnyClient_ReleasesThePipe()
        {
            string name = "tws_pipe_" + Guid.NewGuid().ToString("N");
            new CNamedPipe(name).Dispose();

            // The name is free again: a second server on it would fail while the first held it.
            new CNamedPipe(name).Dispose();
        }
    }
}
