/*
 * Holds one call as an array of connections and offers static helpers that pick a connection out
 * of it by state. GetIndexOfActiveConnection is the common rule behind the active-id,
 * active-state, active-connection, contact-number and device-number getters, so a change to it
 * changes all of them; GetIndexOfHeldConnection backs GetHeldConnection the same way.
 * GetActiveConnectionForSupervisionEvent ranks connections across several calls by state, counting
 * incoming Alerting as Initiated. The two normalize methods rewrite user numbers in place through
 * the dialing plan and return the object they were given.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TWS_Context;
using TWS_Constants;
using TWS_Logger;

namespace Telvirex.TWS.GenericClass

{
  /// <summary>
  /// transcription of the CSTA CALL/CONNECTION Model
  /// </summary>
  [Serializable()]
  [DataContract]
  [KnownType(typeof(CGenericConnection[]))]
  public class CGenericCCo
  {
    [DataMember]
    public string m_ccoId;
    /// <summary>
    /// Starts as two empty slots, and every helper treats a null slot as absent. EmitDefaultValue
    /// false leaves a null array out of data-contract output.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public CGenericConnection[] m_Connections = new CGenericConnection[2];
    [DataMember()]
    public ECCoState m_ccoState;
    [DataMember()]
    public ECCoType m_ccoType;
    /// <summary>
    /// Not marked DataMember, so this field and the next two are left out of data-contract output;
    /// m_lastActiveConnexionId is also skipped by XmlSerializer.
    /// </summary>
    public int m_conferenceBridgeId;
    public int m_Id;
    [XmlIgnore]
    public string m_lastActiveConnexionId;

    public CGenericCCo()
    {
      m_conferenceBridgeId = 0;
    }

    /// <summary>
    /// Counts filled slots, not the array length: the default two-slot array with one connection
    /// gives 1, and a null call or array gives 0.
    /// </summary>
    public static int CountConnections(CGenericCCo cco)
    {
      int ret = 0;

      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        for (int i = 0; i < cco.m_Connections.Length; i++)
        {
          if (cco.m_Connections[i] != null)
          {
            ret++;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Returns the index of the first non-null slot in the given state. Returns -1 when there is
    /// none, or when the call or array is null or empty.
    /// </summary>
    public static int GetIndexOfConnectionOfState(CGenericCCo cco, EConnectionState state)
    {
      int ret = -1;

      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        for (int i = 0; i < cco.m_Connections.Length; i++)
        {
          if (cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState == state)
          {
            ret = i;
            break;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Picks the slot that callers treat as active, or -1 when the call or array is null or empty
    /// or no slot qualifies.
    /// </summary>
    public static int GetIndexOfActiveConnection(CGenericCCo cco)
    {
      int ret = -1;

      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        // A single-slot call returns 0 whatever the slot holds, even null, so callers that read
        // the slot must check it.
        if (cco.m_Connections.Length == 1)
        {
          ret = 0;
        }
        else if (cco.m_Connections.Length > 1)
        {
          // With exactly two filled slots, one Alerting and one Initiated, the Initiated one is
          // chosen: [Alerting, Initiated] gives 1 and [Initiated, Alerting] gives 0.
          if (cco.m_Connections.Length == 2 && cco.m_Connections[0] != null && cco.m_Connections[1] != null)
          {
            if (cco.m_Connections[0].m_currentState == EConnectionState.CallStateAlerting && cco.m_Connections[1].m_currentState == EConnectionState.CallStateInitiated)
            {
              ret = 1;
            }

            if (cco.m_Connections[0].m_currentState == EConnectionState.CallStateInitiated && cco.m_Connections[1].m_currentState == EConnectionState.CallStateAlerting)
            {
              ret = 0;
            }

            // The pair rule, when it applies, decides alone.
            if (ret > -1)
            {
              return ret;
            }
          }

          // 2 connections in my CallID, but none active
          // Jabber softphone is a good example

          for (int i = 0; i < cco.m_Connections.Length; i++)
          {
            // The first non-null slot that is not Held becomes the fallback choice.
            if (cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState != EConnectionState.CallStateHeld && ret == -1)
            {
              ret = i;
            }

            // Any slot that is neither Held nor Established then overrides, so the last such slot
            // wins. [Established, Alerting] gives 1, [Initiated, Initiated] gives 1, [Established,
            // Established] keeps 0, and [Held, Held] stays -1.
            if (cco.m_Connections.Length > 1 && cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState != EConnectionState.CallStateHeld && cco.m_Connections[i].m_currentState != EConnectionState.CallStateEstablished)
            {
              ret = i;
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Scans every connection of every call and keeps a running choice. The first non-null
    /// connection starts it, and each later one replaces it when the priority rule, given the
    /// current choice and the candidate, picks the candidate. Equal states keep the earlier one,
    /// and null input or no connections gives null.
    /// </summary>
    public static CGenericConnection GetActiveConnectionForSupervisionEvent(CGenericCCo[] ccos)
    {
      CGenericConnection conn = null;

      if (ccos != null && ccos.Length > 0)
      {
        for (int i = 0; i < ccos.Length; i++)
        {
          if (ccos[i] != null && ccos[i].m_Connections != null && ccos[i].m_Connections.Length > 0)
          {
            for (int j = 0; j < ccos[i].m_Connections.Length; j++)
            {
              if (ccos[i].m_Connections[j] != null && conn == null)
              {
                conn = ccos[i].m_Connections[j];
              }
              else if (ccos[i].m_Connections[j] != null &&
                  GetTopPriorityActiveConnectionStateForSupervisionEvent(GetConnState(conn.m_currentState, conn.m_connectionDirection),
                                                            GetConnState(ccos[i].m_Connections[j].m_currentState, ccos[i].m_Connections[j].m_connectionDirection)) != GetConnState(conn.m_currentState, conn.m_connectionDirection))
              {
                conn = ccos[i].m_Connections[j];
              }
            }
          }
        }
      }

      return conn;
    }

    /// <summary>
    /// Incoming Alerting is ranked as Initiated, the same mapping the supervision snapshot
    /// constructor applies; every other state passes through.
    /// </summary>
    private static EConnectionState GetConnState(EConnectionState connState, EConnectionDirection dir)
    {
      EConnectionState state = connState;

      if (dir == EConnectionDirection.ConnectionDirectionIncoming && state == EConnectionState.CallStateAlerting)
      {
        state = EConnectionState.CallStateInitiated;
      }

      return state;
    }

    /// <summary>
    /// Returns the second state, so the candidate wins, when the states differ and either the
    /// candidate is Alerting or the current one is Established or ConnectionCleared. Incoming
    /// Alerting has already become Initiated, so only non-incoming Alerting takes the first branch.
    /// Example: current Established with candidate Held gives Held, while current Initiated with
    /// candidate Established keeps Initiated.
    /// </summary>
    private static EConnectionState GetTopPriorityActiveConnectionStateForSupervisionEvent(EConnectionState firstState, EConnectionState secondState)
    {
      EConnectionState state = firstState;

      if (firstState != secondState)
      {
        if (secondState == EConnectionState.CallStateAlerting)
        {
          state = secondState;
        }
        else if (firstState == EConnectionState.CallStateEstablished || firstState == EConnectionState.ConnectionCleared)
        {
          state = secondState;
        }
      }

      return state;
    }

    /// <summary>
    /// A single-slot call returns 0 whatever its state; otherwise the result is the first Held
    /// slot, or -1.
    /// </summary>
    public static int GetIndexOfHeldConnection(CGenericCCo cco)
    {
      int ret = -1;

      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        if (cco.m_Connections.Length == 1)
        {
          ret = 0;
        }
        else if (cco.m_Connections.Length > 1)
        {
          for (int i = 0; i < cco.m_Connections.Length; i++)
          {
            if (cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState == EConnectionState.CallStateHeld)
            {
              ret = i;
              break;
            }
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// Returns an empty string, not null, when no active slot is found or the chosen slot is null.
    /// </summary>
    public static string GetActiveConnectionId(CGenericCCo cco)
    {
      int i = -1;

      i = GetIndexOfActiveConnection(cco);
      if (i > -1)
      {
        if (cco.m_Connections[i] != null)
        {
          return cco.m_Connections[i].m_connectionId;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Falls back to CallStateNone when there is no active slot or that slot is null.
    /// </summary>
    public static EConnectionState GetActiveConnectionState(CGenericCCo cco)
    {
      EConnectionState state = EConnectionState.CallStateNone;
      int i = -1;

      i = GetIndexOfActiveConnection(cco);
      if (i > -1 && cco.m_Connections[i] != null)
      {
        state = cco.m_Connections[i].m_currentState;
      }

      return state;
    }

    /// <summary>
    /// Can return null from a one-slot call whose slot is empty, as well as when no index is found.
    /// </summary>
    public static CGenericConnection GetActiveConnection(CGenericCCo cco)
    {
      int i = -1;
      i = GetIndexOfActiveConnection(cco);

      if (i > -1)
      {
        return cco.m_Connections[i];
      }
      return null;
    }

    /// <summary>
    /// Like GetActiveConnection, a one-slot call yields its only slot even when that slot is not
    /// Held, and the result can be null.
    /// </summary>
    public static CGenericConnection GetHeldConnection(CGenericCCo cco)
    {
      int i = -1;
      i = GetIndexOfHeldConnection(cco);

      if (i > -1)
      {
        return cco.m_Connections[i];
      }
      return null;
    }

    /// <summary>
    /// Reads the public number of the first user of the active connection. Gives an empty string
    /// when there is no active slot, the slot is null or it has no users.
    /// </summary>
    public static string GetContactNumberFromActiveConnection(CGenericCCo cco)
    {
      string ret = string.Empty;
      int connexionIndex = GetIndexOfActiveConnection(cco);

      if (connexionIndex >= 0 && cco.m_Connections[connexionIndex] != null && cco.m_Connections[connexionIndex].m_Users != null && cco.m_Connections[connexionIndex].m_Users.Length > 0)
      {
        ret = cco.m_Connections[connexionIndex].m_Users[0].m_publicUserNumber;
      }

      return ret;
    }

    /// <summary>
    /// Takes the number from the active connection's last redirected user instead of its user list,
    /// with the same empty-string fallback.
    /// </summary>
    public static string GetContact2NumberFromActiveConnection(CGenericCCo cco)
    {
      string ret = string.Empty;
      int connexionIndex = GetIndexOfActiveConnection(cco);

      if (connexionIndex >= 0 && cco.m_Connections[connexionIndex] != null && cco.m_Connections[connexionIndex].genericLastRedirectedUser != null)
      {
        ret = cco.m_Connections[connexionIndex].genericLastRedirectedUser.m_publicUserNumber;
      }
      return ret;
    }

    /// <summary>
    /// Device number of the active connection, or an empty string when no non-null active slot
    /// exists.
    /// </summary>
    public static string GetDeviceNumberFromCCo(CGenericCCo cco)
    {
      string ret = string.Empty;
      int connexionIndex = GetIndexOfActiveConnection(cco);

      if (connexionIndex >= 0 && cco.m_Connections[connexionIndex] != null)
      {
        ret = cco.m_Connections[connexionIndex].m_deviceNumber;
      }

      return ret;
    }

    /// <summary>
    /// Guesses the held slot when no slot is marked Held. A single slot gives 0; otherwise the
    /// first Held slot wins at once. Without one, the result is 0 only when slot 0 is Initiated and
    /// every other slot is Established, else -1. So [Initiated, Established] gives 0, while
    /// [Established, Initiated], [Initiated, Initiated] and [Initiated, null] all give -1.
    /// </summary>
    public static int GetIndexOfLikelyHeldConnection(CGenericCCo cco)
    {
      int ret = -1;
      int connectedConnection = 0;
      int possibleHeldConnection = -1;
      bool nothingHeldState = true;
      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        if (cco.m_Connections.Length == 1)
        {
          ret = 0;
        }
        else if (cco.m_Connections.Length > 1)
        {
          for (int i = 0; i < cco.m_Connections.Length; i++)
          {
            if (cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState == EConnectionState.CallStateHeld)
            {
              ret = i;
              break;
            }

            // possibleHeldConnection keeps the last Initiated index and connectedConnection counts
            // Initiated slots. A second Initiated slot therefore fails the check below.
            if (cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState == EConnectionState.CallStateInitiated)
            {
              possibleHeldConnection = i;
              connectedConnection++;
            }

            // The first Initiated slot itself keeps this true. Once false this stays false, so a
            // slot checked before any Initiated one makes this false.
            nothingHeldState &= ((possibleHeldConnection == i && connectedConnection == 1) || (connectedConnection > 0 && cco.m_Connections[i] != null && cco.m_Connections[i].m_currentState == EConnectionState.CallStateEstablished));
          }

          // ret is still -1 here only if no Held slot was met.
          if (nothingHeldState && possibleHeldConnection != -1 && ret == -1)
          {
            ret = possibleHeldConnection;
          }
        }
      }

      return ret;
    }

    /// <summary>
    /// True when every slot is non-null and Held, Initiated or Established, at most one slot is
    /// Held or Initiated, and the array has two or more slots if any slot is Established. The count
    /// check runs after each slot, in the loop header. Examples: [Held, Established] and
    /// [Established, Established] give true, while [Held, Initiated], a lone [Established], a null
    /// call and an empty array give false.
    /// </summary>
    public static bool IsOnLikelyHeldState(CGenericCCo cco)
    {
      bool ret = true;
      int connectedStateCount = 0;

      if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
      {
        for (int i = 0; i < cco.m_Connections.Length; i++, ret &= (connectedStateCount <= 1))
        {
          if (cco.m_Connections[i] != null && (cco.m_Connections[i].m_currentState == EConnectionState.CallStateHeld || cco.m_Connections[i].m_currentState == EConnectionState.CallStateInitiated))
          {
            connectedStateCount++;
          }
          else
          {
            ret &= (cco.m_Connections[i] != null && cco.m_Connections.Length > 1 && cco.m_Connections[i].m_currentState == EConnectionState.CallStateEstablished);
          }
        }
      }
      else
      {
        ret = false;
      }

      return ret;
    }

    /// <summary>
    /// Normalize all phone number
    /// </summary>
    /// <param name="domainGuid"></param>
    /// <param name="genericEvent"></param>
    /// <returns></returns>
		public static CGenericEvent NormalizeCallEvent(string domainGuid, CGenericEvent genericEvent)
		{
			// Walks every call of the event and every connection in it. The called, forwarded and
			// last-redirected numbers, and each user's public number, are replaced with the
			// dialing plan's result for domainGuid; null or empty numbers are left alone.
			if (genericEvent != null && genericEvent.genericCallEvent != null && genericEvent.genericCallEvent.Length > 0)
			{
				for (int i = 0; i < genericEvent.genericCallEvent.Length; i++)
				{
          if (genericEvent.genericCallEvent[i] != null && genericEvent.genericCallEvent[i].m_Connections != null && genericEvent.genericCallEvent[i].m_Connections.Length > 0)
          {
            for (int j = 0; j < genericEvent.genericCallEvent[i].m_Connections.Length; j++)
            {
              if (genericEvent.genericCallEvent[i].m_Connections[j] != null)
              {
                if (genericEvent.genericCallEvent[i].m_Connections[j].genericCalledUser != null && !string.IsNullOrEmpty(genericEvent.genericCallEvent[i].m_Connections[j].genericCalledUser.m_publicUserNumber))
                {
                  genericEvent.genericCallEvent[i].m_Connections[j].genericCalledUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, genericEvent.genericCallEvent[i].m_Connections[j].genericCalledUser.m_publicUserNumber);
                }

                if (genericEvent.genericCallEvent[i].m_Connections[j].genericForwardedUser != null && !string.IsNullOrEmpty(genericEvent.genericCallEvent[i].m_Connections[j].genericForwardedUser.m_publicUserNumber))
                {
                  genericEvent.genericCallEvent[i].m_Connections[j].genericForwardedUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, genericEvent.genericCallEvent[i].m_Connections[j].genericForwardedUser.m_publicUserNumber);
                }

                if (genericEvent.genericCallEvent[i].m_Connections[j].genericLastRedirectedUser != null && !string.IsNullOrEmpty(genericEvent.genericCallEvent[i].m_Connections[j].genericLastRedirectedUser.m_publicUserNumber))
                {
                  genericEvent.genericCallEvent[i].m_Connections[j].genericLastRedirectedUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, genericEvent.genericCallEvent[i].m_Connections[j].genericLastRedirectedUser.m_publicUserNumber);
                }

                if (genericEvent.genericCallEvent[i].m_Connections[j].m_Users != null && genericEvent.genericCallEvent[i].m_Connections[j].m_Users.Length > 0)
                {
                  for (int k = 0; k < genericEvent.genericCallEvent[i].m_Connections[j].m_Users.Length; k++)
                  {
                    if (genericEvent.genericCallEvent[i].m_Connections[j].m_Users[k] != null && !string.IsNullOrEmpty(genericEvent.genericCallEvent[i].m_Connections[j].m_Users[k].m_publicUserNumber))
                    {
                      genericEvent.genericCallEvent[i].m_Connections[j].m_Users[k].m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, genericEvent.genericCallEvent[i].m_Connections[j].m_Users[k].m_publicUserNumber);
                    }
                  }
                }
              }
            }
          }
				}
			}

			// The same event instance comes back, already changed.
			return genericEvent;
		}

    /// <summary>
    /// Normalize all phone number
    /// </summary>
    /// <param name="domainGuid"></param>
    /// <param name="cco"></param>
    /// <returns></returns>
		public static CGenericCCo NormalizeCCo(string domainGuid, CGenericCCo cco)
		{
			// Applies the per-connection steps of NormalizeCallEvent to one call, in place. A
			// change to which numbers are normalized has to be made in both methods.
			if (cco != null && cco.m_Connections != null && cco.m_Connections.Length > 0)
			{
				for (int j = 0; j < cco.m_Connections.Length; j++)
				{
					if (cco.m_Connections[j] != null)
					{
            if (cco.m_Connections[j].genericCalledUser != null && !string.IsNullOrEmpty(cco.m_Connections[j].genericCalledUser.m_publicUserNumber))
            {
              cco.m_Connections[j].genericCalledUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, cco.m_Connections[j].genericCalledUser.m_publicUserNumber);
            }

            if (cco.m_Connections[j].genericForwardedUser != null && !string.IsNullOrEmpty(cco.m_Connections[j].genericForwardedUser.m_publicUserNumber))
            {
              cco.m_Connections[j].genericForwardedUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, cco.m_Connections[j].genericForwardedUser.m_publicUserNumber);
            }

            if (cco.m_Connections[j].genericLastRedirectedUser != null && !string.IsNullOrEmpty(cco.m_Connections[j].genericLastRedirectedUser.m_publicUserNumber))
            {
              cco.m_Connections[j].genericLastRedirectedUser.m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, cco.m_Connections[j].genericLastRedirectedUser.m_publicUserNumber);
            }

            if (cco.m_Connections[j].m_Users != null && cco.m_Connections[j].m_Users.Length > 0)
						{
							for (int k = 0; k < cco.m_Connections[j].m_Users.Length; k++)
              {
                if (cco.m_Connections[j].m_Users[k] != null && !string.IsNullOrEmpty(cco.m_Connections[j].m_Users[k].m_publicUserNumber))
								{
									cco.m_Connections[j].m_Users[k].m_publicUserNumber = CContext.Controllers.DialingPlan.NormalizeNumberFromPbxToCaller(domainGuid, cco.m_Connections[j].m_Users[k].m_publicUserNumber);
								}
							}
						}
					}
				}
			}

			return cco;
		}
	}
}
