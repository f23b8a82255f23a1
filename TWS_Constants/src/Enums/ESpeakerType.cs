namespace TWS_Constants
{
    /// <summary>
    /// Role of a call party (CSpeaker.Type).
    /// </summary>
    public enum ESpeakerType
    {
        SpeakerTo
    }
}
