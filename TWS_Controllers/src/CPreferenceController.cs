/*
 * Keeps the user's call-handling preferences. It reads them lazily from the loaded user profile's
 * parameter list and writes each change back as a single parameter through a web-service call. The
 * profile parameters are split by their Application value into four cached arrays.
 * GetParameterValue resolves each known name against a backing field and the right array, supplies
 * a default when nothing is stored, and otherwise falls back to the TWS-SMT array. Property
 * getters call GetParameterValue on first read and keep the result in fields; setters update the
 * field, raise PropertyChanged and usually save through saveMiniParameter, while a few settings
 * live in CConfig.Instance instead. The profile must already be loaded when the controller is
 * built, because the constructor reads parameters immediately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using TWS_Constants;
using TWS_ContextPO;
using DorsaLix;
using TWS_Interface.Controllers;
using TWS_Logger;
using TWS_Models;
using TWS_Models.Launch;
using TWS_Models.Utils;
using TWS_Models.ViewModels.Preferences;
using TWS_Models.WebManager;
using WPFLocalizeExtension.Engine;

namespace TWS_Controllers
{
    public class CPreferenceController : IPreferenceController, INotifyPropertyChanged
    {
        /// <summary>
        /// Cached queue thresholds as text; an empty value means not loaded yet, so the TimeQueue
        /// getters ask GetParameterValue again on every read until a value is present.
        /// </summary>
        private string _timeQueue1;
        private string _timeQueue2;

        /// <summary>
        /// Cached queue colors, filled by GetParameterValue from the Color part of the TWS-PHP
        /// queue-supervision parameters.
        /// </summary>
        private string _colorQueue1;
        private string _colorQueue2;

        /// <summary>
        /// Cache for the delivered-call color; set only by SetDeliveredSupervisionColor and checked
        /// first by the DeliveredCallColor case of GetParameterValue.
        /// </summary>
        private string _colorSupervision;

        private CCultureParameter _culture;
        private bool _isDisplayLastname;
        private bool _isDisplayFirstname;
        private bool _isDisplayCompany;
        private bool _isDisplayNumber;
        /// <summary>
        /// The custom one-line and two-line flags have no public property; they come from the
        /// stored code in initDisplayContactInCall or from SetCustomDisplay, and they become the
        /// digits 1 and 2 of the display code.
        /// </summary>
        private bool _displayCustomOneLine;
        private bool _displayCustomTwoLine;

        /// <summary>
        /// Display code made of the letters L, F, C, N and the digits 1 and 2, one per enabled
        /// flag; setDisplayContactInCall rebuilds it and initDisplayContactInCall parses it.
        /// </summary>
        private string _displayContactInCall = string.Empty;
        private string _byPassForwardCode = string.Empty;

        /// <summary>
        /// Nullable flags use null as "not loaded yet"; a getter fills each one once, and later
        /// reads do not consult the profile again unless a setter assigns a new value.
        /// </summary>
        private bool? _isOverrideRule;

        /// <summary>
        /// Per-application slices of the profile parameters, each filled on first access and then
        /// reused; saving a parameter does not refresh them.
        /// </summary>
        private CMiniParameter[] _paramsTWSCAL;
        private CMiniParameter[] _paramsTWSPHP;
        private CMiniParameter[] _paramsTWSMSR;
        private CMiniParameter[] _paramsTWSSMT;

        private bool? _isTWSPresence;
        private bool? _isCalendarPresence;
        private bool? _isTelephonyPresence;
        private bool? _isLastNameFirst;

        /// <summary>
        /// VIP color brush, null until a stored value has been converted or the setter assigns one.
        /// </summary>
        private SolidColorBrush _vipColor;

        private string _heldEffect = string.Empty;

        /// <summary>
        /// These initial RC values stay in force for the first four settings when initRCPreferences
        /// finds nothing stored; the last three are overwritten at construction in every case.
        /// </summary>
        private bool _authorizeRC = true;
        private bool _isDisplayRCOnAnswerCall = true;
        private bool _isActivateRCOnAnswerCall = true;
        private bool _isDisplayRCOnDragAndDrop = true;
        private bool _isActivateRCOnDragAndDrop;
        private bool _isDisplayRCOnOutgoingCall;
        private bool _isActivateRCOnOutgoingCall;

        /// <summary>
        /// Raised by SetCulture after the new culture has been applied, with a null sender and null
        /// arguments.
        /// </summary>
        public event EventHandler LocalizeEvent;

        /// <summary>
        /// Each init step catches and logs its own exceptions, so construction completes even when
        /// profile data is unusable, leaving defaults. PropertyChanged raised during construction
        /// reaches no handler, since none can be attached yet.
        /// </summary>
        public CPreferenceController()
        {
            initDisplayContactInCall();
            // RC settings are assigned through their public setters, so most values read here are
            // written straight back to the server during construction.
            initRCPreferences();
            initCommands();
        }


        public string TimeQueue1
        {
            get
            {
                // GetParameterValue's TimeQueue1 case assigns the TimeQueue1 property itself, so
                // the field is read afterwards instead of the call's return value. Example: with
                // no stored parameter the default time 15 applies and this returns "15".
                if (String.IsNullOrEmpty(_timeQueue1))
                {
                    GetParameterValue("TimeQueue1");
                }
                return _timeQueue1;
            }
            set
            {
                _timeQueue1 = value;
                OnPropertyChanged("TimeQueue1");
            }
        }

        public string TimeQueue2
        {
            get
            {
                // Same pattern as TimeQueue1, for queue 2, whose default time is 30.
                if (String.IsNullOrEmpty(_timeQueue2))
                {
                    GetParameterValue("TimeQueue2");
                }
                return _timeQueue2;
            }
            set
            {
                _timeQueue2 = value;
                OnPropertyChanged("TimeQueue2");
            }
        }

        public string ColorQueue1
        {
            get
            {
                // An empty color triggers a reload of the Color part of
                // TimeColorQueueSupervision1; with nothing stored this ends as "Gold".
                if (String.IsNullOrEmpty(_colorQueue1))
                {
                    // As for TimeQueue1: GetParameterValue assigns ColorQueue1 itself.
                    GetParameterValue("TimeColorQueueSupervision1");
                }
                return _colorQueue1;
            }
            set
            {
                _colorQueue1 = value;
                OnPropertyChanged("ColorQueue1");
            }
        }

        public string ColorQueue2
        {
            get
            {
                // With nothing stored for queue 2 the reloaded color is "Red".
                if (String.IsNullOrEmpty(_colorQueue2))
                {
                    // As for TimeQueue2: GetParameterValue assigns ColorQueue2 itself.
                    GetParameterValue("TimeColorQueueSupervision2");
                }
                return _colorQueue2;
            }
            set
            {
                _colorQueue2 = value;
                OnPropertyChanged("ColorQueue2");
            }
        }
        public bool? IsOverrideRule
        {
            get
            {
                if (!_isOverrideRule.HasValue)
                {
                    // Stored text is lower-cased before comparing, so "True" or "true" gives true;
                    // any other text, including the "false" default, gives false.
                    _isOverrideRule = GetParameterValue("IsOverrideRule").ToLower() == "true";
                }
                return _isOverrideRule;
            }
            set
            {
                _isOverrideRule = value;
                // Only a parameter already present in the TWS-SMT cache gets saved; without one,
                // the new value lives only in the field for this session. A nullable bool turns
                // into "True", "False", or an empty string for null.
                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsOverrideRule");
                if (param != null)
                {
                    param.Value = value.ToString();
                    saveMiniParameter(param);
                }
            }
        }

        public string ByPassForwardCode
        {
            get
            {
                if (string.IsNullOrEmpty(_byPassForwardCode))
                {
                    // An empty stored code counts as not loaded, so every read of an empty value
                    // repeats the TWS-MSR lookup.
                    _byPassForwardCode = GetParameterValue("BYPASSFORWARDCODE");
                }
                return _byPassForwardCode;
            }
            set
            {
                _byPassForwardCode = value;
                // As with IsOverrideRule, nothing is saved when the TWS-MSR slice has no such
                // parameter.
                var param = ParamsTWSMSR.FirstOrDefault(u => u.Name == "BYPASSFORWARDCODE");
                if (param != null)
                {
                    param.Value = value.ToString();
                    saveMiniParameter(param);
                }
            }
        }

        public bool? IsTWSPresence
        {
            get
            {
                if (!_isTWSPresence.HasValue)
                {
                    // When the value is missing or empty, GetParameterValue supplies "true", so
                    // presence defaults to on.
                    _isTWSPresence = GetParameterValue("IsTWSPresence").ToLower() == "true";
                }
                return _isTWSPresence;
            }
            set
            {
                _isTWSPresence = value;
                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsTWSPresence");
                if (param != null)
                {
                    param.Value = value.ToString();
                    saveMiniParameter(param);
                    // The global presence update then runs on a thread-pool task that is not
                    // awaited, so the setter returns before presence is recomputed and an
                    // exception in that task does not reach this caller.
                    Task.Factory.StartNew(() => { CContextPO.Controllers.ContactsController.Command_UpdateGlobalPresence.Execute(null); });
                }
            }
        }
        public bool? IsCalendarPresence
        {
            get
            {
                if (!_isCalendarPresence.HasValue)
                {
                    _isCalendarPresence = GetParameterValue("IsCalendarPresence").ToLower() == "true";
                }
                return _isCalendarPresence;
            }
            set
            {
                _isCalendarPresence = value;
                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsCalendarPresence");
                if (param != null)
                {
                    param.Value = value.ToString();
                    saveMiniParameter(param);
                    // Same save-then-refresh sequence as IsTWSPresence.
                    Task.Factory.StartNew(() => { CContextPO.Controllers.ContactsController.Command_UpdateGlobalPresence.Execute(null); });
                }
            }
        }
        public bool? IsTelephonyPresence
        {
            get
            {
                if (!_isTelephonyPresence.HasValue)
                {
                    _isTelephonyPresence = GetParameterValue("IsTelephonyPresence").ToLower() == "true";
                }
                return _isTelephonyPresence;
            }
            set
            {
                _isTelephonyPresence = value;
                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsTelephonyPresence");
                if (param != null)
                {
                    param.Value = value.ToString();
                    saveMiniParameter(param);
                    // Same save-then-refresh sequence as IsTWSPresence.
                    Task.Factory.StartNew(() => { CContextPO.Controllers.ContactsController.Command_UpdateGlobalPresence.Execute(null); });
                }
            }
        }

        public string DisplayContactInCall
        {
            get
            {
                // An empty code is reported as "LF" and stored in the field, but the individual
                // Display flags are not changed to match it.
                if (string.IsNullOrEmpty(_displayContactInCall))
                {
                    _displayContactInCall = "LF";
                }
                return _displayContactInCall;
            }
            set
            {
                _displayContactInCall = value;
                // Assigning the code directly does not update the four Display flags and does not
                // save anything; only setDisplayContactInCall persists the code.
                OnPropertyChanged("DisplayContactInCall");
            }
        }

        public bool DisplayLastname
        {
            get { return _isDisplayLastname; }
            set
            {
                _isDisplayLastname = value;
                OnPropertyChanged("DisplayLastname");
                // Each flag change rebuilds the whole code from all six flags and saves it.
                // Example: turning on last name while first name is already on stores "LF".
                setDisplayContactInCall();
            }
        }
        public bool DisplayFirstname
        {
            get { return _isDisplayFirstname; }
            set
            {
                _isDisplayFirstname = value;
                OnPropertyChanged("DisplayFirstname");
                setDisplayContactInCall();
            }
        }
        public bool DisplayCompany
        {
            get { return _isDisplayCompany; }
            set
            {
                _isDisplayCompany = value;
                OnPropertyChanged("DisplayCompany");
                setDisplayContactInCall();
            }
        }
        public bool DisplayNumber
        {
            get { return _isDisplayNumber; }
            set
            {
                _isDisplayNumber = value;
                OnPropertyChanged("DisplayNumber");
                setDisplayContactInCall();
            }
        }

        public CCultureParameter Culture
        {
            get
            {
                // Created empty on first access so SetCulture can assign into it without a null
                // check.
                if (_culture == null)
                {
                    _culture = new CCultureParameter();
                }
                return _culture;
            }
            set { _culture = value; }
        }

        public CMiniParameter[] ParamsTWSCAL
        {
            get
            {
                // The filter runs only once. An empty result is cached as well, because only null
                // triggers a reload. Accessing this before CDataUtils.UserProfile is loaded
                // throws.
                if (_paramsTWSCAL == null)
                    _paramsTWSCAL = CDataUtils.UserProfile.Parameters.Where(u => u.Application == "TWS-CAL").ToArray();

                return _paramsTWSCAL;
            }
            set { _paramsTWSCAL = value; }
        }

        public CMiniParameter[] ParamsTWSPHP
        {
            get
            {
                if (_paramsTWSPHP == null)
                    _paramsTWSPHP = CDataUtils.UserProfile.Parameters.Where(u => u.Application == "TWS-PHP").ToArray();

                return _paramsTWSPHP;
            }
            set { _paramsTWSPHP = value; }
        }

        public CMiniParameter[] ParamsTWSMSR
        {
            get
            {
                if (_paramsTWSMSR == null)
                    _paramsTWSMSR = CDataUtils.UserProfile.Parameters.Where(u => u.Application == "TWS-MSR").ToArray();

                return _paramsTWSMSR;
            }
            set { _paramsTWSMSR = value; }
        }

        public CMiniParameter[] ParamsTWSSMT
        {
            get
            {
                // TWS-SMT is also the fallback slice that GetParameterValue searches for any name
                // still lacking a value.
                if (_paramsTWSSMT == null)
                    _paramsTWSSMT = CDataUtils.UserProfile.Parameters.Where(u => u.Application == "TWS-SMT").ToArray();

                return _paramsTWSSMT;
            }
            set { _paramsTWSSMT = value; }
        }

        public bool? IsLastNameFirst
        {
            get
            {
                if (!_isLastNameFirst.HasValue)
                {
                    // Read from the TWS-CAL slice with a default of true. The setter below only
                    // changes this session's value and neither saves nor raises PropertyChanged.
                    _isLastNameFirst = GetParameterValue("IsLastNameFirst").ToLower() == "true";
                }
                return _isLastNameFirst;
            }
            set { _isLastNameFirst = value; }
        }

        public double Scale
        {
            get { return CConfig.Instance.Scale; }
            set
            {
                // Scale lives in the local configuration, not in the user profile, and the
                // configuration is saved before bindings are notified.
                CConfig.Instance.Scale = value;
                CConfig.Instance.Save();
                OnPropertyChanged("Scale");
            }
        }

        public string HeldEffect
        {
            get
            {
                // An empty stored value and a missing parameter both yield "trimming", which is
                // cached here but not saved.
                if (string.IsNullOrEmpty(_heldEffect))
                {
                    _heldEffect = GetParameterValue("HeldEffect");
                    if (string.IsNullOrEmpty(_heldEffect))
                    {
                        _heldEffect = "trimming";
                    }
                }
                return _heldEffect;
            }
            set
            {
                _heldEffect = value;
                OnPropertyChanged("HeldEffect");
                // Unlike the flag setters, a missing parameter is created so the value is always
                // sent. The new object is not added to the TWS-SMT cache, so each later set
                // creates another one.
                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "HeldEffect");
                if (param == null)
                {
                    param = new CMiniParameter
                    {
                        Application = "TWS-SMT",
                        Category = "Display",
                        Name = "HeldEffect"
                    };
                }
                param.Value = _heldEffect;
                saveMiniParameter(param);
            }
        }

        public SolidColorBrush VipColor
        {
            get
            {
                try
                {
                    // GetParameterValue is called twice, once to test and once to convert. A null
                    // result, meaning no stored color, leaves the brush unset.
                    if (_vipColor == null && !string.IsNullOrEmpty(GetParameterValue("VipColor")))
                    {
                        _vipColor = new SolidColorBrush(CUtils.ConvertStringToColor(GetParameterValue("VipColor")));
                    }

                    // Without a stored color, a new default brush is built and returned on each
                    // read, and it is not cached in the field.
                    if (_vipColor == null)
                        return new SolidColorBrush(CUtils.ConvertStringToColor("#ffff350f"));
                }
                catch (Exception ex)
                {
                    // On a conversion error the exception is logged and the field, possibly still
                    // null, is returned.
                    CLogger.Error(ex);
                }

                return _vipColor;
            }
            set
            {
                _vipColor = value;
                OnPropertyChanged("VipColor");
                var param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "VipColor");
                if (param == null)
                {
                    param = new CMiniParameter()
                    {
                        Application = "TWS-CAL",
                        Category = "Display",
                        Name = "VipColor"
                    };
                }
                // The brush is stored as its text form from SolidColorBrush.ToString, an ARGB hex
                // string such as "#FFFF350F" for the default color.
                param.Value = _vipColor.ToString();
                saveMiniParameter(param);
            }
        }

        public bool AuthorizeRC
        {
            // AuthorizeRC is loaded at construction, but its setter only notifies and never saves.
            get { return _authorizeRC; }
            set
            {
                _authorizeRC = value;
                OnPropertyChanged("AuthorizeRC");
            }
        }

        public bool IsDisplayRCOnAnswerCall
        {
            get { return _isDisplayRCOnAnswerCall; }
            set
            {
                _isDisplayRCOnAnswerCall = value;
                OnPropertyChanged("IsDisplayRCOnAnswerCall");
                // Every set, including those made by initRCPreferences during construction, sends
                // the value to the server as "True" or "False" under the RC category.
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsDisplayRCOnAnswerCall",
                    Value = _isDisplayRCOnAnswerCall.ToString()
                });
            }
        }

        public bool IsActivateRCOnAnswerCall
        {
            get { return _isActivateRCOnAnswerCall; }
            set
            {
                _isActivateRCOnAnswerCall = value;
                OnPropertyChanged("IsActivateRCOnAnswerCall");
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsActivateRCOnAnswerCall",
                    Value = _isActivateRCOnAnswerCall.ToString()
                });
            }
        }

        public bool IsDisplayRCOnDragAndDrop
        {
            get { return _isDisplayRCOnDragAndDrop; }
            set
            {
                _isDisplayRCOnDragAndDrop = value;
                OnPropertyChanged("IsDisplayRCOnDragAndDrop");
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsDisplayRCOnDragAndDrop",
                    Value = _isDisplayRCOnDragAndDrop.ToString()
                });
            }
        }
        public bool IsActivateRCOnDragAndDrop
        {
            get { return _isActivateRCOnDragAndDrop; }
            set
            {
                _isActivateRCOnDragAndDrop = value;
                OnPropertyChanged("IsActivateRCOnDragAndDrop");
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsActivateRCOnDragAndDrop",
                    Value = _isActivateRCOnDragAndDrop.ToString()
                });
            }
        }
        public bool IsDisplayRCOnOutgoingCall
        {
            get { return _isDisplayRCOnOutgoingCall; }
            set
            {
                _isDisplayRCOnOutgoingCall = value;
                OnPropertyChanged("IsDisplayRCOnOutgoingCall");
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsDisplayRCOnOutgoingCall",
                    Value = _isDisplayRCOnOutgoingCall.ToString()
                });
            }
        }
        public bool IsActivateRCOnOutgoingCall
        {
            get { return _isActivateRCOnOutgoingCall; }
            set
            {
                _isActivateRCOnOutgoingCall = value;
                OnPropertyChanged("IsActivateRCOnOutgoingCall");
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "RC",
                    Name = "IsActivateRCOnOutgoingCall",
                    Value = _isActivateRCOnOutgoingCall.ToString()
                });
            }
        }
        /// <summary>
        /// Alerter settings are written straight into CConfig.Instance.AlerterParameter, and unlike
        /// Scale, nothing in these setters calls CConfig.Instance.Save.
        /// </summary>
        public bool DisplayAlerter
        {
            get { return CConfig.Instance.AlerterParameter.DisplayAlerter; }
            set
            {
                CConfig.Instance.AlerterParameter.DisplayAlerter = value;
                OnPropertyChanged("DisplayAlerter");
            }
        }

        public bool DisplayAlerterForCallQueues
        {
            get { return CConfig.Instance.AlerterParameter.DisplayAlerterForCallQueues; }
            set
            {
                CConfig.Instance.AlerterParameter.DisplayAlerterForCallQueues = value;
                OnPropertyChanged("DisplayAlerterForCallQueues");
            }
        }

        public bool ShowAlerterForCallQueuesWhenInactivePO
        {
            get { return CConfig.Instance.AlerterParameter.ShowAlerterForCallQueuesWhenInactivePO; }
            set
            {
                CConfig.Instance.AlerterParameter.ShowAlerterForCallQueuesWhenInactivePO = value;
                OnPropertyChanged("ShowAlerterForCallQueuesWhenInactivePO");
            }
        }

        /// <summary>
        /// The position is stored as a plain int; this class applies no range check to it.
        /// </summary>
        public int AlerterScreenPosition
        {
            get { return CConfig.Instance.AlerterParameter.AlerterScreenPosition; }
            set
            {
                CConfig.Instance.AlerterParameter.AlerterScreenPosition = value;
                OnPropertyChanged("AlerterScreenPosition");
            }
        }
        
        public bool PlaySoundAlertOnIncomingCallInCallQueue
        {
            get { return CConfig.Instance.AlerterParameter.PlaySoundAlertOnIncomingCallInCallQueue; }
            set
            {
                CConfig.Instance.AlerterParameter.PlaySoundAlertOnIncomingCallInCallQueue = value;
                OnPropertyChanged("PlaySoundAlertOnIncomingCallInCallQueue");
            }
        }

        /// <summary>
        /// Counts calls to GetParameter&lt;T&gt; for its Info log line; because of the
        /// post-increment, the first call logs 0.
        /// </summary>
        private int _getParameterCallCount = 0;

        #region Command_ResetMonitor

        /// <summary>
        /// Built in initCommands; stays null if building the command fails.
        /// </summary>
        public DelegateCommand Command_ResetMonitor { get; private set; }

        #endregion

        #region Commands Handlers

        /// <summary>
        /// Clears the local call list first, then asks the server to reset monitoring of the
        /// profile's first device; the web call's result is not waited on here. An empty device
        /// list makes the index throw, which is only logged.
        /// </summary>
        private void onResetMonitor()
        {
            try
            {
                CContextPO.Controllers.CallEventController.ClearCallsCollection();
                CWebServicesManager.Instance.ToolKit.Client.TWS_WebResetDeviceMonitorAsync(CDataUtils.Token, CDataUtils.UserProfile.User.Devices[0].Number);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local first keeps a concurrent unsubscribe from making it
            // null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Wraps one parameter in a one-element array for the web call. A negative return counts as
        /// failure but is only logged at Info level, and exceptions are logged too, so callers
        /// never learn whether the save worked. Callers that took the parameter from a cache have
        /// already changed its Value, so the cache shows the new value even if the save failed.
        /// </summary>
        private void saveMiniParameter(CMiniParameter cmp)
        {
            try
            {
                var param = new List<CMiniParameter>();
                param.Add(cmp);
                if (CWebServicesManager.Instance.User.Client.TWS_SetParametersForUser(CDataUtils.Token, param.ToArray()) < 0)
                {
                    CLogger.Info("Can't save Mini Parameter");
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Defaults used when queue 1's combined parameter is missing or empty: time 15 and color
        /// Gold. A new object is returned on each call, so callers can modify it freely.
        /// </summary>
        private CPhoneQueueColor defaultTimeColorQueueSupervision1()
        {
            return new CPhoneQueueColor
            {
                ParameterName = "TimeColorQueueSupervision1",
                Time = 15,
                Color = "Gold"
            };
        }
        /// <summary>
        /// Defaults for queue 2: time 30 and color Red.
        /// </summary>
        private CPhoneQueueColor defaultTimeColorQueueSupervision2()
        {
            return new CPhoneQueueColor
            {
                ParameterName = "TimeColorQueueSupervision2",
                Time = 30,
                Color = "Red"
            };
        }

        /// <summary>
        /// Each character found in the stored code turns on one flag, in any order and with repeats
        /// ignored; flags for absent characters keep their false default. The match is
        /// case-sensitive. Example: "FN2" turns on first name, number and the custom two-line
        /// option. A null code makes the first Contains throw, which is logged and leaves every
        /// flag false.
        /// </summary>
        private void initDisplayContactInCall()
        {
            try
            {
                _displayContactInCall = GetParameterValue("DisplayContactInCall");
                if (_displayContactInCall.Contains("L"))
                {
                    _isDisplayLastname = true;
                    OnPropertyChanged("DisplayLastname");
                }
                if (_displayContactInCall.Contains("F"))
                {
                    _isDisplayFirstname = true;
                    OnPropertyChanged("DisplayFirstname");
                }
                if (_displayContactInCall.Contains("C"))
                {
                    _isDisplayCompany = true;
                    OnPropertyChanged("DisplayCompany");
                }
                if (_displayContactInCall.Contains("N"))
                {
                    _isDisplayNumber = true;
                    OnPropertyChanged("DisplayNumber");
                }
                if (_displayContactInCall.Contains("1"))
                {
                    _displayCustomOneLine = true;
                }
                if (_displayContactInCall.Contains("2"))
                {
                    _displayCustomTwoLine = true;
                }
                OnPropertyChanged("DisplayContactInCall");
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds the code in the fixed order L, F, C, N, 1, 2 and saves it. Example: last name
        /// and number plus the one-line option give "LN1". With every flag off an empty string is
        /// saved, which the DisplayContactInCall getter then reports as "LF". No PropertyChanged is
        /// raised for DisplayContactInCall here.
        /// </summary>
        private void setDisplayContactInCall()
        {
            try
            {
                _displayContactInCall = string.Empty;

                if (_isDisplayLastname)
                {
                    _displayContactInCall += "L";
                }
                if (_isDisplayFirstname)
                {
                    _displayContactInCall += "F";
                }
                if (_isDisplayCompany)
                {
                    _displayContactInCall += "C";
                }
                if (_isDisplayNumber)
                {
                    _displayContactInCall += "N";
                }
                if (_displayCustomOneLine)
                {
                    _displayContactInCall += "1";
                }
                if (_displayCustomTwoLine)
                {
                    _displayContactInCall += "2";
                }
                SetParameter(new CMiniParameter
                {
                    Application = "TWS-SMT",
                    Category = "Display",
                    Name = "DisplayContactInCall",
                    Value = _displayContactInCall
                });
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Only the first four values are guarded against an empty stored value, so they keep their
        /// field defaults; the last three turn a missing value into false. Every assignment except
        /// AuthorizeRC goes through a setter that saves the value again. A null from
        /// GetParameterValue would make ToLower throw and skip the remaining reads, leaving their
        /// defaults.
        /// </summary>
        private void initRCPreferences()
        {
            try
            {
                string authorizeRCValue = GetParameterValue("AuthorizeRC");
                if (!string.IsNullOrEmpty(authorizeRCValue))
                {
                    AuthorizeRC = authorizeRCValue.ToLower() == "true";
                }

                string isDisplayRCValue = GetParameterValue("IsDisplayRCOnAnswerCall").ToLower();
                if (!string.IsNullOrEmpty(isDisplayRCValue))
                {
                    IsDisplayRCOnAnswerCall = isDisplayRCValue == "true";
                }

                string isActivateRCValue = GetParameterValue("IsActivateRCOnAnswerCall").ToLower();
                if (!string.IsNullOrEmpty(isActivateRCValue))
                {
                    IsActivateRCOnAnswerCall = isActivateRCValue == "true";
                }

                // This value is looked up twice, once for the empty test and once for the
                // comparison.
                if (!string.IsNullOrEmpty(GetParameterValue("IsDisplayRCOnDragAndDrop").ToLower()))
                {
                    IsDisplayRCOnDragAndDrop = GetParameterValue("IsDisplayRCOnDragAndDrop").ToLower() == "true";
                }
                // No empty check here, so a missing value becomes false and is then saved as
                // "False".
                IsActivateRCOnDragAndDrop = GetParameterValue("IsActivateRCOnDragAndDrop").ToLower() == "true";

                IsDisplayRCOnOutgoingCall = GetParameterValue("IsDisplayRCOnOutgoingCall").ToLower() == "true";
                IsActivateRCOnOutgoingCall = GetParameterValue("IsActivateRCOnOutgoingCall").ToLower() == "true";
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private void initCommands()
        {
            try
            {
                // Only the execute action is passed to the command.
                Command_ResetMonitor = new DelegateCommand(onResetMonitor);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Applies a culture in this order: the local culture object, the UI localization
        /// dictionary, the server, the in-memory profile, and finally LocalizeEvent. No exception
        /// is caught, so an unknown culture id makes CultureInfo.GetCultureInfo throw after
        /// Culture.Culture is set, skipping the server update, the profile change and the event.
        /// </summary>
        public void SetCulture(Culture culture)
        {
            Culture.Culture = culture;
            LocalizeDictionary.Instance.Culture = CultureInfo.GetCultureInfo(culture.CultureId);
            CWebServicesManager.Instance.User.Client.TWS_SetUserCulture(CDataUtils.Token, culture.CultureId);
            CDataUtils.UserProfile.User.UserInfos.Culture = culture.CultureId;
            if (LocalizeEvent != null)
            {
                LocalizeEvent(null, null);
            }
        }

        /// <summary>
        /// Saves to TWS-CAL, creating the parameter if it is missing, then caches the color so
        /// GetParameterValue("DeliveredCallColor") returns it without searching. The cache is set
        /// even when the save failed, because saveMiniParameter swallows errors.
        /// </summary>
        public void SetDeliveredSupervisionColor(string color)
        {
            CMiniParameter param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "DeliveredCallColor");
            if (param == null)
            {
                param = new CMiniParameter()
                {
                    Application = "TWS-CAL",
                    Category = "Display",
                    Name = "DeliveredCallColor"
                };
            }
            param.Value = color;
            saveMiniParameter(param);
            _colorSupervision = color;
        }
        /// <summary>
        /// Queue 1's time and color share one JSON parameter, so this reads the stored object,
        /// changes only Time and writes the whole object back, keeping the color. Example: stored
        /// time 15 with Gold and input "20" save time 20 with Gold and set TimeQueue1 to "20".
        /// </summary>
        public void SetTimeQueue1(string time1)
        {
            try
            {
                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision1");
                if (param == null)
                {
                    param = new CMiniParameter
                    {
                        Application = "TWS-PHP",
                        Category = "Theme",
                        Name = "TimeColorQueueSupervision1"
                    };
                    // A newly created parameter is appended to the TWS-PHP cache so that later
                    // getters and setters find it.
                    ParamsTWSPHP = ParamsTWSPHP.Concat(new[] { param }).ToArray();
                }
                CPhoneQueueColor queueColor;
                if (string.IsNullOrEmpty(param.Value))
                {
                    queueColor = defaultTimeColorQueueSupervision1();
                }
                else
                {
                    queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                }
                if (string.IsNullOrEmpty(time1))
                {
                    // Empty input stores 0 but sets TimeQueue1 to an empty string, so the next
                    // TimeQueue1 read reloads from the parameter and returns "0".
                    queueColor.Time = 0;
                }
                else
                {
                    // Non-numeric input makes int.Parse throw before param.Value changes, so
                    // nothing is saved and TimeQueue1 keeps its old value; the error is only
                    // logged.
                    queueColor.Time = int.Parse(time1);
                }
                param.Value = CUtils.JsonSerialize(queueColor);
                saveMiniParameter(param);

                TimeQueue1 = time1;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// Same read-modify-write as SetTimeQueue1, for queue 2, starting from the 30 and Red
        /// defaults when nothing is stored.
        /// </summary>
        public void SetTimeQueue2(string time2)
        {
            try
            {
                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision2");
                if (param == null)
                {
                    param = new CMiniParameter
                    {
                        Application = "TWS-PHP",
                        Category = "Theme",
                        Name = "TimeColorQueueSupervision2"
                    };
                    ParamsTWSPHP = ParamsTWSPHP.Concat(new[] { param }).ToArray();
                }
                CPhoneQueueColor queueColor;
                if (string.IsNullOrEmpty(param.Value))
                {
                    queueColor = defaultTimeColorQueueSupervision2();
                }
                else
                {
                    queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                }
                if (string.IsNullOrEmpty(time2))
                {
                    queueColor.Time = 0;
                }
                else
                {
                    queueColor.Time = int.Parse(time2);
                }
                param.Value = CUtils.JsonSerialize(queueColor);
                saveMiniParameter(param);

                TimeQueue2 = time2;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Changes only the Color of queue 1's shared JSON parameter and keeps its Time. The color
        /// text is stored as given, even when it is empty.
        /// </summary>
        public void SetTimeQueueColor1(string color1)
        {
            try
            {
                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision1");
                if (param == null)
                {
                    param = new CMiniParameter
                    {
                        Application = "TWS-PHP",
                        Category = "Theme",
                        Name = "TimeColorQueueSupervision1"
                    };
                    ParamsTWSPHP = ParamsTWSPHP.Concat(new[] { param }).ToArray();
                }
                CPhoneQueueColor queueColor;
                if (string.IsNullOrEmpty(param.Value))
                {
                    queueColor = defaultTimeColorQueueSupervision1();
                }
                else
                {
                    queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                }
                queueColor.Color = color1;
                param.Value = CUtils.JsonSerialize(queueColor);
                saveMiniParameter(param);

                // An empty color leaves the cache empty, so the next ColorQueue1 read reloads the
                // color from the parameter.
                ColorQueue1 = color1;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
        /// <summary>
        /// Queue 2 counterpart of SetTimeQueueColor1, keeping queue 2's stored Time.
        /// </summary>
        public void SetTimeQueueColor2(string color2)
        {
            try
            {
                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision2");
                if (param == null)
                {
                    param = new CMiniParameter
                    {
                        Application = "TWS-PHP",
                        Category = "Theme",
                        Name = "TimeColorQueueSupervision2"
                    };
                    ParamsTWSPHP = ParamsTWSPHP.Concat(new[] { param }).ToArray();
                }
                CPhoneQueueColor queueColor;
                if (string.IsNullOrEmpty(param.Value))
                {
                    queueColor = defaultTimeColorQueueSupervision2();
                }
                else
                {
                    queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                }
                queueColor.Color = color2;
                param.Value = CUtils.JsonSerialize(queueColor);
                saveMiniParameter(param);

                ColorQueue2 = color2;
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Resolves a parameter name to text. Named cases check a backing field first, then their
        /// application slice, then a default. Names without a case, and cases that end empty, fall
        /// back to the TWS-SMT parameter of the same name. Any exception is logged and yields an
        /// empty string.
        /// </summary>
        public string GetParameterValue(string ParameterName)
        {
            string parameterValue = string.Empty;
            try
            {
                // Every lookup is logged, including the repeated ones triggered by getters.
                CLogger.Info("ParameterName : " + ParameterName);
                parameterValue = "";
                switch (ParameterName)
                {
                    case "TimeColorQueueSupervision1":
                        {
                            if (!string.IsNullOrEmpty(_colorQueue1))
                            {
                                parameterValue = _colorQueue1;
                            }
                            else
                            {
                                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision1");
                                CPhoneQueueColor queueColor;
                                if (param == null || string.IsNullOrEmpty(param.Value))
                                {
                                    queueColor = defaultTimeColorQueueSupervision1();
                                }
                                else
                                {
                                    // Unlike queue 2, a deserialization exception here is not
                                    // caught locally; it reaches the outer catch, which returns an
                                    // empty string and leaves ColorQueue1 unset.
                                    queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                                }

                                if (queueColor == null)
                                {
                                    // A null deserialization result falls back to Gold.
                                    parameterValue = "Gold";
                                }
                                else
                                {
                                    parameterValue = queueColor.Color;
                                }
                                // Assigning through the property caches the color and raises
                                // PropertyChanged; this is how the ColorQueue1 getter gets its
                                // value.
                                ColorQueue1 = parameterValue;
                            }
                        }
                        break;
                    case "TimeColorQueueSupervision2":
                        {
                            if (!string.IsNullOrEmpty(_colorQueue2))
                            {
                                parameterValue = _colorQueue2;
                            }
                            else
                            {
                                var param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision2");
                                CPhoneQueueColor queueColor = null;
                                if (param == null || string.IsNullOrEmpty(param.Value))
                                {
                                    queueColor = defaultTimeColorQueueSupervision2();
                                }
                                else
                                {
                                    // A failed deserialization is swallowed here, so queueColor
                                    // stays null and the default "Red" is used.
                                    try
                                    {
                                        queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (queueColor == null)
                                {
                                    parameterValue = "Red";
                                }
                                else
                                {
                                    parameterValue = queueColor.Color;
                                }
                                ColorQueue2 = parameterValue;
                            }
                        }
                        break;
                    case "TimeQueue1":
                        {
                            if (!string.IsNullOrEmpty(_timeQueue1))
                            {
                                parameterValue = _timeQueue1;
                            }
                            else
                            {
                                CMiniParameter param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision1");

                                CPhoneQueueColor queueColor = null;
                                // The else-if test is met whenever a stored value exists, since
                                // queueColor was just set to null. Missing or unreadable data ends
                                // as "15"; otherwise the stored Time becomes text, for example 20
                                // gives "20".
                                if (param == null || string.IsNullOrEmpty(param.Value))
                                {
                                    queueColor = defaultTimeColorQueueSupervision1();
                                }
                                else if (queueColor == null)
                                {
                                    try
                                    {
                                        queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (queueColor == null)
                                {
                                    parameterValue = "15";
                                }
                                else
                                {
                                    parameterValue = queueColor.Time.ToString();
                                }
                                // Assigning through the property caches the text and raises
                                // PropertyChanged, which is what the TimeQueue1 getter relies on.
                                TimeQueue1 = parameterValue;
                            }
                        }
                        break;
                    case "TimeQueue2":
                        {
                            if (!string.IsNullOrEmpty(_timeQueue2))
                            {
                                parameterValue = _timeQueue2;
                            }
                            else
                            {
                                CMiniParameter param = ParamsTWSPHP.FirstOrDefault(u => u.Name == "TimeColorQueueSupervision2");

                                CPhoneQueueColor queueColor = null;
                                // Same logic as TimeQueue1, with "30" as the default.
                                if (param == null || string.IsNullOrEmpty(param.Value))
                                {
                                    queueColor = defaultTimeColorQueueSupervision2();
                                }
                                else if (queueColor == null)
                                {
                                    try
                                    {
                                        queueColor = CUtils.ParameterDeserialize<CPhoneQueueColor>(param.Value);
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (queueColor == null)
                                {
                                    parameterValue = "30";
                                }
                                else
                                {
                                    parameterValue = queueColor.Time.ToString();
                                }
                                TimeQueue2 = parameterValue;
                            }
                        }
                        break;
                    case "DeliveredCallColor":
                        {
                            if (!string.IsNullOrEmpty(_colorSupervision))
                            {
                                parameterValue = _colorSupervision;
                            }
                            else
                            {
                                var param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "DeliveredCallColor");
                                // Stored text is returned as it is; when there is none, the fixed
                                // default "#FFFFD700" is used.
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    parameterValue = "#FFFFD700";
                                }
                            }
                        }
                        break;
                    case "Culture":
                        // Underscores become hyphens, for example "fr_FR" becomes "fr-FR". Without
                        // a loaded profile the value stays empty before the replace.
                        if (CDataUtils.UserProfile != null)
                        {
                            parameterValue = CDataUtils.UserProfile.User.UserInfos.Culture;
                        }
                        parameterValue = parameterValue.Replace("_", "-");
                        break;

                    case "IsOverrideRule":
                        {
                            if (_isOverrideRule.HasValue)
                            {
                                // A cached nullable bool prints as "True" or "False"; the getters
                                // lower-case it before comparing.
                                parameterValue = _isOverrideRule.ToString();
                            }
                            else
                            {
                                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsOverrideRule");
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    parameterValue = "false";
                                }
                            }
                        }
                        break;

                    // No cache field is checked, so each call searches the TWS-MSR slice. An empty
                    // result still goes on to the TWS-SMT fallback below.
                    case "BYPASSFORWARDCODE":
                        var paramByPassForwardCode = ParamsTWSMSR.FirstOrDefault(u => u.Name == "BYPASSFORWARDCODE");
                        if (paramByPassForwardCode != null && !string.IsNullOrEmpty(paramByPassForwardCode.Value.ToString()))
                        {
                            parameterValue = paramByPassForwardCode.Value.ToString();
                        }
                        else
                        {
                            parameterValue = string.Empty;
                        }
                        break;

                    case "IsTWSPresence":
                        {
                            if (_isTWSPresence.HasValue)
                            {
                                parameterValue = _isTWSPresence.ToString();
                            }
                            else
                            {
                                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsTWSPresence");
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    // Presence flags default to "true" when nothing is stored.
                                    parameterValue = "true";
                                }
                            }
                        }
                        break;
                    case "IsTelephonyPresence":
                        {
                            if (_isTelephonyPresence.HasValue)
                            {
                                parameterValue = _isTelephonyPresence.ToString();
                            }
                            else
                            {
                                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsTelephonyPresence");
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    parameterValue = "true";
                                }
                            }
                        }
                        break;
                    case "IsCalendarPresence":
                        {
                            if (_isCalendarPresence.HasValue)
                            {
                                parameterValue = _isCalendarPresence.ToString();
                            }
                            else
                            {
                                var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == "IsCalendarPresence");
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    parameterValue = "true";
                                }
                            }
                        }
                        break;

                    case "IsLastNameFirst":
                        {
                            if (_isLastNameFirst.HasValue)
                            {
                                parameterValue = _isLastNameFirst.ToString();
                            }
                            else
                            {
                                // IsLastNameFirst is read from the TWS-CAL slice, not from
                                // TWS-SMT.
                                var param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "IsLastNameFirst");
                                if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                                {
                                    parameterValue = param.Value.ToString();
                                }
                                else
                                {
                                    parameterValue = "true";
                                }
                            }
                        }
                        break;

                    case "VipColor":
                        {
                            var param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "VipColor");
                            if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                            {
                                parameterValue = param.Value;
                            }
                            else
                            {
                                // VipColor and ActiveXmlEventTrace use null for "absent". The
                                // fallback below keeps it null when TWS-SMT has no such name, so
                                // callers of these names can get null back.
                                parameterValue = null;
                            }
                        }
                        break;
                    case "ActiveXmlEventTrace":
                        {
                            var param = ParamsTWSCAL.FirstOrDefault(u => u.Name == "ActiveXmlEventTrace");
                            if (param != null && !string.IsNullOrEmpty(param.Value.ToString()))
                            {
                                parameterValue = param.Value;
                            }
                            else
                            {
                                parameterValue = null;
                            }
                        }
                        break;
                }
                // Applies to every name. Names without a case, such as HeldEffect or
                // DisplayContactInCall, are resolved only here. A value found in TWS-SMT replaces
                // an empty result, and it may itself be null when that parameter's Value is null.
                if (string.IsNullOrEmpty(parameterValue))
                {
                    var param = ParamsTWSSMT.FirstOrDefault(u => u.Name == ParameterName);
                    if (param != null)
                    {
                        parameterValue = param.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the empty result does not show whether the name
                // was missing or the lookup failed.
                CLogger.Error("PreferenceController -> GetParameterValue -> ERROR : " + ex.Message);
                parameterValue = "";
            }
            return parameterValue;
        }

        public CMiniParameter GetParameter(string parameterName)
        {
            try
            {
                // Searches the whole profile list regardless of application, with no cache, and
                // returns the first match; a name used by two applications resolves to whichever
                // comes first.
                return CDataUtils.UserProfile.Parameters.FirstOrDefault(u => u.Name == parameterName);
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Converts the raw text by target type: bool and int through TryParse, so unparsable text
        /// gives false or 0; string as stored; any other type through XML deserialization. A
        /// missing parameter or any exception gives default(T).
        /// </summary>
        public T GetParameter<T>(string parameterName)
        {
            try
            {
                CLogger.Info("nombre d'appels de ce getparameter = " + _getParameterCallCount++);
                var param = GetParameter(parameterName);
                if (param != null)
                {
                    if (typeof(T) == typeof(bool))
                    {
                        bool tempBool;
                        bool.TryParse(param.Value, out tempBool);
                        return (T)(object)tempBool;
                    }

                    if (typeof(T) == typeof(string))
                    {
                        return (T)(object)param.Value;
                    }

                    if (typeof(T) == typeof(int))
                    {
                        int tempInt;
                        int.TryParse(param.Value, out tempInt);
                        return (T)(object)tempInt;
                    }

                    if (!string.IsNullOrWhiteSpace(param.Value))
                    {
                        // If deserialization yields null, the raw string is cast to T. That works
                        // only when T can hold a string; otherwise the cast throws and the catch
                        // returns default(T).
                        var desObj = CUtils.XmlDeserialize<T>(param.Value);
                        if (desObj == null)
                        {
                            desObj = (T)(object)param.Value;
                        }
                        return desObj;
                    }
                    else
                    {
                        // Blank text yields a new T from its parameterless constructor; a type
                        // without one throws, and the result is default(T).
                        return Activator.CreateInstance<T>();
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return default(T);
        }

        /// <summary>
        /// A null parameter is ignored; anything else is saved at once, without updating any cached
        /// array.
        /// </summary>
        public void SetParameter(CMiniParameter parameter)
        {
            try
            {
                if (parameter != null)
                {
                    saveMiniParameter(parameter);
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        /// <summary>
        /// Only the digits 1 and 2 in the input matter, and the name, company and number flags keep
        /// their current values. Example: "L2" turns the one-line option off and the two-line
        /// option on, then the full code is rebuilt and saved. Null input throws inside the try and
        /// is only logged.
        /// </summary>
        public void SetCustomDisplay(string customDisplayValue)
        {
            try
            {
                _displayCustomOneLine = customDisplayValue.Contains("1");
                _displayCustomTwoLine = customDisplayValue.Contains("2");
                setDisplayContactInCall();
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }
    }
}
