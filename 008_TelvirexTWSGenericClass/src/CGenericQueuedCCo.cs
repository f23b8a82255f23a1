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
    
	}

}
