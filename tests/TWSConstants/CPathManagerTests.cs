/*
 * Lays out a throwaway folder tree under the temp path and runs CPathManager in a new AppDomain
 * whose base is a bin folder three levels down, so each case controls what the upward search can
 * find. Calls reach that domain through CProbe. The cases check that config and data folders are
 * found in ancestors, that version.xml supplies the version and variant with defaults when
 * missing, and that a missing config folder throws.
 */
using System;
using System.IO;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TWSConstants
{
    /// <summary>
    /// CPathManager searches from the application base folder, so each case runs in an AppDomain
    /// whose base is a folder the test lays out.
    /// </summary>
    public class CPathManagerTests : IDisposable
    {
        /// <summary>
        /// Runs CPathManager inside the AppDomain whose base folder is under test.
        /// </summary>
        public class CProbe : MarshalByRefObject
        {
            public string ConfigPath() { return CPathManager.GetConfigPath(); }
            public string DataPath() { return CPathManager.GetDataPath(); }
            public string Version() { return CPathManager.GetVersion(); }
            public string Variant() { return CPathManager.GetVariant().ToString(); }
            public string ConfigPathError()
            {
                // Gives null when no exception is thrown, else the exception's type name, which
                // crosses the domain boundary as a plain string.
                try { CPathManager.GetConfigPath(); return null; }
                catch (CTwsException ex) { return ex.GetType().Name; }
            }
        }

        private readonly string _root;
        private readonly string _app;
        /// <summary>
        /// Set by Probe; it stays null when a test never creates a domain, which Dispose checks
        /// before unloading.
        /// </summary>
        private AppDomain _domain;

        public CPathManagerTests()
        {
            // root/tws_config, root/a/TWS_Web/tws_data, program in root/a/b/bin
            _root = Path.Combine(Path.GetTempPath(), "tws_paths_" + Guid.NewGuid().ToString("N"));
            _app = Path.Combine(_root, "a", "b", "bin");
            Directory.CreateDirectory(_app);
        }

        public void Dispose()
        {
            if (_domain != null)
                AppDomain.Unload(_domain);
            Directory.Delete(_root, true);
        }

        private CProbe Probe()
        {
            _domain = AppDomain.CreateDomain("paths", null, new AppDomainSetup { ApplicationBase = _app });
            // CProbe is created in the new domain from the test assembly and unwrapped as a proxy,
            // since it derives from MarshalByRefObject, so its methods run there.
            return (CProbe)_domain.CreateInstanceFromAndUnwrap(typeof(CProbe).Assembly.Location, typeof(CProbe).FullName);
        }

        private static string Full(string dir)
        {
            // Normalises both paths so that a trailing separator does not cause a mismatch.
            return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar);
        }

        [Fact]
        public void FoldersAreFoundUpward_AndVersionXmlIsRead()
        {
            string config = Path.Combine(_root, "tws_config");
            string data = Path.Combine(_root, "a", "TWS_Web", "tws_data");
            Directory.CreateDirectory(config);
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(config, "version.xml"), "<version><global>4.5.2</global><variant>Aastra</variant></version>");

            CProbe probe = Probe();

            Assert.Equal(Full(config), Full(probe.ConfigPath()));
            Assert.Equal(Full(data), Full(probe.DataPath()));
            Assert.Equal("4.5.2", probe.Version());
            // The variant text in this file maps to TWP, while OtherVariant shows that another
            // text gives TWS.
            Assert.Equal(ETwsVariant.TWP.ToString(), probe.Variant());
        }

        [Fact]
        public void MissingVersionXml_GivesDefaults()
        {
            // The config folder sits two levels above bin but holds no version.xml, so the
            // defaults 4.1 and TWS are expected.
            Directory.CreateDirectory(Path.Combine(_root, "a", "tws_config"));

            CProbe probe = Probe();

            Assert.Equal("4.1", probe.Version());
            Assert.Equal(ETwsVariant.TWS.ToString(), probe.Variant());
        }

        [Fact]
        public void NoConfigFolder_ThrowsTwsException()
        {
            // No tws_config folder is created, so the search ends in CTwsException.
            Assert.Equal(nameof(CTwsException), Probe().ConfigPathError());
        }

        [Fact]
        public void OtherVariant_GivesTws()
        {
            // This time the config folder is inside bin itself, where the search starts.
            string config = Path.Combine(_app, "tws_config");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "version.xml"), "<version><global>4.5</global><variant>telvirex</variant></version>");

            Assert.Equal(ETwsVariant.TWS.ToString(), Probe().Variant());
        }
    }
}
