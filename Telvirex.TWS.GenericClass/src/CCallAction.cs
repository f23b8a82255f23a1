using System;
using System.Runtime.Serialization;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// Actions offered on a call (CGenericConnection.m_callAction); the console binds it as
  /// CallActions.
  /// </summary>
  [Serializable()]
  [DataContract]
  public class CCallAction
  {
    public CCallAction()
    {
    }
  }
}
