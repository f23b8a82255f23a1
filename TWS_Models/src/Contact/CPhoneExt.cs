using System;
using TWS_Constants;
using DorsaLix;
using TWS_Logger;
using WPFLocalizeExtension.Engine;

namespace TWS_Models.Contact
{
    /// <summary>
    /// Phone extension entry whose setters all raise change notifications so bound views refresh.
    /// </summary>
    public class CPhoneExt : CContactInfo
    {
        private EConnectionState _connectionState = EConnectionState.CallStateNone;
        private bool _isSupervisable;
        private bool _isDefault;
        private bool _isCTI;

        public EConnectionState EConnectionState
        {
            get { return _connectionState; }
            set
            {
                _connectionState = value;
                RaisePropertyChanged("EConnectionState");
            }
        }

        public bool IsSupervisable
        {
            get { return _isSupervisable; }
            set
            {
                _isSupervisable = value;
                RaisePropertyChanged("IsSupervisable");
            }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                RaisePropertyChanged("IsDefault");
            }
        }

        public bool IsCTI
        {
            get { return _isCTI; }
            set
            {
                _isCTI = value;
                RaisePropertyChanged("IsCTI");
            }
        }

        /// <summary>
        /// Kind of the phone, from the start of its key as the alerter's phone tags read it
        /// ("assistant", "mobile", "home", "standard"); any other key is None (the office icon).
        /// </summary>
        public EDirectoryPhoneType PhoneType
        {
            get
            {
                string key = Key == null ? string.Empty : Key.ToLower();
                if (key.StartsWith("assistant"))
                    return EDirectoryPhoneType.Assistant;
                if (key.StartsWith("mobile"))
                    return EDirectoryPhoneType.Mobile;
                if (key.StartsWith("home"))
                    return EDirectoryPhoneType.Home;
                if (key.StartsWith("standard"))
                    return EDirectoryPhoneType.Standard;
                return EDirectoryPhoneType.None;
            }
        }

        /// <summary>
        /// Read-only view of Label: assignments are discarded, and the text always derives from
        /// Label.
        /// </summary>
        public string LabelDisplay
        {
            get
            {
                string ret = Label;
                if (!string.IsNullOrEmpty(ret))
                {
                    // A label wrapped in brackets is a resource key, e.g. "[Mobile]" looks up key
                    // "Mobile" in the SOLRIREN "resources" dictionary for the current culture. Any
                    // other label is shown as is.
                    if (ret.StartsWith("[") && ret.EndsWith("]"))
                    {
                        string key = ret.Substring(1, ret.Length - 2);
                        ret =
                            LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN",
                                                                                   "resources", key,
                                                                                   LocalizeDictionary.Instance.Culture);
                    }
                }
                return ret;
            }
            set
            {
            }
        }
    }
}
