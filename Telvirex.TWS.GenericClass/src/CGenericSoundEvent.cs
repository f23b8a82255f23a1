/*
 * Serializable carrier of one ring tone value.
 */
using System;
using TWS_Constants;
namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  public class CGenericSoundEvent
  {
    public ERingTone waveTone;

    public CGenericSoundEvent()
    {

    }

    public CGenericSoundEvent(ERingTone _waveTone)
    {
      this.waveTone = _waveTone;
    }

  }
}
