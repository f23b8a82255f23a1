/*
 * Serializable triple of class, application and message strings, set through the second
 * constructor or left null by the first.
 */
using System;

namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  public class CGenericMessageEvent
  {
    public string Class;
    public string Application;
    public string Message;

    public CGenericMessageEvent()
    {

    }

    public CGenericMessageEvent(string _class, string _application, string _message)
    {
      this.Class = _class;
      this.Application = _application;
      this.Message = _message;
    }

  }
}
