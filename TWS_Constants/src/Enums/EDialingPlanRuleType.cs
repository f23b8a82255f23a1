namespace TWS_Constants
{
    /// <summary>
    /// Kind of a rule of a dialing plan.
    /// </summary>
    public enum EDialingPlanRuleType
    {
    }
}
