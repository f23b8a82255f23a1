/*
 * Defines SIP module commands and responses as data contracts derived from ModuleCommand. Each
 * constructor fills the inherited Module value, and the command classes also fill Command. Members
 * added here are numbered from Order 4 upward.
 */
using System.Runtime.Serialization;

namespace PlugIn
{
    /// <summary>
    /// Written under the contract name ModuleCommand rather than its class name. Among the three
    /// command classes, only the Command value set in the constructor differs.
    /// </summary>
    [DataContract(Name = "ModuleCommand")]
    public class StartAppSharingRouterForwarder : ModuleCommand
    {
        [DataMember(Order = 4)]
        public string ConferenceId;
        [DataMember(Order = 5)]
        public string ClientId;
        [DataMember(Order = 6)]
        public string LocalAddr;
        [DataMember(Order = 7)]
        public int LocalPort;
        [DataMember(Order = 8)]
        public string ForwardToAddr;
        [DataMember(Order = 9)]
        public int ForwardToPort;

        public StartAppSharingRouterForwarder() : base()
        {
            Module = "SIP";
            Command = "StartAppSharingRouterForwarder";
        }
    }

    [DataContract(Name = "ModuleCommand")]
    public class StopAppSharingRouterForwarder : ModuleCommand
    {
        [DataMember(Order = 4)]
        public string ConferenceId;
        [DataMember(Order = 5)]
        public string ClientId;

        public StopAppSharingRouterForwarder() : base()
        {
            Module = "SIP";
            Command = "StopAppSharingRouterForwarder";
        }
    }

    [DataContract(Name = "ModuleCommand")]
    public class FacilityMakeCall : ModuleCommand
    {
        [DataMember(Order = 4)]
        public string Facility;

        public FacilityMakeCall() : base()
        {
            Module = "SIP";
            Command = "FacilityMakeCall";
        }
    }

    /// <summary>
    /// Response base class: it sets Module only, leaving Command as the base class leaves it.
    /// </summary>
    public class ModuleCommandResp : ModuleCommand
    {
        [DataMember(Order = 4)]
        public string Message;
        [DataMember(Order = 5)]
        public string Result;
        [DataMember(Order = 6)]
        public string cid;

        public ModuleCommandResp() : base()
        {
            Module = "SIP";
        }
    }

    public class GetAudioVolResp : ModuleCommandResp
    {
        [DataMember(Order = 6)]
        public int Vol;

        public GetAudioVolResp() : base()
        {
            Module = "SIP";
        }
    }

    public class GetAudioMuteResp : ModuleCommandResp
    {
        [DataMember(Order = 6)]
        public bool Mute;

        public GetAudioMuteResp() : base()
        {
            Module = "SIP";
        }
    }
}
