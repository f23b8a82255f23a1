namespace TWS_Constants
{
    /// <summary>
    /// Kind of number a callback group rule accepts (CCallbackGroupRule).
    /// </summary>
    public enum ECallbackNumberType
    {
    }
}
