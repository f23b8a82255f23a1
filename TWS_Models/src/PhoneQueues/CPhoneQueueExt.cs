using DorsaLix;

namespace TWS_Models.PhoneQueues
{
	/// <summary>
	/// A phone queue of the user's profile with its place in the console: shown or hidden, and
	/// its position among the queues.
	/// </summary>
	public class CPhoneQueueExt : CPhoneQueue
	{
		public bool IsDisplay { get; set; }
		public int Position { get; set; }
	}
}
