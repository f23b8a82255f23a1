/*
 * Drives CGenericMonitor through a test subclass whose device list creates recording devices, so
 * the tests see which requests reach a device and which error codes come back. CTestMonitor fills
 * the provider table, device list and domain itself, and it is not running until SetRunning is
 * called. The tests cover forwarding of call control, refusals for unknown devices and a stopped
 * service, token-based start and stop, user updates, and the provider check in StartMonitor. Some
 * tests save contacts and tokens in CContext.Database so the monitor can look them up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server;
using TWS_Constants;
using TWS_Context;
using Xunit;

namespace TWS.Tests.TelvirexTWS
{
    /// <summary>
    /// CGenericMonitor as a PBX plug-in uses it: it forwards call control to the device and
    /// answers for unknown devices and a service that does not run.
    /// </summary>
    public class CMonitorTests
    {
        private class CTestDevice : CGenericDevice
        {
            /// <summary>
            /// Records, in order, each request that reached one of the overridden members; members
            /// that are not overridden are not recorded.
            /// </summary>
            public readonly List<string> Requests = new List<string>();
            public bool Started;

            public override void StartMonitor(bool bAutoReset) { Started = true; }
            public override void StopMonitor() { Requests.Add("stop"); }
            public override EError AnswerCall(string szCall) { Requests.Add("answer " + szCall); return EError.ER_None; }
            /// <summary>
            /// Returns a failure code so a test can see the device's own error passed back
            /// unchanged.
            /// </summary>
            public override EError ClearConnection(string szCall) { Requests.Add("clear " + szCall); return EError.ER_PBX_FAILURE; }
        }

        private class CTestDeviceList : CGenericDeviceList
        {
            public override IGenericDevice createDevice(string szDevice, CDomain domain, EServiceDeviceType deviceType, ref CGenericApplication genericApplication)
            {
                CTestDevice device = new CTestDevice { m_Device = szDevice, m_DeviceType = deviceType, m_genericApplication = genericApplication };
                // The new device is registered under its number, and the tests find it again with
                // GetDevice(number).
                this[szDevice] = device;
                return device;
            }

            public override IGenericDevice createDevice(CContact user, CDevice device, CDomain domain, ref CGenericApplication genericApplication)
            {
                // Delegates to the number-based overload, always as a user device, so a contact's
                // device is recorded the same way.
                return createDevice(device.Number, domain, EServiceDeviceType.EST_USER, ref genericApplication);
            }
        }

        private class CTestMonitor : CGenericMonitor
        {
            /// <summary>
            /// The base gets the default monitor type. The fields set below are the ones the tests
            /// rely on, and no provider is registered yet.
            /// </summary>
            public CTestMonitor() : base(default(EMonitorType))
            {
                genericProvider = new Hashtable();
                Devices = new CTestDeviceList();
                m_domain = new CDomain { Guid = "domain-1", Name = "test" };
            }

            /// <summary>
            /// Keyed by m_Id. After this call, StartMonitor accepts devices whose m_provider is
            /// this object.
            /// </summary>
            public void AddProvider(CGenericProvider provider) { genericProvider[provider.m_Id] = provider; }
            public void SetRunning() { m_Status = EServerStatus.ESS_RUNNING; }
            public CTestDevice AddDevice(string number)
            {
                CGenericApplication application = new CGenericApplication(this, null);
                return (CTestDevice)Devices.createDevice(number, m_domain, EServiceDeviceType.EST_USER, ref application);
            }
        }

        private static CGenericProvider Provider(string id)
        {
            CPbxLink link = new CPbxLink { Guid = id, DomainGuid = "domain-1", PbxType = EPbxType.PBX_NONE, Ip = "127.0.0.1", Port = 1, Capacity = 10 };
            return new CGenericProvider(id, link, new CDomain { Guid = "domain-1", Name = "test" });
        }

        [Fact]
        public void CallControlIsForwardedToTheDevice()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            CTestDevice device = monitor.AddDevice("201");

            // SetRunning is not called here. Answering and clearing still reach the device, while
            // hold and callback are refused with ER_REQUEST_CANT_BE_DONE.
            Assert.Equal(EError.ER_None, monitor.AnswerCall("call-1", "201"));
            Assert.Equal(EError.ER_PBX_FAILURE, monitor.ClearConnection("call-1", "201"));
            Assert.Equal(EError.ER_REQUEST_CANT_BE_DONE, monitor.HoldCall("call-1", "201"));
            Assert.Equal(EError.ER_REQUEST_CANT_BE_DONE, monitor.CallbackConnection("call-1", "201"));
            // Only the two forwarded requests appear, in call order.
            Assert.Equal(new[] { "answer call-1", "clear call-1" }, device.Requests);
        }

        [Fact]
        public void RequestsForAnUnknownDeviceAreRefused()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            // The monitor is running, so the refusals below come from the unknown number 999 and
            // not from the service state.
            monitor.SetRunning();

            Assert.Equal(EError.ER_DEVICE_NOT_FOUND, monitor.AnswerCall("call-1", "999"));
            Assert.Equal(EError.ER_DEVICE_NOT_FOUND, monitor.StopMonitor("999"));
            Assert.Equal(EError.ER_DEVICE_NOT_FOUND, monitor.RestoreSoftphoneMonitor("999"));
        }

        [Fact]
        public void AFailedRequestByTokenLeavesTheMonitorFree()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            // a user without devices: the request fails
            CContact user = new CContact { Guid = Guid.NewGuid().ToString(), UserInfos = new CUserInfos { Username = "bob", Enabled = true } };
            CContext.Database.Save<CContact>(user);
            CToken token = new CToken { Guid = Guid.NewGuid().ToString(), UserGuid = user.Guid };
            CContext.Database.Save<CToken>(token);

            Assert.Equal(EError.ER_Failure, monitor.WebStartCTIMonitorByToken(token.Guid, "TWS-CAL"));
            // Task.Wait(20000) returns false if the call has not finished within 20 seconds. A
            // monitor left busy by the failed request therefore fails the test instead of hanging
            // it.
            Assert.True(Task.Run(() => monitor.WebStopVTIMonitor("TWS-CAL", "201", "127.0.0.1", 1)).Wait(20000));
            Assert.Equal(EError.ER_Failure, monitor.WebStopCTIMonitorByToken(token.Guid, "TWS-CAL"));
            Assert.True(Task.Run(() => monitor.WebStopVTIMonitor("TWS-CAL", "201", "127.0.0.1", 1)).Wait(20000));
        }

        [Fact]
        public void AContactWithoutUserInfoIsStartedAndStopped()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            monitor.SetRunning();
            CContact contact = new CContact { Guid = Guid.NewGuid().ToString() };
            CDevice phone = new CDevice { Number = "201" };

            // The contact has no UserInfos, yet start and stop must still succeed, adding and then
            // removing device 201.
            Assert.Equal(EError.ER_None, monitor.WebStartCTIMonitorUserOneDevice(contact, phone));
            Assert.NotNull(monitor.GetDevice("201"));
            Assert.Equal(EError.ER_None, monitor.WebStopCTIMonitorUserOneDevice(contact, phone));
            Assert.Null(monitor.GetDevice("201"));
        }

        [Fact]
        public void UpdatingAUserStopsOnlyTheDevicesItNoLongerHas()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            // The saved user keeps only device 201, while the monitor holds both 201 and 202 for
            // that user, so 202 is the device the update must stop.
            CContact user = new CContact { Guid = Guid.NewGuid().ToString(), Devices = new List<CDevice> { new CDevice { Number = "201" } } };
            CContext.Database.Save<CContact>(user);
            CTestDevice kept = monitor.AddDevice("201");
            CTestDevice removed = monitor.AddDevice("202");
            kept.m_UserGuid = user.Guid;
            removed.m_UserGuid = user.Guid;

            // Only 202 receives stop and leaves the device list; 201 stays the same object and
            // receives no request.
            Assert.Equal(EError.ER_None, monitor.StopUserMonitor(user.Guid, true));
            Assert.Equal(new[] { "stop" }, removed.Requests);
            Assert.Null(monitor.GetDevice("202"));
            Assert.Empty(kept.Requests);
            Assert.Same(kept, monitor.GetDevice("201"));
        }

        [Fact]
        public void StopAndResetNeedARunningService()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            CTestDevice device = monitor.AddDevice("201");

            // A monitor that was never set running refuses stop and reset before touching the
            // device.
            Assert.Equal(EError.ER_SERVICE_NOT_OPERATIONNAL, monitor.StopMonitor("201"));
            Assert.Equal(EError.ER_SERVICE_NOT_OPERATIONNAL, monitor.ResetMonitor("201"));
            Assert.Empty(device.Requests);

            monitor.SetRunning();
            Assert.Equal(EError.ER_None, monitor.StopMonitor("201"));
            Assert.Equal(new[] { "stop" }, device.Requests);
            // Once the monitor is running, a stop reaches the device and removes it from the list.
            Assert.Null(monitor.GetDevice("201"));
        }

        [Fact]
        public void ADeviceStartsOnlyThroughOneOfTheMonitorsProviders()
        {
            CTelvirexTestHost.Init();
            CTestMonitor monitor = new CTestMonitor();
            CTestDevice device = monitor.AddDevice("201");

            Assert.Equal(EError.ER_DEVICE_CANT_MONITOR, monitor.StartMonitor(device));
            device.m_provider = Provider("link-1");
            // A provider the monitor does not hold is refused just like no provider, and the
            // device's StartMonitor is not called.
            Assert.Equal(EError.ER_DEVICE_CANT_MONITOR, monitor.StartMonitor(device));
            Assert.False(device.Started);

            monitor.AddProvider(device.m_provider);
            Assert.Equal(EError.ER_None, monitor.StartMonitor(device));
            Assert.True(device.Started);
        }
    }
}
