using System.Collections.Generic;

namespace Telvirex.TWS.GenericClass
{
    /// <summary>
    /// Web clients (application, ip, port) that listen to a device or to the supervision.
    /// </summary>
    public class CWebSupervisorClientList
    {
        #region Fields

        private readonly List<string> m_clients = new List<string>();

        #endregion

        #region Methods

        private static string Key(string szApp, string szIp, int iPort)
        {
            return szApp + "|" + szIp + "|" + iPort;
        }

        /// <summary>Forgets a client; an unknown one is ignored.</summary>
        public void Delete(string szApp, string szIp, int iPort)
        {
            lock (m_clients)
            {
                m_clients.Remove(Key(szApp, szIp, iPort));
            }
        }

        #endregion
    }
}
