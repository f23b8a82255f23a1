/*
 * Checks values the static context derives from stored parameters. It also checks that a second
 * thread reading the lazily opened database, while the first is still opening it, gets one it can
 * query.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorsaLix;
using MongoDB.Driver;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TWSContext
{
    [Collection("CContext")]
    public class CContextTests
    {
        public CContextTests()
        {
            CContextSetup.Init();
        }

        [Fact]
        public void DataPathAndDataURL_ComeFromTheParameters()
        {
            // Both parameters are stored with no owner; DataPath and DataURL return their values
            // unchanged.
            CContext.Database.Save(new CParameter() { Name = "TWSDataDirectory", Value = "/srv/tws_data_test" });
            CContext.Database.Save(new CParameter() { Name = "TWSDataURL", Value = "http://tws.test/tws/TWS_Data" });

            Assert.Equal("/srv/tws_data_test", CContext.DataPath);
            Assert.Equal("http://tws.test/tws/TWS_Data", CContext.DataURL);
        }

        [Fact]
        public void TwsVariant_IsTheUsersProductName_ElseTheVariant()
        {
            var guidUser = CContextSetup.NewGuid();
            CContext.Database.Save(new CParameter() { Name = "ProductName", Value = "MyProduct", OwnerGuid = guidUser });

            // A ProductName parameter owned by the user wins; a user without one gets the
            // context's Variant as text.
            Assert.Equal("MyProduct", CContext.TwsVariant(guidUser));
            Assert.Equal(CContext.Variant.ToString(), CContext.TwsVariant(CContextSetup.NewGuid()));
        }

        [Fact]
        public void Database_ReadWhileAnotherThreadOpensIt_IsAnOpenedOne()
        {
            // The first reader is held inside Initialize (the store's table of servers is locked),
            // then a second thread reads Database and queries it.
            var databaseField = typeof(CContext).GetField("_database", BindingFlags.NonPublic | BindingFlags.Static);
            var servers = typeof(MongoClient).Assembly.GetType("MongoDB.Driver.Internal.InProcessServer").GetField("_servers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Exception secondError = null;
            Thread first;
            Thread second;
            lock (servers)
            {
                // Clearing the private _database field forces the next read of CContext.Database
                // to open it again.
                databaseField.SetValue(null, null);
                first = new Thread(() => { var database = CContext.Database; });
                first.Start();
                // The first thread must be blocked on the lock before the second starts; the 200
                // ms sleep and re-check confirm it stays blocked rather than having passed
                // through.
                Assert.True(SpinWait.SpinUntil(() => (first.ThreadState & ThreadState.WaitSleepJoin) != 0, 20000));
                Thread.Sleep(200);
                Assert.True((first.ThreadState & ThreadState.WaitSleepJoin) != 0);

                second = new Thread(() =>
                {
                    try { CContext.Database.Queryable<CParameter>().Count(); }
                    catch (Exception ex) { secondError = ex; }
                });
                second.Start();
                // The wait accepts the second thread either blocked or already finished, and its
                // result is not asserted; leaving the lock then releases the first thread.
                SpinWait.SpinUntil(() => (second.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0, 20000);
            }
            Assert.True(first.Join(20000));
            Assert.True(second.Join(20000));
            // Any exception from the second thread's query was captured there and fails the test
            // here.
            Assert.Null(secondError);
        }
    }
}
