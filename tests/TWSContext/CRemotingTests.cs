/*
 * Checks that CRemoting.Init configures .NET Remoting from a file in the base directory. The file
 * is named after the application object's type followed by _Remote.Config. It is read only on the
 * first Init for that application, and a missing file makes Init throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TWSContext
{
    public class CRemotingTests
    {
        public class CRemotingTestApp { }
        public class CRemotingMissingApp { }
        public class CRemoteThing : MarshalByRefObject { }

        [Fact]
        public void Init_ReadsTheAppsRemoteConfig_Once()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory + "CRemotingTestApp_Remote.Config";
            File.WriteAllText(path,
                "<configuration><system.runtime.remoting><application><client>" +
                "<wellknown type=\"" + typeof(CRemoteThing).AssemblyQualifiedName + "\" url=\"tcp://localhost:65000/RemoteThing\" />" +
                "</client></application></system.runtime.remoting></configuration>");
            try
            {
                CRemoting.Init(new CRemotingTestApp());
                // The wellknown entry is now among the registered client types, showing the file
                // was read.
                Assert.Contains(RemotingConfiguration.GetRegisteredWellKnownClientTypes(), t => t.ObjectType == typeof(CRemoteThing));

                // a second Init of the same application does not read the file again
                File.Delete(path);
                // Without the file this Init would throw, as the next test shows, so its passing
                // means the file was not read again.
                CRemoting.Init(new CRemotingTestApp());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Init_WithoutConfigFile_Throws()
        {
            Assert.ThrowsAny<Exception>(() => CRemoting.Init(new CRemotingMissingApp()));
        }
    }
}
