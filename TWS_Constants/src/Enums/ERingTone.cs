namespace TWS_Constants
{
    /// <summary>
    /// Ring tone to play (CGenericSoundEvent.waveTone).
    /// </summary>
    public enum ERingTone
    {
        None
    }
}
