/*
 * Presents one call connection to WPF bindings: it extends CGenericConnection and raises
 * PropertyChanged so the view refreshes. Most display values are computed each time they are read,
 * from the m_Users array, the DisplayContactInCall flag string, the connection state and
 * direction, and the forwarded or redirected user. getUserNamebyCallEvent builds the caller and
 * callee label through getContactDisplayByGenericUser, then adds a localized diverted-by suffix.
 * Refresh re-raises UserName and rebuilds UserFullName once a matching contact is known. Several
 * getters read DisplayContactInCall and m_Users[0] without checks, so both need to be set before
 * bindings read them.
 */
using System.Windows;
using Telvirex.TWS.GenericClass;
using System;
using System.Linq;
using System.Windows.Media;
using TWS_Constants;
using DorsaLix;
using TWS_Logger;
using TWS_Models.Contact;
using System.ComponentModel;
using WPFLocalizeExtension.Engine;

namespace TWS_Models
{
    public class CCallEventBinding : CGenericConnection, ICallBinding, INotifyPropertyChanged
    {
        /// <summary>
        /// Only logs to the console; all call state comes from the base class and from setters
        /// called later.
        /// </summary>
        public CCallEventBinding()
        {
            Console.WriteLine("CCallEventBinding - Constructor");
        }

         /// <summary>
         /// Finalizer that only logs to the console when the object is collected.
         /// </summary>
         ~CCallEventBinding()
        {
            Console.WriteLine("CCallEventBinding - Destructor");
        }

        private string _userFullName = "";
        private TextWrapping _usernameWrap = TextWrapping.Wrap;
        private TextWrapping _customsWrap = TextWrapping.NoWrap;
        private string _timer = "00:00";
        /// <summary>
        /// Flag string read with Contains: "F", "L", "C" and "N" pick the name parts, and "1" or
        /// "2" turn on the custom-info line, with "2" also swapping the wrap modes.
        /// </summary>
        private string _displayContactInCall;
        private bool _isDoubleCall;
        private string _vipInfo = string.Empty;
        private bool _isVip;
        private Brush _vipBrush = Brushes.Red;
        private bool _isLastNameFirst;

        /// <summary>
        /// Raises change only for itself; UserName, CustomsInfo and the wrap properties that depend
        /// on it are not re-notified here.
        /// </summary>
        public string DisplayContactInCall
        {
            get { return _displayContactInCall; }
            set { _displayContactInCall = value; OnPropertyChanged("DisplayContactInCall"); }
        }

        /// <summary>
        /// Fixed at false; this binding type never stands for a queue entry.
        /// </summary>
        public bool IsQueue
        {
            get { return false; }
        }

        public string UserName
        {
            // Rebuilt on every read, with no caching, so a view sees new values only after
            // PropertyChanged("UserName") is raised, as Refresh does.
            get { return getUserNamebyCallEvent(); }
        }

        public string UserFullName
        {
            get { return _userFullName; }
            set { _userFullName = value; OnPropertyChanged("UserFullName"); }
        }

        public string CustomsInfo
        {
            get
            {
                // Needs DisplayContactInCall to be non-null and m_Users to hold at least one
                // element; with flags "FL2" this returns the first user's custom values, and with
                // "FL" it returns an empty string.
                return DisplayContactInCall.Contains("1") || DisplayContactInCall.Contains("2") ? getCustomByGenericUser(m_Users[0]) : string.Empty;
            }
        }

        public TextWrapping UsernameWrap
        {
            get
            {
                // With "2" in the flags the name stays on one line and the custom info wraps;
                // without it the reverse applies, as in CustomsWrap. The backing field only keeps
                // the last computed value.
                _usernameWrap = DisplayContactInCall.Contains("2") ? TextWrapping.NoWrap : TextWrapping.Wrap;
                return _usernameWrap;
            }
        }
        
        public TextWrapping CustomsWrap
        {
            get
            {
                _customsWrap = DisplayContactInCall.Contains("2") ? TextWrapping.Wrap : TextWrapping.NoWrap;
                return _customsWrap;
            }
        }

        public string Timer
        {
            get { return _timer; }
            set { _timer = value; OnPropertyChanged("Timer"); }
        }

