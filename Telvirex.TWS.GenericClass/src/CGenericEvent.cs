using System;
using System.Xml.Serialization;
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// One message of the event channel (CGenericEventProvider): the call, queue, supervision,
  /// agent, rule or free-message payload, for a user or an object. On the wire it is the XML element
  /// &lt;CGenericEvent&gt;, the keep-alive being CDelimiter.AUDITBUFFER.
  /// </summary>
  [Serializable()]
  [XmlRoot("CGenericEvent")]
  public class CGenericEvent
  {
    #region Object Members
    public EEventType EventType;

    /// <summary>
    /// User the event is for.
    /// </summary>
    public string userGuid;

    /// <summary>
    /// Object (device, queue) the event is about; the recipient when userGuid is empty.
    /// </summary>
    public string objectGuid;

    /// <summary>
    /// Number of the device the event is about.
    /// </summary>
    public string device;

    /// <summary>
    /// XML body of an event carried as text, e.g. &lt;numberMsg&gt;3&lt;/numberMsg&gt;.
    /// </summary>
    public string xml;

    public CGenericCCo[] genericCallEvent;

    public CGenericQueuedCCo[] genericCallQueueEvent;

    public CGenericConnectionSupervision genericCallSupervisionEvent;

    public CGenericAgentEvent genericAgentEvent;

    public CGenericMessageEvent genericMessageEvent;

    /// <summary>
    /// The rules of userGuid changed (the console's RuleEvent).
    /// </summary>
    public CGenericRuleEvent genericRuleEvent;
    #endregion

    #region Constructors
    public CGenericEvent()
    {
    }

    public CGenericEvent(EEventType eventType, string userGuid, string deviceGuid, string device, string xml)
    {
      this.EventType = eventType;
      this.userGuid = userGuid;
      this.objectGuid = deviceGuid;
      this.device = device;
      this.xml = xml;
    }

    public CGenericEvent(string userGuid, string deviceGuid, string device, CGenericMessageEvent genericMessageEvent)
    {
      this.userGuid = userGuid;
      this.objectGuid = deviceGuid;
      this.device = device;
      this.genericMessageEvent = genericMessageEvent;
    }
    #endregion
  }

  /// <summary>
  /// Agent payload of a CGenericEvent.
  /// </summary>
  [Serializable()]
  public class CGenericAgentEvent
  {
    public string AgentGroup;

    public CGenericAgentEvent()
    {
    }
  }
}
