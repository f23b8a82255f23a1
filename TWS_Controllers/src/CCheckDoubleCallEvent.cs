/*
 * Filters repeated call events for each device. Each event's call-control object becomes a string
 * key made of its id, its state, and the device, call log and state of up to two connections.
 * Authorized records the key in the device's list and refuses the same key while it is still
 * listed. A thread started for each accepted event removes that key again. All reads and writes of
 * the dictionary and its lists take a lock on the instance itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvirex.TWS.GenericClass;
using TWS_Logger;
using System.Threading;
using TWS_Constants;
namespace TWS_Controllers
{
    public class CCheckDoubleCallEvent : Dictionary<string, List<string>>
    {
        public CCheckDoubleCallEvent()
            : base()
        {
        }

        /// <summary>
        /// Returns an empty string when there are no connections or a needed connection is null.
        /// For example, id 5, state Active and one connection with device 1001, call log 77 and
        /// state Alerting give "5-Active-1001-77-Alerting". With two or more connections, only the
        /// first two go into the key.
        /// </summary>
        private string GetKey(CGenericCCo cco)
        {
            

            string orderKey = string.Empty;
            if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
            {
                if (cco.m_Connections.Length == 1 && cco.m_Connections[0] != null)
                {
                    orderKey =
                        cco.m_ccoId.ToString() + "-" + cco.m_ccoState + "-" +
                        cco.m_Connections[0].m_deviceNumber + "-" + cco.m_Connections[0].m_callLogId + "-" + cco.m_Connections[0].m_currentState;
                }
                else if (cco.m_Connections[0] != null && cco.m_Connections[1] != null)
                {
                    orderKey =
                        cco.m_ccoId.ToString() + "-" + cco.m_ccoState + "-" +
                        cco.m_Connections[0].m_deviceNumber + "-" + cco.m_Connections[0].m_callLogId + "-" + cco.m_Connections[0].m_currentState + "-" +
                        cco.m_Connections[1].m_deviceNumber + "-" + cco.m_Connections[1].m_callLogId +  "-" + cco.m_Connections[1].m_currentState;
                }
            }

            return orderKey;
        }

        /// <summary>
        /// True only when a non-blank key for the object is already listed under the device, so the
        /// blank key of an unusable object never counts as present.
        /// </summary>
        private bool Contains(string deviceNumber, CGenericCCo cco)
        {
            bool result = false;
            
            string key = GetKey(cco);
            if (!string.IsNullOrWhiteSpace(key))
            {
                lock (this)
                {
                    result = this.ContainsKey(deviceNumber);
                    if (result)
                    {
                        result = this[deviceNumber].Contains(key);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns false for an object without connections, for a blank key and for a key the
        /// device already holds; otherwise it stores the key and returns true.
        /// </summary>
        public bool Authorized(string deviceNumber, CGenericCCo cco)
        {

            if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
            {
                string key = GetKey(cco);

                CLogger.Error("CCheckDoubleCallEvent->Authorized() - {0}:: {1}", deviceNumber, key);

                if (!string.IsNullOrWhiteSpace(key))
                {
                    lock (this)
                    {
                        if (!this.ContainsKey(deviceNumber))
                        {
                            this.Add(deviceNumber, new List<string>());
                        }
                    }

                    // The dictionary's lock also covers the per-device list, so the lookup runs
                    // while no other device is added, and the check and the add happen as one step.
                    lock (this)
                    {
                        if (this[deviceNumber].Contains(key))
                            return false;

                        this[deviceNumber].Add(key);
                    }


                    // The removal runs on its own thread and gets the device and key joined by a
                    // semicolon, which RemoveOldId splits apart again.
                    Thread oldIdThread = new Thread(new ParameterizedThreadStart(RemoveOldId));
                    oldIdThread.Start(deviceNumber + ";" + key);

                    return true;
                }
            }
            return false;
        }

        public void RemoveOldId(Object id)
        {
            string sid = (string)id;
            if (!string.IsNullOrWhiteSpace(sid))
            {
                string[] infos = sid.Split(";".ToCharArray());
                lock (this)
                {
                    CLogger.Error("CCheckDoucbleCallEvent - Remove - deviceNumber : " + infos[0]);
                    this[infos[0]].Remove(infos[1]);
                }
            }
        }
    }

    /// <summary>
    /// Reports every pair of connection states as equal.
    /// </summary>
    public class OrderConnection : IComparer<EConnectionState>
    {
        public int Compare(EConnectionState x, EConnectionState y)
        {
            return 0;
        }
    }
}
