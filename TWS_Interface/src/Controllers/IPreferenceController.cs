/*
 * Contract for the preferences controller: a flat set of settable properties a settings view can
 * bind to, with setter methods for the queue times and colours, three-state flags typed bool?,
 * display and alerter switches, and access to named parameters. Parameters come as CMiniParameter
 * values, read one at a time by name or as four whole arrays.
 */
using System;
using System.Windows.Media;
using DorsaLix;
using TWS_Models;
using TWS_Models.Utils;

namespace TWS_Interface.Controllers
{
    /// <summary>
    /// User preferences, read from the profile parameters and saved through the user web service.
    /// </summary>
    public interface IPreferenceController
    {
        /// <summary>
        /// Queue times and colours are strings, the same type the SetTimeQueue and
        /// SetTimeQueueColor methods below take.
        /// </summary>
        string TimeQueue1 { get; set; }
        string TimeQueue2 { get; set; }
        string ColorQueue1 { get; set; }
        string ColorQueue2 { get; set; }
        /// <summary>
        /// These bool? settings can hold null besides true and false, so a reader must treat null
        /// as its own case.
        /// </summary>
        bool? IsOverrideRule { get; set; }
        string ByPassForwardCode { get; set; }
        bool? IsTWSPresence { get; set; }
        bool? IsCalendarPresence { get; set; }
        bool? IsTelephonyPresence { get; set; }
        string DisplayContactInCall { get; set; }
        bool DisplayLastname { get; set; }
        bool DisplayFirstname { get; set; }
        bool DisplayCompany { get; set; }
        bool DisplayNumber { get; set; }
        CCultureParameter Culture { get; set; }
        /// <summary>
        /// Each array holds CMiniParameter entries of the same type that GetParameter returns and
        /// SetParameter takes.
        /// </summary>
        CMiniParameter[] ParamsTWSCAL { get; set; }
        CMiniParameter[] ParamsTWSPHP { get; set; }
        CMiniParameter[] ParamsTWSMSR { get; set; }
        CMiniParameter[] ParamsTWSSMT { get; set; }
        bool? IsLastNameFirst { get; set; }
        double Scale { get; set; }
        string HeldEffect { get; set; }
        SolidColorBrush VipColor { get; set; }
        bool AuthorizeRC { get; set; }
        bool IsDisplayRCOnAnswerCall { get; set; }
        bool IsActivateRCOnAnswerCall { get; set; }
        bool IsDisplayRCOnDragAndDrop { get; set; }
        bool IsActivateRCOnDragAndDrop { get; set; }
        bool IsDisplayRCOnOutgoingCall { get; set; }
        bool IsActivateRCOnOutgoingCall { get; set; }
        bool DisplayAlerter { get; set; }
        bool DisplayAlerterForCallQueues { get; set; }
        bool ShowAlerterForCallQueuesWhenInactivePO { get; set; }
        int AlerterScreenPosition { get; set; }
        bool PlaySoundAlertOnIncomingCallInCallQueue { get; set; }
        DelegateCommand Command_ResetMonitor { get; }

        event EventHandler LocalizeEvent;

        /// <summary>
        /// Takes a Culture, which is a different type from the CCultureParameter held by the
        /// Culture property.
        /// </summary>
        void SetCulture(Culture culture);
        void SetDeliveredSupervisionColor(string color);
        void SetTimeQueue1(string time1);
        void SetTimeQueue2(string time2);
        void SetTimeQueueColor1(string color1);
        void SetTimeQueueColor2(string color2);
        /// <summary>
        /// Three reads of one named parameter: its value as a string, the whole CMiniParameter, or
        /// its value typed as T.
        /// </summary>
        string GetParameterValue(string ParameterName);
        CMiniParameter GetParameter(string parameterName);
        T GetParameter<T>(string parameterName);
        void SetParameter(CMiniParameter parameter);
        void SetCustomDisplay(string customDisplayValue);
    }
}
