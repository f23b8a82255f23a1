/*
 * Two serializable carriers of a DTMF result. CGenericDTMFEvent exposes the success flag and
 * string through data-contract properties, while CGenericDTMFToPlay holds the same two values as
 * plain fields; both start with an empty string rather than null.
 */
using System;
using System.Runtime.Serialization;

namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  [DataContract]
  public class CGenericDTMFEvent
  {
    [DataMemberAttribute]
    public bool success
    {
      get { return _success; }
      set { _success = value; }
    }

    bool _success;

    [DataMemberAttribute]
    public string dtmfEvent
    {
      get { return _dtmfEvent; }
      set
      {
        _dtmfEvent = value;
      }
    }

    string _dtmfEvent = string.Empty;

    public CGenericDTMFEvent()
    {
    }
	}

  [Serializable]
  public class CGenericDTMFToPlay
  {
    public bool success;
    public string dtmfEvent = string.Empty;

    public CGenericDTMFToPlay()
    {
    }
  }
}
