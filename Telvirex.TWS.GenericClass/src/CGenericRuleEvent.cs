using System;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// Tells that the rules of a user changed.
  /// </summary>
  [Serializable()]
  public class CGenericRuleEvent
  {
    public string UserGuid;

    public CGenericRuleEvent()
    {
    }
  }
}
