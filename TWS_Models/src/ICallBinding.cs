using Telvirex.TWS.GenericClass;
using TWS_Constants;

namespace TWS_Models
{
	/// <summary>
	/// What the call lists and the alerter read from a displayed call, active (CCallEventBinding)
	/// or queued (CCallQueueEventBinding).
	/// </summary>
	public interface ICallBinding
	{
		CGenericUser genericForwardedUser { get; set; }
		CGenericUser genericLastRedirectedUser { get; set; }
		EConnectionState m_currentState { get; set; }
		string m_deviceNumber { get; set; }
		CGenericUser[] m_Users { get; set; }
		EConnectionDirection m_connectionDirection { get; }
		string m_connectionId { get; }
		string m_callLogId { get; }
		string Timer { get; set; }
		bool IsQueue { get; }
		CCallAction CallActions { get; set; }
	}
}
