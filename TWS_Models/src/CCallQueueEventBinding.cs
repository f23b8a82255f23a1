/*
 * Presents one queued call to a WPF view as a bindable item. It extends CGenericQueueConnection,
 * hides the base connection members behind wrappers that raise change notifications, and derives
 * display text from the caller's user record. The DisplayContactInCall string works as a set of
 * flag characters that decide which name parts, customs and wrap modes appear, so it should be set
 * before the display properties are read. UserName is built by
 * getContactDisplayByGenericQueueConnection from the user's name fields plus an optional
 * diverted-by suffix, and Refresh recomputes it and UserFullName when a contact record arrives.
 * VIP and customs text are derived from the user's Customs list on every read.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using TWS_Logger;
using DorsaLix;
using System.Windows;
using System.Windows.Media;
using TWS_Security;
using TWS_Models.Contact;
using WPFLocalizeExtension.Engine;

namespace TWS_Models
{
    /// <summary>
    /// Each bindable property that can change raises PropertyChanged through OnPropertyChanged with
    /// its own name as a string, so renaming a property means changing that string too.
    /// </summary>
    public class CCallQueueEventBinding : CGenericQueueConnection, ICallBinding, INotifyPropertyChanged
    {
        // Needed for INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event to a local before testing it, so a handler removed on another thread
        /// between the null check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The wrap and VIP fields below are overwritten by their getters on every read, so each
        /// holds only the last computed value.
        /// </summary>
        private System.Windows.TextWrapping _customsWrap = TextWrapping.NoWrap;
        private string _displayContactInCall;
        private bool _isDoubleCall;
        private bool _isLastNameFirst;
        private string _timer = "00:00";
        private string _userFullName = "";
        private System.Windows.TextWrapping _usernameWrap = TextWrapping.Wrap;
        private System.Windows.Media.Brush _vipBrush = Brushes.Red;
        private string _vipInfo = string.Empty;
        private bool _isVip;
        /// <summary>
        /// Shows customs only when the flags contain 1 or 2 and is empty otherwise.
        /// DisplayContactInCall must be non-null here, because Contains is called on it directly.
        /// </summary>
        public string CustomsInfo
        {
            get
            {
                var result = string.Empty;

                if (DisplayContactInCall.Contains("1") || DisplayContactInCall.Contains("2"))
                {
                    result = getCustomByGenericUser(m_Users[0]);
                }

                return result;
            }
        }

        /// <summary>
        /// Flag 2 makes the customs line wrap and, in UsernameWrap, stops the user name line from
        /// wrapping; without 2 the two settings are swapped. Neither getter raises PropertyChanged,
        /// so a view picks up a change only when it rereads them.
        /// </summary>
        public TextWrapping CustomsWrap
        {
            get
            {
                if (DisplayContactInCall.Contains("2"))
                {
                    _customsWrap = TextWrapping.Wrap;
                }
                else
                {
                    _customsWrap = TextWrapping.NoWrap;
                }

                return _customsWrap;
            }
        }

        /// <summary>
        /// Holds the flag characters used across this class: L and F select last and first name, C
        /// the company, N the public number, 1 or 2 show customs, and 2 also switches wrapping.
        /// </summary>
        public string DisplayContactInCall
        {
            get
            {
                return _displayContactInCall;
            }
            set
            {
                _displayContactInCall = value;
                OnPropertyChanged("DisplayContactInCall");
            }
        }

        /// <summary>
        /// A user counts as a contact once its CreatedOn is later than DateTime.MinValue, a date
        /// that Refresh copies from the contact. The setter ignores the assigned value and only
        /// tells the view to reread the getter.
        /// </summary>
        public bool IsContact
        {
            get
            {
                return (m_Users[0] != null && m_Users[0].CreatedOn > DateTime.MinValue);
            }
            set
            {
                OnPropertyChanged("IsContact");
            }
        }

        public bool IsDoubleCall
        {
            get
            {
                return _isDoubleCall;
            }
            set
            {
                _isDoubleCall = value;
                OnPropertyChanged("IsDoubleCall");
            }
        }

        /// <summary>
        /// Constant true for every queued item, with no setter.
        /// </summary>
        public bool IsDraggable
        {
            get { return true; }
        }

        public bool IsHeld
        {
            get
            {
                // True only in CallStateHeld.
                if (m_currentState == EConnectionState.CallStateHeld)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Changing the order does not raise a change for UserName by itself, so views see the new
        /// order only on their next read of UserName.
        /// </summary>
        public bool IsLastNameFirst
        {
            get
            {
                return _isLastNameFirst;
            }
            set
            {
                _isLastNameFirst = value;
                OnPropertyChanged("IsLastNameFirst");
            }
        }

        public bool IsQueue
        {
            get { return true; }
        }

        /// <summary>
        /// IsVip and VipInfo are recomputed from the user's Customs on every read through hasVip
        /// and getVipInfo, so they follow edits to the customs without any notification.
        /// </summary>
        public bool IsVip
        {
            get
            {
                this._isVip = hasVip(m_Users[0]);
                return  this._isVip;
            }
        }

        /// <summary>
        /// Stored as preformatted text that this class never updates, so the default 00:00 stays
        /// until a caller assigns a value.
        /// </summary>
        public string Timer
        {
            get
            {
                return _timer;
            }
            set
            {
                _timer = value;
                OnPropertyChanged("Timer");
            }
        }

        /// <summary>
        /// Refresh fills this with the display name followed by the device number, so X Y and 100
        /// give X Y - 100, or with the name alone when the two are equal.
        /// </summary>
        public string UserFullName
        {
            get
            {
                return _userFullName;
            }
            set
            {
                _userFullName = value;
                OnPropertyChanged("UserFullName");
            }
        }

        /// <summary>
        /// Computed on every read, so Refresh raises a change for it by name because there is no
        /// setter to do so.
        /// </summary>
        public string UserName
        {
            get { return getContactDisplayByGenericQueueConnection(); }
        }

        public TextWrapping UsernameWrap
        {
            get
            {
                if (DisplayContactInCall.Contains("2"))
                {
                    _usernameWrap = TextWrapping.NoWrap;
                }
                else
                {
                    _usernameWrap = TextWrapping.Wrap;
                }
                return _usernameWrap;
            }
        }

        /// <summary>
        /// Starts red and changes only when a caller assigns it; it is not tied to IsVip.
        /// </summary>
        public Brush VipBrush
        {
            get { return _vipBrush; }
            set
            {
                _vipBrush = value;
                OnPropertyChanged("VipBrush");
            }
        }

        public string VipInfo
        {
            get
            {
                _vipInfo = getVipInfo(m_Users[0]);
                return _vipInfo;
            }
        }

        #region "Implementation of CGenericQueueConnection"

        /// <summary>
        /// These members are declared with new, not override, so only code that sees this type gets
        /// the notifying setters. An assignment through a CGenericQueueConnection reference reaches
        /// the base member directly and raises nothing, while every getter here reads straight from
        /// the base.
        /// </summary>
        public new CGenericUser genericForwardedUser
        {
            get { return base.genericForwardedUser; }
            set
            {
                base.genericForwardedUser = value;
                OnPropertyChanged("genericForwardedUser");
            }
        }

        public new CGenericUser genericLastRedirectedUser
        {
            get { return base.genericLastRedirectedUser; }
            set
            {
                base.genericLastRedirectedUser = value;
                OnPropertyChanged("genericLastRedirectedUser");
            }
        }

        public new string m_connectionId
        {
            get { return base.m_connectionId; }
            set
            {
                base.m_connectionId = value;
                OnPropertyChanged("m_connectionId");
            }
        }

        public new EStateReason m_currentReason
        {
            get { return base.m_currentReason; }
            set
            {
                base.m_currentReason = value;
                OnPropertyChanged("m_currentReason");
            }
        }

        public new EConnectionState m_currentState
        {
            get { return base.m_currentState; }
            set
            {
                base.m_currentState = value;
                OnPropertyChanged("m_currentState");
            }
        }

        public new string m_deviceNumber
        {
            get { return base.m_deviceNumber; }
            set
            {
                base.m_deviceNumber = value;
                OnPropertyChanged("m_deviceNumber");
            }
        }

        /// <summary>
        /// Builds a new one-element array on every read with base.m_Users as its only element, so
        /// index 0 is the only slot, and storing a different element into the returned array leaves
        /// the base unchanged. The setter discards its value and only raises a change.
        /// </summary>
        public new CGenericUser[] m_Users
        {
            get {
                CGenericUser[] array = new CGenericUser[1];
                array.SetValue(base.m_Users, 0);
                return array;
            }
            set { OnPropertyChanged("m_Users");}
        }

        #endregion

        #region "Implementation of CGenericConnection"

        public new string m_callLogId
        {
            get { return base.m_callLogId; }
            set
            {
                base.m_callLogId = value;
                OnPropertyChanged("m_callLogId");
            }
        }

        /// <summary>
        /// Reports Incoming whatever is assigned; the setter only notifies.
        /// </summary>
        public new EConnectionDirection m_connectionDirection
        {
            get { return EConnectionDirection.ConnectionDirectionIncoming; }
            set { OnPropertyChanged("m_connectionDirection"); }
        }
        #endregion

        #region "Implementation of ICallBinding"

        /// <summary>
        /// A queued call offers no call actions: the getter returns null and assignments are
        /// discarded, so binding code must cope with a null CallActions.
        /// </summary>
        public CCallAction CallActions
        {
            get { return null; }
            set { }
        }

        #endregion

        /// <summary>
        /// Acts only when a contact is given, and a null contact leaves everything unchanged. Any
        /// exception is logged through CLogger.Error and not rethrown, so a failure part-way
        /// through can leave UserFullName updated without CreatedOn.
        /// </summary>
        public void Refresh(CContactExt contact)
        {
            try
            {
                if (contact != null)
                {
                    // Raised first because UserName is recomputed from the user's current fields
                    // each time it is read.
                    OnPropertyChanged("UserName");
                    if (UserName != m_deviceNumber)
                    {
                        UserFullName = UserName + " - " + m_deviceNumber;
                    }
                    else
                    {
                        UserFullName = UserName;
                    }
                    // Writes the contact's date onto the user at index 0, which IsContact reads.
                    // IsContact = true afterwards only raises the change notification.
                    m_Users[0].CreatedOn = contact.CreatedOn;
                    IsContact = true;
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }
        }

        #region Private methods

        /// <summary>
        /// Returns empty while DisplayContactInCall is null or empty, so nothing shows until the
        /// flags are set. Otherwise it starts from the flag-driven name of the user, falls back to
        /// m_UserInfoDisplay, and may append a diverted-by suffix. On an exception it logs and
        /// returns whatever text was built so far.
        /// </summary>
        private string getContactDisplayByGenericQueueConnection()
        {
            string result = string.Empty;

            try
            {
                if (m_Users != null)
                {
                    if (!string.IsNullOrEmpty(DisplayContactInCall))
                    {
                        if (m_Users[0] != null)
                        {
                            result = getContactDisplayByGenericUser(m_Users[0]);
                            if (string.IsNullOrEmpty(result))
                            {
                                if (!string.IsNullOrEmpty(m_Users[0].m_UserInfoDisplay))
                                {
                                    result = m_Users[0].m_UserInfoDisplay;
                                }
                            }
                        }

                        string forwardUser = string.Empty;
                        string redirectedUser = string.Empty;

                        // m_connectionDirection always reads ConnectionDirectionIncoming in this class,
                        // so the diverted-by suffix is added only while the state is CallStateQueued.
                        if ((m_currentState != EConnectionState.CallStateHeld && m_connectionDirection == EConnectionDirection.ConnectionDirectionOutgoing)
                            || (m_currentState == EConnectionState.CallStateQueued && m_connectionDirection == EConnectionDirection.ConnectionDirectionIncoming))
                        {
                            // The forwarded user takes precedence over the last redirected user,
                            // which is consulted only when genericForwardedUser is null. A
                            // forwarded user with an empty m_UserInfoDisplay therefore suppresses
                            // the suffix altogether.
                            if (genericForwardedUser != null)
                            {
                                if (!string.IsNullOrEmpty(genericForwardedUser.m_UserInfoDisplay))
                                {
                                    // The name is first plus last, or whichever of the two is set,
                                    // or m_UserInfoDisplay when both are empty. m_UserInfoDisplay
                                    // must be non-empty to reach this point at all.
                                    if (!string.IsNullOrEmpty(genericForwardedUser.Firstname))
                                    {
                                        forwardUser = genericForwardedUser.Firstname;
                                        if (!string.IsNullOrEmpty(genericForwardedUser.Lastname))
                                        {
                                            forwardUser += (" " + genericForwardedUser.Lastname);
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

                                    // Appends the localized DivertedBy text in lower case between
                                    // dashes. A result X Y and a forwarded user P Q give X Y
                                    // -word- P Q, where word is the lowered resource text. If
                                    // result was empty, the text begins with the space and dash.
                                    result += " -" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture).ToLower() + "- " + forwardUser;
                                }
                            }
                            else
                            {
                                if (genericLastRedirectedUser != null)
                                {
                                    if (!string.IsNullOrEmpty(genericLastRedirectedUser.m_UserInfoDisplay))
                                    {
                                        if (!string.IsNullOrEmpty(genericLastRedirectedUser.Firstname))
                                        {
                                            redirectedUser = genericLastRedirectedUser.Firstname;
                                            if (!string.IsNullOrEmpty(genericLastRedirectedUser.Lastname))
                                            {
                                                redirectedUser += (" " + genericLastRedirectedUser.Lastname);
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(genericLastRedirectedUser.Lastname))
                                        {
                                            redirectedUser = genericLastRedirectedUser.Lastname;
                                        }
                                        else
                                        {
                                            redirectedUser = genericLastRedirectedUser.m_UserInfoDisplay;
                                        }

                                        // Same suffix format as the forwarded case, built from the
                                        // last redirected user's name.
                                        result += " -" + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "DivertedBy", LocalizeDictionary.Instance.Culture).ToLower() + "- " + redirectedUser;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Builds the name from the flag characters. Name order follows IsLastNameFirst, then the
        /// company follows after a dash and the public number in parentheses, and each part is
        /// skipped when empty. Flags FLCN with first X, last Y, company Z and number 100 give X Y -
        /// Z (100), or Y X - Z (100) when the last name comes first; with only N it gives 100
        /// without parentheses.
        /// </summary>
        private string getContactDisplayByGenericUser(CGenericUser user)
        {
            string result = string.Empty;

            try
            {
                if (IsLastNameFirst)
                {
                    if (DisplayContactInCall.Contains("L") && !string.IsNullOrEmpty(user.Lastname))
                    {
                        result = result + user.Lastname;
                    }

                    if (DisplayContactInCall.Contains("F") && !string.IsNullOrEmpty(user.Firstname))
                    {
                        // A separator is added only when text already precedes it, so a lone first
                        // name has no leading space.
                        result += ((String.IsNullOrEmpty(result)) ? user.Firstname : " " + user.Firstname);
                    }
                }
                else
                {
                    if (DisplayContactInCall.Contains("F") && !string.IsNullOrEmpty(user.Firstname))
                    {
                        result = result + user.Firstname;
                    }

                    if (DisplayContactInCall.Contains("L") && !string.IsNullOrEmpty(user.Lastname))
                    {
                        result += ((String.IsNullOrEmpty(result)) ? user.Lastname : " " + user.Lastname);
                    }
                }

                if (DisplayContactInCall.Contains("C") && !string.IsNullOrEmpty(user.Company))
                {
                    result += ((String.IsNullOrEmpty(result)) ? user.Company : " - " + user.Company);
                }

                if (DisplayContactInCall.Contains("N") && !string.IsNullOrEmpty(user.m_publicUserNumber))
                {
                    result += ((String.IsNullOrEmpty(result)) ? user.m_publicUserNumber : " (" + user.m_publicUserNumber + ")");
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Joins the non-empty values of customs typed OTHER using " - " and skips null entries, so
        /// values a and b give a - b. On an exception the text gathered so far is returned.
        /// </summary>
        private string getCustomByGenericUser(CGenericUser cGenericUser)
        {
            var result = string.Empty;

            try
            {
                if (cGenericUser.Customs != null && cGenericUser.Customs.Count > 0)
                {
                    bool hasValue = false;
                    foreach (var custom in cGenericUser.Customs)
                    {
                        if (custom != null)
                        {
                            if (!string.IsNullOrEmpty(custom.Value) && custom.Type == EContactInfoType.OTHER)
                            {
                                if (!hasValue)
                                {
                                    result += custom.Value;
                                    hasValue = true;
                                }
                                else
                                {
                                    result += (" - " + custom.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the value of the first custom whose lowered label equals [vip] and whose value
        /// is non-empty, so the label match ignores case. Returns empty for a null user, no customs
        /// or no match. An entry with a null label throws inside the search, and the exception is
        /// logged with an empty result.
        /// </summary>
        private string getVipInfo(CGenericUser user)
        {
            try
            {
                if(user != null)
                {
                    if(user.Customs != null && user.Customs.Count > 0)
                    {
                        var vip = user.Customs.FirstOrDefault(u => u.Label.ToLower() == "[vip]" && !string.IsNullOrEmpty(u.Value));
                        if(vip != null)
                        {
                            return vip.Value;
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                CLogger.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true when the same search finds a match, and false for a null user, empty
        /// Customs, no match or a logged exception.
        /// </summary>
        private bool hasVip(CGenericUser user)
        {
            try
            {
                if(user != null)
                {
                    if(user.Customs != null && user.Customs.Count > 0)
                    {
                        // Uses the same rule as getVipInfo, so IsVip is true exactly when VipInfo
                        // is non-empty, unless a null label throws.
                        var vip = user.Customs.FirstOrDefault(u => u.Label.ToLower() == "[vip]" && !string.IsNullOrEmpty(u.Value));
                        if(vip != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CLogger.Error(ex);
            }

            return false;
        }
        #endregion
    }
}
