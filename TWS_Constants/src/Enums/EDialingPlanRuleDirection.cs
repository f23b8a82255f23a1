namespace TWS_Constants
{
    /// <summary>
    /// Direction of calls a dialing plan rule applies to.
    /// </summary>
    public enum EDialingPlanRuleDirection
    {
    }
}
