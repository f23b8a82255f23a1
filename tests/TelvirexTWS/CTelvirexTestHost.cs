/*
 * Sets up what the Telvirex.TWS tests share. Init sets the CContext server factory and database
 * connection string once per process. FreePort hands out a loopback port, and WaitFor polls a
 * condition until a deadline passes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TWS_Context;

namespace TWS.Tests.TelvirexTWS
{
    /// <summary>
    /// What the tests of Telvirex.TWS share: the host's context (server factory, stand-in store), a free
    /// loopback port and a bounded wait.
    /// </summary>
    internal static class CTelvirexTestHost
    {
        private static bool s_init;

        public static void Init()
        {
            // The lock and the flag let tests on parallel threads call Init any number of times.
            // Only the first call assigns CContext, and later calls change nothing.
            lock (typeof(CTelvirexTestHost))
            {
                if (!s_init)
                {
                    CContext.Factory = new TWS_Context.Controllers.CServerFactory();
                    CContext.DatabaseConnectionString = "mongodb://localhost/tws_tests";
                    s_init = true;
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system choose an unused port. The listener is stopped
            // before the port is returned, so the caller binds that port number again itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls done every 20 ms and returns true as soon as it holds. It returns false once the
        /// clock passes the deadline. With the default 20000 ms, that is roughly a thousand checks.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int timeoutMs = 20000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done())
            {
                // done is checked before the deadline, so a condition that becomes true on the
                // last poll still counts as success.
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
