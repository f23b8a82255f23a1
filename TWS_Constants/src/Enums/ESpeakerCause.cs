namespace TWS_Constants
{
    /// <summary>
    /// Why a party joined or left a call (CSpeaker.Cause).
    /// </summary>
    public enum ESpeakerCause
    {
        PreCallWaiting,
        PreCallPicked,
        PreCallAdhoc,
        PreCallInitiated,
        PostCallLinked,
        PreCallForward
    }
}
