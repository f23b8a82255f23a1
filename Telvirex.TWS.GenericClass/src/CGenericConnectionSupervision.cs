/*
 * Takes a snapshot of a connection for supervision events and decides, per recipient id, whether
 * an event may go out. The snapshot stores incoming Alerting as Initiated and holds normalized
 * user numbers. CanISendCallSupervisionEventTo then keys the recipient id plus the snapshot in the
 * shared MemoryCache.Default for TIMERINTERVALL milliseconds, so an identical event within that
 * time is refused. Established and Alerting or Initiated entries for the same key clear each
 * other, which lets a state change through at once.
 */
using System;
using TWS_Constants;
using System.Runtime.Caching;
using TWS_Logger;
using System.Collections.Concurrent;
using TWS_Context;

namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  public class CGenericConnectionSupervision
  {
    [NonSerialized]
    public static int TIMERINTERVALL = 2000; //Can filter events 2 seconds

    [NonSerialized]
    private static ObjectCache cache = null;

    [NonSerialized]
    private const string REGION = "CallSupervisionFilter";

    /// <summary>
    /// Resolves to MemoryCache.Default, which is shared with any other code in the process that
    /// uses it. Entries are told apart only by their CallSupervisionFilter key prefix.
    /// </summary>
    private static ObjectCache Cache
    {
      get
      {
        if (cache == null)
        {
          cache = MemoryCache.Default;
        }

        return cache;
      }
    }

    public string m_connectionId;

    public CGenericUser[] m_Users = new CGenericUser[2];

    public EConnectionState m_currentState;

    public EStateReason m_currentReason;

    public string m_deviceNumber;

    public EDirectoryPhoneType m_deviceType;

    /// <summary>
    /// Reads the connection without reassigning it, and a null argument throws. Each user gets a
    /// new CGenericUser built from its raw number, normalized with that user's own DomainGuid; null
    /// user slots stay null. m_deviceType is always None here.
    /// </summary>
    public CGenericConnectionSupervision(ref CGenericConnection genericConnection)
    {
      this.m_connectionId = genericConnection.m_connectionId;
      this.m_currentState = (genericConnection.m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming && genericConnection.m_currentState == EConnectionState.CallStateAlerting) ? EConnectionState.CallStateInitiated : genericConnection.m_currentState;
      this.m_currentReason = genericConnection.m_currentReason;
      this.m_deviceNumber = genericConnection.m_deviceNumber;
      this.m_deviceType = EDirectoryPhoneType.None;

      if (genericConnection.m_Users != null && genericConnection.m_Users.Length > 0)
      {
        this.m_Users = new CGenericUser[genericConnection.m_Users.Length];
        for (int i = 0; i < genericConnection.m_Users.Length; i++)
        {
          if (genericConnection.m_Users[i] != null)
          {
            string userNumber = genericConnection.m_Users[i].m_rawUserNumber;
            userNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(genericConnection.m_Users[i].DomainGuid, userNumber);
            this.m_Users[i] = new CGenericUser(genericConnection.m_Users[i].DomainGuid, genericConnection.m_Users[i].m_connectionDirection, userNumber);
          }
        }
      }
    }

    public CGenericConnectionSupervision()
    {
    }

    /// <summary>
    /// Get the identifier built from all the relevant information for cache it.
    /// if any event with the same identifier is sent in less than TIMERINTERVALL, the event won't be sent to the OS
    /// </summary>
    /// <param name="customId">custom id built by the OS :-)</param>
    /// <returns></returns>
    public string GetCallSupFilterId(string customId)
    {
      string connId = "";
      string connState = "";
      string devNum = "";
      string userNum = "";

      connId = this.m_connectionId;
      connState = this.m_currentState.ToString();
      devNum = this.m_deviceNumber;

      if (this.m_Users != null && this.m_Users.Length > 0 && this.m_Users[0] != null && !string.IsNullOrEmpty(this.m_Users[0].m_publicUserNumber))
      {
        userNum = this.m_Users[0].m_publicUserNumber;
      }

      // Null parts concatenate as empty text. For example, customId A, connection c1,
      // CallStateEstablished, device 100 and no user number give
      // CallSupervisionFilter-A-c1-CallStateEstablished-100-.
      return "CallSupervisionFilter-" + customId + "-" + connId + "-" + connState + "-" + devNum + "-" + userNum;
    }

    public bool CanISendCallSupervisionEventTo(string customId, bool trace = false)
    {
      bool ret = false;
      string callSupFilterId = this.GetCallSupFilterId(customId);

      // An Established event drops the Alerting and Initiated keys for the same parts, so a later
      // ringing event for them is sent again instead of being filtered.
      if (this.m_currentState == EConnectionState.CallStateEstablished)
      {
        // if its connected, i remove from the cache the same request but for 'Alerting' & 'Initiated' states
        Cache.Remove(callSupFilterId.Replace(EConnectionState.CallStateEstablished.ToString(), EConnectionState.CallStateAlerting.ToString()));
        Cache.Remove(callSupFilterId.Replace(EConnectionState.CallStateEstablished.ToString(), EConnectionState.CallStateInitiated.ToString()));
      }
      else
      {
        // An Alerting or Initiated event likewise drops the Established key; other states remove
        // nothing.
        if (callSupFilterId.IndexOf(EConnectionState.CallStateAlerting.ToString()) >= 0)
        {
          Cache.Remove(callSupFilterId.Replace(EConnectionState.CallStateAlerting.ToString(), EConnectionState.CallStateEstablished.ToString()));
        }

        if (callSupFilterId.IndexOf(EConnectionState.CallStateInitiated.ToString()) >= 0)
        {
          Cache.Remove(callSupFilterId.Replace(EConnectionState.CallStateInitiated.ToString(), EConnectionState.CallStateEstablished.ToString()));
        }
      }

      // The first event for a key passes and stores the key with an absolute expiry. Two identical
      // events 500 ms apart with the 2000 ms default give true then false, and after expiry the
      // key passes again.
      if (!Cache.Contains(callSupFilterId))
      {
        Cache.Add(callSupFilterId, callSupFilterId, DateTime.Now.AddMilliseconds(TIMERINTERVALL));
        ret = true;
      }

      if (trace)
      {
        // GetCount counts every entry in the shared cache, not only this filter's.
        CLogger.Info(callSupFilterId + " - result = " + ret.ToString() + " - in Cache = " + Cache.GetCount());
      }

      return ret;
    }
  }
}
