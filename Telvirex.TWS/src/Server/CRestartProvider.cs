using System;
using System.Threading;

namespace Telvirex.TWS.Server
{
    /// <summary>
    /// Restarts a provider on a thread of its own, so that the thread that saw the PBX link drop
    /// (its receive thread) can end. Shutdown stops a restart still running.
    /// </summary>
    public class CRestartProvider
    {
        #region Fields

        private readonly CGenericProvider m_provider;
        private Thread m_thRestart;

        #endregion

        #region Constructor

        public CRestartProvider(CGenericProvider provider)
        {
            m_provider = provider;
        }

        #endregion

        #region Methods

        /// <summary>Starts the provider's Restart, unless one is already running.</summary>
        public void Restart()
        {
            lock (this)
            {
                if (m_thRestart != null && m_thRestart.IsAlive)
                {
                    return;
                }
                m_thRestart = new Thread(new ThreadStart(m_provider.Restart));
                m_thRestart.IsBackground = true;
                m_thRestart.Start();
            }
        }

        public void Shutdown()
        {
            lock (this)
            {
                if (m_thRestart != null && m_thRestart.IsAlive && m_thRestart != Thread.CurrentThread)
                {
                    try
                    {
                        m_thRestart.Abort();
                        m_thRestart.Join(5000);
                    }
                    catch (Exception ex)
                    {
                        TWS_Logger.CLogger.Error(ex);
                    }
                }
                m_thRestart = null;
            }
        }

        #endregion
    }
}