        public bool IsDoubleCall {
            get { return _isDoubleCall; }
            set { _isDoubleCall = value; OnPropertyChanged("IsDoubleCall"); }
        }
        public bool IsVip
        {
            get
            {
                // Computed anew on each read from all users; _isVip only stores the latest answer.
                _isVip = hasVip(m_Users);
                return _isVip;
            }
        }

        public string VipInfo
        {
            get
            {
                _vipInfo = getVipInfo(m_Users);
                return _vipInfo;
            }
        }

        public Brush VipBrush
        {
            get { return _vipBrush; }
            set { _vipBrush = value; OnPropertyChanged("VipBrush"); }
        }
        
        public bool IsContact
        {
            get
            {
                // A user counts as a contact only when CreatedOn is later than DateTime.MinValue,
                // the default for an unset DateTime; Refresh copies a real date in.
                return m_Users[0] != null && m_Users[0].CreatedOn > DateTime.MinValue;
            }
            // The setter ignores the value and only raises the notification, so bindings re-read
            // the computed getter.
            set { OnPropertyChanged("IsContact"); }
        }

        public bool IsLastNameFirst
        {
            get { return _isLastNameFirst; }
            set { _isLastNameFirst = value; OnPropertyChanged("IsLastNameFirst"); }
        }
        
        public bool IsDraggable 
        {
            get
            {
                var result = true;
                // Dragging is blocked for an incoming call that is still alerting and for any held
                // call; every other state allows it.
                if (m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming && m_currentState == EConnectionState.CallStateAlerting)
                    result = false;
                if (m_currentState == EConnectionState.CallStateHeld)
                    result = false;
                return result;
            }
        }

