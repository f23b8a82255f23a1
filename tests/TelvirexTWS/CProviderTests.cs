/*
 * Exercises CGenericProvider's link to a PBX against loopback sockets. A subclass reads until the
 * link closes, then restarts through CRestartProvider if the status is still UP. The tests check
 * link rewriting on update, connecting and shutting down, reconnecting after the peer closes the
 * first socket, and a link type where the provider listens and the peer connects. Each test shuts
 * the provider down in finally.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DorsaLix;
using Telvirex.TWS.Server;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.TelvirexTWS
{
    /// <summary>
    /// CGenericProvider's link to a PBX, here a loopback listener.
    /// </summary>
    public class CProviderTests
    {
        /// <summary>A plug-in's provider: reads until the PBX drops the link, then restarts.</summary>
        private class CTestProvider : CGenericProvider
        {
            public CTestProvider(CPbxLink link) : base(link.Guid, link, new CDomain { Guid = link.DomainGuid, Name = "test" })
            {
                // a short wait between reconnects, for the test
                typeof(CGenericProvider).GetField("retryConnectionTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, 100);
            }

            public override void ReceivePdu()
            {
                byte[] buffer = new byte[256];
                try
                {
                    // Receive returns 0 when the peer closes the socket and throws on a reset;
                    // either way the loop ends.
                    while (s.Receive(buffer) > 0) { }
                }
                catch (Exception) { }
                // Only a provider that is still UP restarts; one already set to STOP just lets the
                // reading thread end.
                if (m_Status == EProviderStatus.UP)
                {
                    m_restarter = new CRestartProvider(this);
                    m_restarter.Restart();
                }
            }
        }

        private static CPbxLink Link(EPbxType pbxType, int port)
        {
            return new CPbxLink { Guid = "link-" + port, DomainGuid = "domain-1", PbxType = pbxType, Ip = "127.0.0.1", Port = port, Capacity = 10 };
        }

        [Fact]
        public void AnUpdatedGatewayLinkStillGoesThroughTheLocalGateway()
        {
            CTelvirexTestHost.Init();
            CPbxLink link = Link(EPbxType.PBX_MITAI, 4000);
            link.Ip = "127.0.0.2";
            CTestProvider provider = new CTestProvider(link);
            CPbxLink updated = Link(EPbxType.PBX_MITAI, 4000);
            updated.Ip = "127.0.0.2";
            updated.Capacity = 20;

            Assert.False(provider.updateProperties(updated));
            Assert.Equal("127.0.0.1", provider.m_pbxLink.Ip);
            Assert.Equal(2556, provider.m_pbxLink.Port);
        }

        [Fact]
        public void ConnectsToThePbxAndStops()
        {
            CTelvirexTestHost.Init();
            TcpListener pbx = new TcpListener(IPAddress.Loopback, 0);
            pbx.Start();
            CTestProvider provider = new CTestProvider(Link(EPbxType.PBX_CSTA, ((IPEndPoint)pbx.LocalEndpoint).Port));
            try
            {
                provider.Start();
                // Poll waits up to 20,000,000 microseconds, that is 20 seconds. A listening socket
                // reads as ready once a connection is pending, meaning the provider has connected.
                Assert.True(pbx.Server.Poll(20000000, SelectMode.SelectRead));
                Assert.Equal(EProviderStatus.UP, provider.m_Status);
                Assert.True(provider.m_Connected);

                provider.Shutdown();
                Assert.Equal(EProviderStatus.STOP, provider.m_Status);
                Assert.False(provider.m_Connected);
            }
            finally
            {
                provider.Shutdown();
                pbx.Stop();
            }
        }

        [Fact]
        public void RestartsWhenThePbxDropsTheLink()
        {
            CTelvirexTestHost.Init();
            TcpListener pbx = new TcpListener(IPAddress.Loopback, 0);
            pbx.Start();
            CTestProvider provider = new CTestProvider(Link(EPbxType.PBX_CSTA, ((IPEndPoint)pbx.LocalEndpoint).Port));
            List<string> disconnected = new List<string>();
            List<string> restarted = new List<string>();
            provider.m_DisconnectedEvent += id => { lock (disconnected) disconnected.Add(id); };
            provider.m_RestartEvent += id => { lock (restarted) restarted.Add(id); };
            try
            {
                provider.Start();
                Socket first = pbx.AcceptSocket();
                // Closing the accepted socket ends the provider's receive loop, which starts the
                // restart path.
                first.Close();

                Socket second = null;
                // A second pending connection shows the provider reconnected on its own.
                Assert.True(CTelvirexTestHost.WaitFor(() => pbx.Pending()));
                second = pbx.AcceptSocket();
                Assert.True(CTelvirexTestHost.WaitFor(() => { lock (restarted) return restarted.Count == 1; }));
                // Exactly one disconnect event and one restart event are expected, each carrying
                // the provider's m_Id.
                Assert.Equal(new[] { provider.m_Id }, disconnected);
                Assert.Equal(new[] { provider.m_Id }, restarted);
                Assert.Equal(EProviderStatus.UP, provider.m_Status);
                second.Close();
            }
            finally
            {
                // Set before Shutdown so the receive loop does not start a restart while the test
                // tears down.
                provider.m_Status = EProviderStatus.STOP;
                provider.Shutdown();
                pbx.Stop();
            }
        }

        [Fact]
        public void UaCstaLinkListensForThePbx()
        {
            CTelvirexTestHost.Init();
            int port = CTelvirexTestHost.FreePort();
            // For this link type the provider opens the listening side on the free port, and the
            // test connects to it as the PBX.
            CTestProvider provider = new CTestProvider(Link(EPbxType.PBX_UCA_CSTA_ED3, port));
            try
            {
                provider.Start();
                using (TcpClient pbx = new TcpClient())
                {
                    pbx.Connect(IPAddress.Loopback, port);
                    Assert.True(pbx.Connected);
                }
                Assert.True(provider.m_Connected);
            }
            finally
            {
                provider.Shutdown();
            }
        }
    }
}
