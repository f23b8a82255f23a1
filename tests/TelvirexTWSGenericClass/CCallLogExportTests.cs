/*
 * Checks that an ended call is copied out of the history in two ways. The first is a row in an
 * SQLite table that the domain names through a CallLog-ExternalODBC parameter, read back over
 * ODBC. The second is a call to the Export method of a plug-in DLL compiled into the
 * GenericExportCallLog folder. Each test gets fresh domain and user GUIDs and its own temporary
 * database file, so its parameters, history and exported file match no other test's. The call
 * itself is driven by CCallSetup.Call, which saves the connection once while it rings and again
 * when it ends.
 */
using System;
using System.CodeDom.Compiler;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using DorsaLix;
using Microsoft.CSharp;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TelvirexTWSGenericClass
{
    /// <summary>
    /// Copies of the call history: the domain's external table through ODBC (SQLite's ODBC driver,
    /// Debian package libsqliteodbc) and the export plug-ins of the GenericExportCallLog folder.
    /// </summary>
    [Collection("CContext")]
    public class CCallLogExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets new GUIDs and a new file
        /// name.
        /// </summary>
        private readonly string _domain = CCallSetup.NewGuid();
        private readonly string _user = CCallSetup.NewGuid();
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "tws_calls_" + Guid.NewGuid().ToString("N") + ".db");

        public CCallLogExportTests()
        {
            CCallSetup.Init();
        }

        public void Dispose()
        {
            // Removes the SQLite file of this test; the table lives only for one test.
            File.Delete(_dbFile);
        }

        private string OdbcConnectionString
        {
            get { return "Driver=SQLite3;Database=" + _dbFile; }
        }

        /// <summary>
        /// Opens a new connection for each statement, so no connection outlives a helper call.
        /// </summary>
        private void Execute(string sql)
        {
            using (OdbcConnection con = new OdbcConnection(OdbcConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = new OdbcCommand(sql, con))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the values of the first row only, or null when the query yields no row.
        /// </summary>
        private object[] Row(string sql)
        {
            using (OdbcConnection con = new OdbcConnection(OdbcConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = new OdbcCommand(sql, con))
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    object[] values = new object[reader.FieldCount];
                    // Values come back as whatever types the driver returns, so the tests compare
                    // them through ToString.
                    reader.GetValues(values);
                    return values;
                }
            }
        }

        private void CreateTable(string name)
        {
            // The columns cover the call, timing, contact and device fields an export can write.
            // The table name is joined into the statement as given, so only fixed names are passed
            // in.
            Execute("CREATE TABLE " + name + " (CallId TEXT, Device TEXT, CallCrossRef TEXT, RootCallCrossRef TEXT, Success INTEGER, InOut INTEGER, InternalCall INTEGER, "
                + "TimeStart TEXT, TimeStart1 TEXT, TimeEnd TEXT, TimeTotal INTEGER, TimeRinging INTEGER, TimeSpeaking INTEGER, CallYear INTEGER, CallMonth INTEGER, "
                + "CallDay INTEGER, CallDayOfMonth INTEGER, CallHour INTEGER, UserGuid TEXT, ContactGuid TEXT, ContactLastName TEXT, ContactFirstName TEXT, "
                + "ContactCompanyName TEXT, ContactPhoneNumber TEXT, AlertingDevice TEXT, CalledDevice TEXT, CallingDevice TEXT, AnsweringDevice TEXT, LastRedirectionDevice TEXT)");
        }

        [Fact]
        public void EndedCall_IsCopiedToTheDomainsOdbcTable()
        {
            CreateTable("CallsHistory");
            // Stores the ODBC connection string as a parameter owned by the domain, which is where
            // the export reads its target.
            CCallSetup.StoreParameter("CallLog-ExternalODBC", OdbcConnectionString, _domain);
            CCallSetup.StoreContact(_domain, "Anna", "Berg", "0611111111");

            // true makes this an answered call: alerting, then established, then cleared, with a
            // save at ringing and at the end.
            CGenericConnection conn = CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0611111111", true);

            CCallHistory history = Assert.Single(CCallSetup.History(_user));
            object[] row = Row("SELECT CallId, Device, CallCrossRef, Success, InOut, UserGuid, ContactLastName, ContactPhoneNumber FROM CallsHistory");
            Assert.NotNull(row);
            Assert.Equal(history.CallId, row[0].ToString());
            // 201 is the device number that CCallSetup.Ringing gives every connection.
            Assert.Equal("201", row[1].ToString());
            Assert.StartsWith("conn-", row[2].ToString());
            // The connection id that Ringing builds as conn- plus a GUID is expected in
            // CallCrossRef.
            Assert.Equal(conn.m_connectionId, row[2].ToString());
            Assert.Equal("1", row[3].ToString());
            // For an incoming call the test expects InOut to be 0.
            Assert.Equal("0", row[4].ToString());
            Assert.Equal(_user, row[5].ToString());
            Assert.Equal("Berg", row[6].ToString());
            Assert.Equal("0611111111", row[7].ToString());
        }

        [Fact]
        public void UnsafeTableName_WritesNothing()
        {
            CreateTable("CallsHistory");
            CCallSetup.StoreParameter("CallLog-ExternalODBC", OdbcConnectionString, _domain);
            // The table name carries a second statement after a semicolon.
            CCallSetup.StoreParameter("CallLog-ExternalODBCTable", "CallsHistory; DELETE FROM CallsHistory", _domain);

            CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0677777777", true);

            // The call is still logged in the history; only the ODBC copy is affected.
            Assert.Single(CCallSetup.History(_user));
            // The test expects no row to be written at all: the COUNT stays 0, rather than a row
            // being added and then deleted.
            Assert.Equal("0", Row("SELECT COUNT(*) FROM CallsHistory")[0].ToString());
        }

        [Fact]
        public void EndedCall_IsGivenToTheExportPlugInsOfTheFolder()
        {
            // a host's configuration folder beside the program, unless one is found already
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tws_config"));
            string folder = Path.Combine(CContext.ConfigPath, "GenericExportCallLog");
            Directory.CreateDirectory(folder);
            // The plug-in writes its file next to itself, named after the user, so this test reads
            // only its own export.
            string exported = Path.Combine(folder, "exported_" + _user + ".txt");
            CompilePlugIn(Path.Combine(folder, "tws_exportcalllog_test.dll"));

            CCallSetup.Call(_domain, _user, EConnectionDirection.ConnectionDirectionIncoming, "0688888888", true);

            CCallHistory history = Assert.Single(CCallSetup.History(_user));
            // The plug-in wrote the CallId of the history it was given, so the file must hold
            // exactly the id of the single history row.
            Assert.Equal(history.CallId, File.ReadAllText(exported));
        }

        /// <summary>
        /// A plug-in as a third party writes it: a class with Export(CCallHistory, object), here
        /// writing the call id to a file named after the user, beside the plug-in. A class of the
        /// same assembly with such a method but no parameterless constructor is not a plug-in.
        /// </summary>
        private static void CompilePlugIn(string path)
        {
            // A DLL already in the folder from an earlier run is kept and used as it is.
            if (File.Exists(path))
            {
                return;
            }
            // The first class has an Export method of the right shape but only a constructor with
            // a parameter. The second is the one expected to run.
            string code =
                "using System.IO;\n" +
                "public class AHelperWithoutDefaultConstructor\n" +
                "{\n" +
                "  public AHelperWithoutDefaultConstructor(string folder) { }\n" +
                "  public void Export(DorsaLix.CCallHistory history, object genericElement) { }\n" +
                "}\n" +
                "public class ExportToFile\n" +
                "{\n" +
                "  public void Export(DorsaLix.CCallHistory history, object genericElement)\n" +
                "  {\n" +
                "    string folder = Path.GetDirectoryName(typeof(ExportToFile).Assembly.Location);\n" +
                "    File.WriteAllText(Path.Combine(folder, \"exported_\" + history.UserGuid + \".txt\"), history.CallId);\n" +
                "  }\n" +
                "}\n";
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = path;
            // The assembly is written to disk at path, so the host can find it in the folder.
            parameters.GenerateInMemory = false;
            parameters.ReferencedAssemblies.Add("System.dll");
            // Referencing the assembly that holds CCallHistory makes the plug-in's
            // DorsaLix.CCallHistory parameter the same type the host passes in.
            parameters.ReferencedAssemblies.Add(typeof(CCallHistory).Assembly.Location);
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(parameters, code);
                // On failure, the assert message lists every compiler error, one per line.
                Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.ToString())));
            }
        }
    }
}
