using System;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// The rule a user has active: an empty RuleGuid means none.
  /// </summary>
  [Serializable()]
  public struct SRuleState
  {
    public string RuleGuid;
    public string Name;
    public string ForwardNunber;
  }
}
