/*
 * Carries a voice-stream start or stop order with the remote network, RTP and RTCP ports, codec
 * and frame length. setFromVTIVoiceOrder fills it from integer codes by mapping them onto these
 * enums. The constructor takes values that are already mapped and leaves rtpPayloadType unset.
 */
using System;
using TWS_Constants;

namespace Telvirex.TWS.GenericClass
{
  [Serializable()]
  public class CGenericRTPEvent
  {
    public EVOCommand voCommand;
    public string distantNetwork;
    public int distantRTPTsapId;
    public int distantRTCPTsapId;
    public ERTCPCodecType distantcodecType;
    public ERTCPCodecSubType distantcodecSubType;
    public int distantframesLength;
    public int rtpPayloadType;

    public CGenericRTPEvent()
    {

    }

    public CGenericRTPEvent(EVOCommand _voCommand, string _distantNetwork, int _distantRTPTsapId, int _distantRTCPTsapId, ERTCPCodecType _distantcodecType, ERTCPCodecSubType _distantcodecSubType, int _distantframesLength)
    {
      this.voCommand = _voCommand;
      this.distantNetwork = _distantNetwork;
      this.distantRTPTsapId = _distantRTPTsapId;
      this.distantRTCPTsapId = _distantRTCPTsapId;
      this.distantcodecType = _distantcodecType;
      this.distantcodecSubType = _distantcodecSubType;
      this.distantframesLength = _distantframesLength;
    }

    public void setFromVTIVoiceOrder(int _voCommand, string _distantNetwork, int _distantRTPTsapId, int _distantRTCPTsapId, int _distantcodecType, int _distantcodecSubType, int _distantframesNumber,int _payLoadType)
    {
      // Any command code other than start is taken as stop.
      if (_voCommand == ((int)EVOCommand.start))
      {
        this.voCommand = EVOCommand.start;
      }
      else
      {
        this.voCommand = EVOCommand.stop;
      }
      this.distantNetwork = _distantNetwork;
      this.distantRTPTsapId = _distantRTPTsapId;
      this.distantRTCPTsapId = _distantRTCPTsapId;
      this.rtpPayloadType = _payLoadType;
      // A codec code outside these three cases leaves the codec type, subtype and frame length as
      // they were. The command, network, ports and payload type are still set.
      switch (_distantcodecType)
      {
        // Low and High subtypes are kept for this codec, and any other subtype becomes Unknown;
        // frames pass through unchanged.
        case (int)EVOCodecType.LPC10:
          this.distantcodecType = ERTCPCodecType.G723;
          if (_distantcodecSubType == (int)EVOCodecSubType.Low)
          {
            this.distantcodecSubType = ERTCPCodecSubType.Low;
          }
          else if (_distantcodecSubType == (int)EVOCodecSubType.High)
          {
            this.distantcodecSubType = ERTCPCodecSubType.High;
          }
          else
          {
            this.distantcodecSubType = ERTCPCodecSubType.Unknown;
          }
          this.distantframesLength = _distantframesNumber;
          break;
        // Frame length is the frame count times 30, so 2 frames give 60.
        case (int)EVOCodecType.G7221_24:
          this.distantcodecType = ERTCPCodecType.G7221_32;
          this.distantcodecSubType = ERTCPCodecSubType.Unknown;
          this.distantframesLength = _distantframesNumber * 30;
          break;
        // Frame length is the count times 10, so 2 frames give 20; the subtype is not touched and
        // keeps its previous value.
        case (int)EVOCodecType.L8_LAW:
          this.distantcodecType = ERTCPCodecType.PCMU;
          this.distantframesLength = _distantframesNumber * 10;
          break;
      }
    }

    /// <summary>
    /// Leaves out the RTCP port and the payload type.
    /// </summary>
    public override string ToString()
    {
      return String.Format("voCommand: {0}, distantnetwork: {1}, distantRTPPort: {2}, codecType: {3}, codecSubtype: {4}, framesLength: {5}",
                              this.voCommand.ToString(), this.distantNetwork, this.distantRTPTsapId, this.distantcodecType.ToString(), this.distantcodecSubType.ToString(), this.distantframesLength);
    }
  }

}
