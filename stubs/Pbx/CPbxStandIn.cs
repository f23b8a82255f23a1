// Stand-in for a PBX (a host that cannot be had here), for the libraries' example and tests only.
// Plain: it listens on a TCP port for the provider's link (CGenericProvider connects to it) and
// speaks one text line per message:
//   PBX -> link : RING <callId> <device> <caller> | ESTABLISHED <callId> <device> <caller> | CLEARED <callId> <device> <caller>
//   link -> PBX : MONITOR <device> | ANSWER <callId> | CLEAR <callId>
// A call is raised with Incoming(device, caller); the link answers or clears it, or the PBX side
// does (Answer, Clear).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pbx
{
    public class CPbxStandIn
    {
        private class CCall
        {
            public string Id;
            public string Device;
            public string Caller;
        }

        private readonly TcpListener m_listener;
        private readonly List<TcpClient> m_links = new List<TcpClient>();
        private readonly Dictionary<string, CCall> m_calls = new Dictionary<string, CCall>();
        private readonly List<string> m_monitored = new List<string>();
        private int m_lastCallId = 0;

        /// <summary>Lines received from the links, for whoever wants to see them.</summary>
        public event Action<string> LineReceived;

        public CPbxStandIn(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
        }

        public int LinkCount
        {
            get { lock (m_links) { return m_links.Count; } }
        }

        public void Start()
        {
            m_listener.Start();
            Thread accept = new Thread(AcceptLoop) { IsBackground = true };
            accept.Start();
        }

        /// <summary>Stops listening and drops every link.</summary>
        public void Stop()
        {
            m_listener.Stop();
            DropLinks();
        }

        /// <summary>Drops the links but keeps listening (a PBX restart as the links see it).</summary>
        public void DropLinks()
        {
            lock (m_links)
            {
                foreach (TcpClient link in m_links)
                {
                    link.Close();
                }
                m_links.Clear();
            }
        }

        public bool IsMonitored(string device)
        {
            lock (m_monitored) { return m_monitored.Contains(device); }
        }

        /// <summary>A call from caller rings on device; returns the call id.</summary>
        public string Incoming(string device, string caller)
        {
            CCall call = new CCall { Id = Interlocked.Increment(ref m_lastCallId).ToString(), Device = device, Caller = caller };
            lock (m_calls) { m_calls[call.Id] = call; }
            Send("RING", call);
            return call.Id;
        }

        public void Answer(string callId)
        {
            CCall call = Find(callId);
            if (call != null) Send("ESTABLISHED", call);
        }

        public void Clear(string callId)
        {
            CCall call = Find(callId);
            if (call != null)
            {
                lock (m_calls) { m_calls.Remove(callId); }
                Send("CLEARED", call);
            }
        }

        private CCall Find(string callId)
        {
            lock (m_calls)
            {
                CCall call;
                return m_calls.TryGetValue(callId ?? string.Empty, out call) ? call : null;
            }
        }

        private void Send(string what, CCall call)
        {
            byte[] line = Encoding.UTF8.GetBytes(what + " " + call.Id + " " + call.Device + " " + call.Caller + "\n");
            lock (m_links)
            {
                foreach (TcpClient link in m_links.ToArray())
                {
                    try { link.GetStream().Write(line, 0, line.Length); }
                    catch (Exception) { m_links.Remove(link); }
                }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient link;
                try { link = m_listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (m_links) { m_links.Add(link); }
                Thread reader = new Thread(() => ReadLoop(link)) { IsBackground = true };
                reader.Start();
            }
        }

        private void ReadLoop(TcpClient link)
        {
            try
            {
                StreamReader reader = new StreamReader(link.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    LineReceived?.Invoke(line);
                    string[] parts = line.Split(' ');
                    if (parts.Length < 2) continue;
                    switch (parts[0])
                    {
                        case "MONITOR": lock (m_monitored) { if (!m_monitored.Contains(parts[1])) m_monitored.Add(parts[1]); } break;
                        case "ANSWER": Answer(parts[1]); break;
                        case "CLEAR": Clear(parts[1]); break;
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_links) { m_links.Remove(link); }
        }
    }
}
