using System;
using TWS_Constants;
using TWS_Logger;
namespace Telvirex.TWS.GenericClass
{
	[Serializable()]
	public class CGenericQueuedCCo
	{
		public string m_ccoId;
		public CGenericQueueConnection m_QueueConnections = new CGenericQueueConnection();
		public ECCoState m_ccoState;
		public ECCoType m_ccoType;

		/// <summary>
		/// The queued call as a call of one connection, so that it can be handled like any other
		/// call (SOLRIREN's alerter). The connection copies the queue connection: a queued call is
		/// an incoming call.
		/// </summary>
		public CGenericCCo ToGenericCCo()
		{
			CGenericConnection connection = new CGenericConnection();
			connection.m_ccoId = m_ccoId;
			connection.m_connectionId = m_QueueConnections.m_connectionId;
			connection.m_cstaId = m_QueueConnections.m_cstaId;
			connection.m_correlatorId = m_QueueConnections.m_correlatorId;
			connection.m_currentState = m_QueueConnections.m_currentState;
			connection.m_currentReason = m_QueueConnections.m_currentReason;
			connection.m_deviceNumber = m_QueueConnections.m_deviceNumber;
			connection.m_callLogId = m_QueueConnections.m_callLogId;
			connection.m_connectionDirection = EConnectionDirection.ConnectionDirectionIncoming;
			connection.m_Users = new CGenericUser[] { m_QueueConnections.m_Users };
			connection.genericLastRedirectedUser = m_QueueConnections.genericLastRedirectedUser;
			connection.genericForwardedUser = m_QueueConnections.genericForwardedUser;

			CGenericCCo cco = new CGenericCCo();
			cco.m_ccoId = m_ccoId;
			cco.m_ccoState = m_ccoState;
			cco.m_ccoType = m_ccoType;
			cco.m_Connections = new CGenericConnection[] { connection };
			return cco;
		}
	}

}
