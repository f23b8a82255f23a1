using System;

namespace TWS_Models.Utils
{
	/// <summary>
	/// Answer of a confirmation popup: Ok or Cancel, with the state the caller gave it.
	/// </summary>
	public class ConfirmationEventArgs : EventArgs
	{
		public bool IsOk { get; set; }
		public object UserState { get; set; }
	}
}
