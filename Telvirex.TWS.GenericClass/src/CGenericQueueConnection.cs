/*
 * Queue-side copy of a connection's identity, state, device, ids and users. It is filled from a
 * CGenericConnection or left empty for serialization.
 */
using System;
using System.Runtime.Serialization;
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
	/// <summary>
	/// Summary description for CGenericQueueConnection.
	/// </summary>
	[Serializable()]
	public class CGenericQueueConnection
	{
		public string m_connectionId;
		[DataMemberAttribute]
		public string m_cstaId;
		public EConnectionState m_currentState;
		public EStateReason m_currentReason;
		public string m_deviceNumber;
		public CGenericUser m_Users = new CGenericUser();
    [DataMemberAttribute]public string m_correlatorId = null;
    
    public CGenericUser genericLastRedirectedUser = null;
    public CGenericUser genericForwardedUser = null;
    
    public string m_callLogId; 

		public CGenericQueueConnection(ref CGenericConnection genericConnection)
		{
			this.m_connectionId = genericConnection.m_connectionId;
      this.m_currentState = genericConnection.m_currentState;
      this.m_currentReason = genericConnection.m_currentReason;
      this.m_deviceNumber = genericConnection.m_deviceNumber;
      this.m_callLogId = genericConnection.m_callLogId;
      this.m_cstaId = genericConnection.m_cstaId;
      this.m_correlatorId = genericConnection.m_correlatorId;
			// The constructor writes to its source: a non-null first user is stored as the
			// source's m_QueueUsers, and this object's m_Users is then read from there. The
			// source's m_Users must be a non-null array with at least one slot; if slot 0 is null,
			// whatever m_QueueUsers held before is used.
			if (genericConnection.m_Users[0] != null)
			{
				genericConnection.m_QueueUsers = genericConnection.m_Users[0];
			}
			this.m_Users = genericConnection.m_QueueUsers;

      this.genericLastRedirectedUser = genericConnection.genericLastRedirectedUser;
      this.genericForwardedUser = genericConnection.genericForwardedUser;
		}

    public CGenericQueueConnection()
    {
    }
  }
}
