using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DorsaLix;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// Turns a CGenericEvent into the XML text of the event channel and back. The text has no XML
  /// declaration and no namespace attributes, so an event holding only EventType AUDIT is the
  /// same text as CDelimiter.AUDITBUFFER.
  /// </summary>
  public class CGenericEventSerializer
  {
    private static readonly XmlSerializer _serializer = createSerializer();

    private static readonly XmlSerializerNamespaces _noNamespaces = new XmlSerializerNamespaces(new XmlQualifiedName[] { XmlQualifiedName.Empty });

    public CGenericEventSerializer()
    {
    }

    /// <summary>
    /// A device's SIP configuration never leaves in an event (CGenericEventProvider clears it
    /// before sending), so the event XML has no place for it.
    /// </summary>
    private static XmlSerializer createSerializer()
    {
      XmlAttributeOverrides overrides = new XmlAttributeOverrides();
      overrides.Add(typeof(CDevice), "SipConfiguration", new XmlAttributes() { XmlIgnore = true });
      return new XmlSerializer(typeof(CGenericEvent), overrides);
    }

    public string serializeGenericEventToXmlFromObject(CGenericEvent genericEvent)
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      settings.Indent = false;

      StringBuilder sb = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        _serializer.Serialize(writer, genericEvent, _noNamespaces);
      }
      return sb.ToString();
    }

    /// <summary>
    /// The XML text in UTF-8, without byte order mark.
    /// </summary>
    public byte[] serializeGenericEventFromObject(CGenericEvent genericEvent)
    {
      return new UTF8Encoding(false).GetBytes(serializeGenericEventToXmlFromObject(genericEvent));
    }

    /// <summary>
    /// Reads one event from bytes in the named encoding; throws when they are not a CGenericEvent.
    /// </summary>
    public CGenericEvent deserializeByteToGenericEvent(byte[] buffer, string encodingName)
    {
      string xml = Encoding.GetEncoding(encodingName).GetString(buffer);
      using (StringReader reader = new StringReader(xml))
      {
        return (CGenericEvent)_serializer.Deserialize(reader);
      }
    }
  }
}
