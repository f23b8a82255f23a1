/*
 * Links the monitor to a PBX that speaks one space-separated text line per message. The provider
 * writes commands as UTF-8 lines and reads the PBX's lines on its receive loop, raising each one
 * as a CLineEventArgs. The monitor's OnProviderEvent routes a line by its third word, the device
 * number, to that CExampleDevice. The device updates its call state from the first word and sends
 * the call to the clients. On RING and on CLEARED it queues the connection for the monitor's call
 * log thread. The device list builds devices with the provider registered under the device's
 * PbxLinkGuid, so Program registers the provider before starting the monitor.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using DorsaLix;
using Telvirex.TWS.GenericClass;
using Telvirex.TWS.Server;
using TWS_Constants;

namespace CtiExample
{
    /// <summary>
    /// The PBX link of the plug-in: one text line per PBX message (see stubs/Pbx).
    /// </summary>
    public class CExampleProvider : CGenericProvider
    {
        public class CLineEventArgs : ProviderEventArgs
        {
            /// <summary>
            /// The words of one PBX line, in the order OnPbxLine reads them: command, call id,
            /// device number, caller number.
            /// </summary>
            public string[] Line;
        }

        public CExampleProvider(CPbxLink pbxLink, CDomain domain) : base(pbxLink.Guid, pbxLink, domain) { }

        public override long SendPDU(object pdu)
        {
            // The newline ends the line for the PBX's line reader. "MONITOR 201" becomes 12 bytes,
            // and that count is returned.
            byte[] line = Encoding.UTF8.GetBytes(pdu + "\n");
            s.Send(line);
            return line.Length;
        }

        /// <summary>Reads the PBX's lines and hands each one to the monitor; restarts when the link drops.</summary>
        public override void ReceivePdu()
        {
            try
            {
                // Passing false leaves the socket open when the stream is disposed.
                StreamReader reader = new StreamReader(new NetworkStream(s, false), Encoding.UTF8);
                string line;
                // ReadLine returns null when the PBX closes the link, which ends the loop as a
                // read error would.
                while ((line = reader.ReadLine()) != null)
                {
                    // "RING 5 201 555" gives four words. A doubled space gives an empty word and
                    // shifts the later indexes.
                    OnEvent(new CLineEventArgs { Line = line.Split(' ') });
                }
            }
            catch (Exception) { }
            // Any end of the loop, clean or by exception, leads here. Only a provider whose status
            // is still UP is restarted.
            if (m_Status == EProviderStatus.UP)
            {
                // A new restarter is made for each drop.
                m_restarter = new CRestartProvider(this);
                m_restarter.Restart();
            }
        }
    }

    /// <summary>
    /// A phone of the plug-in: keeps its calls as CGenericCCo and sends them to the clients.
    /// </summary>
    public class CExampleDevice : CGenericDevice
    {
        private readonly CExampleMonitor m_monitor;
        private readonly string m_domainGuid;

        /// <summary>
        /// user is null when the device is made from a number only, which leaves m_UserGuid null. A
        /// null provider gives PBX_NONE and no provider id.
        /// </summary>
        public CExampleDevice(CExampleMonitor monitor, CGenericApplication application, CContact user, CDevice device, CDomain domain, CGenericProvider provider)
        {
            m_monitor = monitor;
            m_domainGuid = domain.Guid;
            m_genericApplication = application;
            m_Device = device.Number;
            m_DeviceGuid = device.Guid;
            m_UserGuid = user?.Guid;
            m_DeviceType = EServiceDeviceType.EST_USER;
            m_provider = provider;
            m_cpNumber = provider?.m_Id;
            m_pbxType = provider != null ? provider.m_pbxType : EPbxType.PBX_NONE;
        }

        public override void StartMonitor(bool bAutoReset)
        {
            // The device is registered with the provider before MONITOR is sent, so lines the PBX
            // sends right after the command already find it.
            m_provider.AddDevice(m_Device);
            m_provider.SendPDU("MONITOR " + m_Device);
        }

        public override void StopMonitor()
        {
            m_provider.RemoveDevice(m_Device);
        }

        public override EError AnswerCall(string szCall)
        {
            // ER_None is returned as soon as the command is written. The answer shows up later, as
            // an ESTABLISHED line from the PBX.
            m_provider.SendPDU("ANSWER " + szCall);
            return EError.ER_None;
        }

        public override EError ClearConnection(string szCall)
        {
            m_provider.SendPDU("CLEAR " + szCall);
            return EError.ER_None;
        }

        /// <summary>One PBX message about this device: RING, ESTABLISHED or CLEARED callId device caller.</summary>
        public void OnPbxLine(string[] line)
        {
            // Serialises the reads and the replacement of genericCCos.
            lock (this)
            {
                // The call is matched by its id, the second word of the line.
                CGenericCCo cco = Array.Find(genericCCos, c => c.m_ccoId == line[1]);
                if (cco == null)
                {
                    // An unknown call id starts a new incoming call with one connection, whose
                    // speaker is the caller number from the fourth word.
                    CGenericConnection connection = new CGenericConnection(m_domainGuid, m_UserGuid, line[1]);
                    connection.m_ccoId = line[1];
                    connection.m_deviceNumber = m_Device;
                    connection.m_connectionDirection = EConnectionDirection.ConnectionDirectionIncoming;
                    connection.setSpeaker(0, m_domainGuid, EConnectionDirection.ConnectionDirectionIncoming, line[3]);
                    cco = new CGenericCCo();
                    cco.m_ccoId = line[1];
                    cco.m_Connections = new CGenericConnection[] { connection };
                    // The array is replaced rather than appended to, so afterwards it holds only
                    // this call.
                    genericCCos = new CGenericCCo[] { cco };
                    // the caller is resolved from the stored contacts
                    CGenericConnection.updateSpeakerInfo(connection);
                }
                CGenericConnection conn = cco.m_Connections[0];
                // Any other command leaves the state as it was, but the event below is still sent.
                switch (line[0])
                {
                    case "RING": conn.m_currentState = EConnectionState.CallStateAlerting; break;
                    case "ESTABLISHED": conn.m_currentState = EConnectionState.CallStateEstablished; break;
                    case "CLEARED": conn.m_currentState = EConnectionState.ConnectionCleared; break;
                }
                // The whole array is sent, so clients see the state of every call the device
                // holds.
                sendGenericEvent(genericCCos);
                if (line[0] == "RING" || line[0] == "CLEARED")
                {
                    // first save opens the call log document, the second one closes it
                    m_monitor.addConversationInCallLogQueue(conn);
                }
                // The call is dropped only after its event is sent and its log entry queued. A
                // later RING with the same id therefore starts a new call.
                if (line[0] == "CLEARED")
                {
                    genericCCos = new CGenericCCo[0];
                }
            }
        }
    }

    public class CExampleDeviceList : CGenericDeviceList
    {
        private readonly CExampleMonitor m_monitor;

        public CExampleDeviceList(CExampleMonitor monitor) { m_monitor = monitor; }

        public override IGenericDevice createDevice(string szDevice, CDomain domain, EServiceDeviceType deviceType, ref CGenericApplication genericApplication)
        {
            // The device built here has only a number, so its PbxLinkGuid is null and ProviderOf
            // looks it up under the empty-string key.
            return createDevice(null, new CDevice { Number = szDevice }, domain, ref genericApplication);
        }

        public override IGenericDevice createDevice(CContact user, CDevice device, CDomain domain, ref CGenericApplication genericApplication)
        {
            CExampleDevice created = new CExampleDevice(m_monitor, genericApplication, user, device, domain, m_monitor.ProviderOf(device));
            // Stored under the device number, so a second device with the same number replaces the
            // first.
            this[device.Number] = created;
            return created;
        }
    }

    /// <summary>
    /// The plug-in's monitor: one provider per PBX link, its devices in a CExampleDeviceList.
    /// </summary>
    public class CExampleMonitor : CGenericMonitor
    {
        public CExampleMonitor() : base(default(EMonitorType))
        {
            // Keyed by provider id, so that ProviderOf can find a device's provider by its
            // PbxLinkGuid.
            genericProvider = new Hashtable();
            Devices = new CExampleDeviceList(this);
            // The call log thread starts with the monitor, ahead of any call that might queue a
            // log entry.
            startCallLogThread();
        }

        public void AddProvider(CExampleProvider provider)
        {
            // A second provider with the same id replaces the first in the table, but the first
            // one's events stay subscribed.
            genericProvider[provider.m_Id] = provider;
            provider.ProviderEvent += OnProviderEvent;
            provider.m_RestartEvent += RestartMonitoredDevice;
            provider.m_DisconnectedEvent += Disconnected;
        }

        public override bool Start(bool RestoreMonitor, string pbxLinkGuid = "")
        {
            bool started = base.Start(RestoreMonitor, pbxLinkGuid);
            // The status is set to running whatever the base Start returns.
            m_Status = EServerStatus.ESS_RUNNING;
            return started;
        }

        public CGenericProvider ProviderOf(CDevice device)
        {
            // Hashtable's indexer returns null for a missing key, so an unknown link gives a null
            // provider and no exception.
            return (CGenericProvider)genericProvider[device.PbxLinkGuid ?? string.Empty];
        }

        private void OnProviderEvent(object sender, ProviderEventArgs e)
        {
            string[] line = ((CExampleProvider.CLineEventArgs)e).Line;
            // Lines with fewer than four words are dropped, because OnPbxLine reads the fourth
            // word. Unknown numbers, and devices of another type, are skipped by the
            // null-conditional call.
            if (line.Length >= 4)
            {
                (GetDevice(line[2]) as CExampleDevice)?.OnPbxLine(line);
            }
        }
    }
}
