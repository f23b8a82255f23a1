namespace TWS_Constants
{
    /// <summary>
    /// How the outgoing caller label of an Asterisk user is built (CAstUser).
    /// </summary>
    public enum EAstOutcallLabelType
    {
    }
}
