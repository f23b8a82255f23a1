using System;
using TWS_Context;
using TWS_Context.Controllers;
using Xunit;

namespace TWS.Tests.TWSContext
{
    /// <summary>
    /// CContext is static: the tests that use it run one after the other, on the in-process store,
    /// with the server factory set as a host sets it.
    /// </summary>
    [CollectionDefinition("CContext")]
    public class CContextCollection
    {
    }

    internal static class CContextSetup
    {
        private static bool _done = false;

        public static void Init()
        {
            lock (typeof(CContextSetup))
            {
                if (_done)
                {
                    return;
                }
                CContext.DatabaseConnectionString = "mongodb://localhost/tws_tests";
                CContext.Factory = new CServerFactory();
                _done = true;
            }
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