        public bool IsHeld
        {
            get
            {
                if (m_currentState == EConnectionState.CallStateHeld)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Hides the base member with new so writes through this type notify; code that writes
        /// through a base-typed reference reaches the base member and raises nothing.
        /// </summary>
        public new string m_callLogId
        {
            get { return base.m_callLogId; }
            set { base.m_callLogId = value; OnPropertyChanged("m_callLogId"); }
        }
        public new string m_connectionId
        {
            get { return base.m_connectionId; }
            set { base.m_connectionId = value; OnPropertyChanged("m_connectionId"); }
        }
        public new EStateReason m_currentReason
        {
            get { return base.m_currentReason; }
            set { base.m_currentReason = value; OnPropertyChanged("m_currentReason"); }
        }
        public new EConnectionDirection m_connectionDirection
        {
            get { return base.m_connectionDirection; }
            set { base.m_connectionDirection = value; OnPropertyChanged("m_connectionDirection"); }
        }
        /// <summary>
        /// Exposes the inherited m_callAction under the name CallActions, with notification on set.
        /// </summary>
        public new CCallAction CallActions
        {
            get { return base.m_callAction; }
            set { base.m_callAction = value; OnPropertyChanged("CallActions"); }
        }

        public void Refresh(CContactExt contact)
        {
            try
            {
                if (contact != null)
                {
                    // UserName is raised first and then read to build UserFullName; for example
                    // name "Ann Lee" and device "200" give "Ann Lee - 200", while a name equal to
                    // the device number is used alone.
                    OnPropertyChanged("UserName");
                    UserFullName = UserName != m_deviceNumber ? UserName + " - " + m_deviceNumber : UserName;
                    // Writing CreatedOn makes the IsContact getter return true; the following
                    // IsContact assignment only raises its notification. Any exception is logged
                    // and swallowed.
                    m_Users[0].CreatedOn = contact.CreatedOn;
                    IsContact = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        private string getContactDisplayByGenericUser(CGenericUser user)
        {
            var result = string.Empty;
            
            try
            {
                // Name order follows IsLastNameFirst; a second name part gets a space only when
                // something was already written.
                if (IsLastNameFirst)
                {
                    if (DisplayContactInCall.Contains("L") && !string.IsNullOrEmpty(user.Lastname))
                    {
                        result += user.Lastname;
                    }
                    if (DisplayContactInCall.Contains("F") && !string.IsNullOrEmpty(user.Firstname))
                    {
                        result += string.IsNullOrEmpty(result) ? user.Firstname : " " + user.Firstname;
                    }
                }
                else
                {
                    if (DisplayContactInCall.Contains("F") && !string.IsNullOrEmpty(user.Firstname))
                    {
                        result += user.Firstname;
                    }
                    if (DisplayContactInCall.Contains("L") && !string.IsNullOrEmpty(user.Lastname))
                    {
                        result += string.IsNullOrEmpty(result) ? user.Lastname : " " + user.Lastname;
                    }
                }
                // Example with flags "FLCN", IsLastNameFirst false, first name "Ann", last name
                // "Lee", company "Acme" and number "200": "Ann Lee - Acme (200)".
                if (DisplayContactInCall.Contains("C") && !string.IsNullOrEmpty(user.Company))
                {
                    result += string.IsNullOrEmpty(result) ? user.Company : " - " + user.Company;
                }
                if (DisplayContactInCall.Contains("N") && !string.IsNullOrEmpty(user.m_publicUserNumber))
                {
                    // The number is wrapped in parentheses only after other text; with only "N"
                    // set, "200" comes back bare.
                    result += string.IsNullOrEmpty(result) ? user.m_publicUserNumber : " (" + user.m_publicUserNumber + ")";
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            // On an exception the text built up to that point is returned after logging.
            return result;
        }

        /// <summary>
        /// Joins the non-empty CUSTOM-type values with " - " in list order; hasValue marks that the
        /// first value has been written. Returns an empty string when there are none.
        /// </summary>
        private string getCustomByGenericUser(CGenericUser cGenericUser)
        {
            var strAppendInfo = string.Empty;
            try
            {
                // A null or empty Customs list and entries whose type is not CUSTOM add nothing,
                // so the result can be empty.
                if (cGenericUser.Customs != null && cGenericUser.Customs.Count > 0)
                {
                    var hasValue = false;
                    foreach (var contactInfo in cGenericUser.Customs)
                    {
                        if (contactInfo != null && !string.IsNullOrEmpty(contactInfo.Value) && contactInfo.Type == EContactInfoType.CUSTOM)
                        {
                            if (!hasValue)
                            {
                                strAppendInfo += contactInfo.Value;
                                hasValue = true;
                            }
                            else
                            {
                                strAppendInfo += " - " + contactInfo.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return strAppendInfo;
        }

        private string getVipInfo(CGenericUser[] users)
        {
            try
            {
                if (users != null && users.Length != 0)
                {
                    foreach (var cGenericUser in users)
                    {
                        if (cGenericUser != null && cGenericUser.Customs != null && cGenericUser.Customs.Count > 0)
                        {
                            // Labels are lower-cased before comparing with "[vip]", so any casing
                            // matches; users are scanned in array order and the first non-empty
                            // value wins.
                            var cContactInfo = cGenericUser.Customs.FirstOrDefault(u => u.Label.ToLower() == "[vip]" && !string.IsNullOrEmpty(u.Value));
                            if (cContactInfo != null)
                            {
                                return cContactInfo.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan and condition as getVipInfo, so IsVip is true whenever a VIP value
        /// would be found and shown.
        /// </summary>
        private bool hasVip(CGenericUser[] users)
        {
            try
            {
                if (users != null && users.Length != 0)
                {
                    foreach (var cGenericUser in users)
                    {
                        if (cGenericUser != null && cGenericUser.Customs != null && cGenericUser.Customs.Count > 0)
                        {
                            var cContactInfo = cGenericUser.Customs.FirstOrDefault(u => u.Label.ToLower() == "[vip]" && !string.IsNullOrEmpty(u.Value));
                            if (cContactInfo != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
            return false;
        }

        private string getUserNamebyCallEvent()
        {
            var result = string.Empty;

            try
            {
                var caller = string.Empty;
                var callee = string.Empty;
                // Slot 0 is used as caller and slot 1 as callee; a null slot or a one-element
                // array leaves that side empty.
                if (m_Users != null && m_Users[0] != null)
                {
                    caller = getContactDisplayByGenericUser(m_Users[0]);
                }
                if (m_Users != null && m_Users.Length > 1 && m_Users[1] != null)
                {
                    callee = getContactDisplayByGenericUser(m_Users[1]);
                }

                // Precedence: "caller / callee", caller alone, callee alone, the first user's
                // m_UserInfoDisplay, and last the localized "Unknown" resource.
                if (!string.IsNullOrEmpty(caller))
                {
                    result = caller;
                    if (!string.IsNullOrEmpty(callee))
                    {
                        result += " / " + callee;
                    }
                }
                else if (!string.IsNullOrEmpty(callee))
                {
                    result = callee;
                }
                else if (m_Users != null && m_Users.Length != 0 && m_Users[0] != null && !string.IsNullOrEmpty(m_Users[0].m_UserInfoDisplay))
                {
                    result = m_Users[0].m_UserInfoDisplay;
                }
                else
                {
                    result = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Unknown", LocalizeDictionary.Instance.Culture);
                }

                var forwardUser = string.Empty;
                var genericLastforwardUser = string.Empty;

                // The diverted-by suffix is added only for incoming calls that are not queued, or
                // for outgoing calls that are still alerting.
                if ((m_currentState != EConnectionState.CallStateQueued && m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming) || (m_currentState == EConnectionState.CallStateAlerting && m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing))
                {
                    // A forwarded user takes precedence; when one is set but its m_UserInfoDisplay
                    // is empty, nothing is added and the last redirected user is not used.
                    if (genericForwardedUser != null)
                    {
                        if (!string.IsNullOrEmpty(genericForwardedUser.m_UserInfoDisplay))
                        {
                            if (!string.IsNullOrEmpty(genericForwardedUser.Firstname))
                            {
                                forwardUser = genericForwardedUser.Firstname;

                                if (!string.IsNullOrEmpty(genericForwardedUser.Lastname))
                                {
                                    forwardUser += " " + genericForwardedUser.Lastname;
                                }
                            }
                            else if (!string.IsNullOrEmpty(genericForwardedUser.Lastname))
                            {
                                forwardUser = genericForwardedUser.Lastname;
                            }
                            else
                            {
                                forwardUser = genericForwardedUser.m_UserInfoDisplay;
                            }
                            // Name choice is first plus last name, else last name, else
                            // m_UserInfoDisplay; for example "Bob" with no last name gives "Ann
                            // Lee -diverted by- Bob", where the middle word is the lower-cased
                            // localized "DivertedBy" text.
                            result += " -" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture).ToLower() + "- " + forwardUser;
                        }
                    }
                    else if (genericLastRedirectedUser != null && !string.IsNullOrEmpty(genericLastRedirectedUser.m_UserInfoDisplay))
                    {
                        if (!string.IsNullOrEmpty(genericLastRedirectedUser.Firstname))
                        {
                            genericLastforwardUser = genericLastRedirectedUser.Firstname;

                            if (!string.IsNullOrEmpty(genericLastRedirectedUser.Lastname))
                            {
                                genericLastforwardUser += " " + genericLastRedirectedUser.Lastname;
                            }
                        }
                        else if (!string.IsNullOrEmpty(genericLastRedirectedUser.Lastname))
                        {
                            genericLastforwardUser = genericLastRedirectedUser.Lastname;
                        }
                        else
                        {
                            genericLastforwardUser = genericLastRedirectedUser.m_UserInfoDisplay;
                        }
                        // Same name choice and suffix format as for the forwarded user, applied to
                        // the last redirected user.
                        result += " -" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture).ToLower() + "- " + genericLastforwardUser;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and also written to the console; the text built so far
                // is still returned.
                CLogger.Error(ex);
                Console.WriteLine("getUserName() : " + ex.Message);
            }

            return result;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local avoids a null call if the last subscriber leaves
            // between the check and the invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region ICallBinding Members
        /// <summary>
        /// Explicit interface members pass straight through to the inherited fields; sets made
        /// through ICallBinding raise no PropertyChanged, so dependent bindings such as UserName
        /// are not refreshed by them.
        /// </summary>
        CGenericUser ICallBinding.genericForwardedUser
        {
            get { return this.genericForwardedUser; }
            set { this.genericForwardedUser = value; }
        }

        CGenericUser ICallBinding.genericLastRedirectedUser
        {
            get { return this.genericLastRedirectedUser; }
            set { this.genericLastRedirectedUser = value; }
        }

        EConnectionState ICallBinding.m_currentState
        {
            get { return this.m_currentState; }
            set { this.m_currentState = value; }
        }

        string ICallBinding.m_deviceNumber
        {
            get { return this.m_deviceNumber; }
            set { this.m_deviceNumber = value; }
        }

        /// <summary>
        /// Replacing the whole array here does not notify IsVip, VipInfo, UserName or IsContact;
        /// their getters read the new array on their next evaluation.
        /// </summary>
        CGenericUser[] ICallBinding.m_Users
        {
            get { return this.m_Users; }
            set { this.m_Users = value; }
        }
        #endregion
    }
}
