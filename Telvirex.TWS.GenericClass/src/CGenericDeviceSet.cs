/*
 * Data-contract description of a device: id, name, capability text, PBX and protocol type, device
 * type, and CTI and connection flags.
 */
using System;
using System.Runtime.Serialization;
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  [DataContract]
  public class CGenericDeviceSet
  {
    [DataMemberAttribute]
    public string deviceId;
    [DataMemberAttribute]
    public string deviceName;
    [DataMemberAttribute]
    public string capabilities;
    [DataMemberAttribute]
    public EPbxType pbxType;
    [DataMemberAttribute]
    public EProtocol protocolType;
    [DataMemberAttribute]
    public string deviceType;
    [DataMemberAttribute]
    public bool isCTIEnabled;
    [DataMemberAttribute]
    public bool isConnected;

    public CGenericDeviceSet()
    {

    }
    /// <summary>
    /// isConnected is not among the parameters and stays false until it is set elsewhere.
    /// </summary>
    public CGenericDeviceSet(string _deviceId, string _deviceName, EPbxType _pbxType,EProtocol _protocolType, string _deviceType, bool _isCTIEnabled, string _capabilities)
    {
      this.deviceId = _deviceId;
      this.deviceName = _deviceName;
      this.pbxType = _pbxType;
      this.protocolType = _protocolType;
      this.deviceType = _deviceType;
      this.isCTIEnabled = _isCTIEnabled;
      this.capabilities = _capabilities;
    }
  }
}
