using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DorsaLix;
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// One party of a connection: the contact it resolves to (the CContact part, filled by
  /// Contacts.Resolve) plus the numbers and display data the PBX gave for it.
  /// </summary>
  [Serializable()]
  [DataContract]
  public class CGenericUser : CContact
  {
    #region Object Members
    /// <summary>
    /// Number as the PBX sent it.
    /// </summary>
    [DataMember]
    public string m_rawUserNumber;

    /// <summary>
    /// Number shown and resolved; "*" once the party is hidden (red-listed or anonymous).
    /// </summary>
    [DataMember]
    public string m_publicUserNumber;

    /// <summary>
    /// Set while the party has not been resolved against the directory yet.
    /// </summary>
    public bool m_needUpdate;

    [DataMember]
    public bool m_IsRedList;

    /// <summary>
    /// Name the PBX gave for the party; the name of an unresolved party.
    /// </summary>
    [DataMember]
    public string m_PbxName;

    [DataMember]
    public string m_UserInfoName;

    [DataMember]
    public string m_displayPrefix;

    [DataMember]
    public EConnectionDirection m_connectionDirection;

    /// <summary>
    /// Name to show for the party: its display prefix followed by its resolved name.
    /// </summary>
    [XmlIgnore]
    public string m_UserInfoDisplay
    {
      get { return m_displayPrefix + m_UserInfoName; }
    }
    #endregion

    #region Constructors
    public CGenericUser()
    {
    }

    /// <summary>
    /// A new party: raw and public number are the number given, and it waits to be resolved.
    /// </summary>
    public CGenericUser(string domainGuid, EConnectionDirection connectionDirection, string number)
    {
      DomainGuid = domainGuid;
      m_connectionDirection = connectionDirection;
      m_rawUserNumber = number;
      m_publicUserNumber = number;
      m_needUpdate = true;
    }
    #endregion
  }
}
