/*
 * Extends the base contact with bindable UI state for the TWS client: call and transfer data,
 * connection and presence colours, edit flags and derived display texts. Each settable property
 * stores its field and raises PropertyChanged by name. ContactMessage, CalendarText, DefaultPhone
 * and IsVip are computed on every read from the calendar presence, the supervision message, the
 * personal default phone and the custom fields. Phone lines are rebuilt into CPhoneExt entries by
 * getPhonesExtByPhonesAndDevices, which flags each one as default, supervisable or CTI. That
 * rebuild happens in the constructors, on the first read of PhonesExt and after the default phone
 * is changed through the web service. Many members log and swallow failures, leaving partial
 * results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TWS_Constants;
using DorsaLix;
using TWS_Logger;
using TWS_Models.Utils;
using WPFLocalizeExtension.Engine;


namespace TWS_Models.Contact
{
	/// <summary>
	/// This class extend CContact with new property dedicated to TWS UI
	/// </summary>
	public class CContactExt : CContact, INotifyPropertyChanged
	{

		#region CALLPROPERTY

		private string _callId;
		public string CallId
		{
			get => _callId;
			set
			{
				_callId = value;
				this.OnPropertyChanged("CallId");
			}
		}
		private bool _canTransfertCall;
		public bool CanTransfertCall
		{
			get => _canTransfertCall;
			set
			{
				_canTransfertCall = value;
				this.OnPropertyChanged("CanTransfertCall");
			}
		}
		private int _nTransfert;
		public int NTransfert
		{
			get => _nTransfert;
			set
			{
				_nTransfert = value;
				this.OnPropertyChanged("NTransfert");
			}
		}
		
		#endregion

		#region UIPROPERTY

		private string _colorConnectionState;
		public string ColorConnectionState
		{
			get => _colorConnectionState;
			set
			{
				_colorConnectionState = value;
				this.OnPropertyChanged("ColorConnectionState");
			}
		}
		private EConnectionState _connectionState;
		public EConnectionState ConnectionState
		{
			get => _connectionState;
			set
			{
				_connectionState = value;
				this.OnPropertyChanged("ConnectionState");
			}
		}
		private CPresenceInfo _calendar;
		public CPresenceInfo Calendar
		{
			get => _calendar;
			set
			{
				_calendar = value;
				this.OnPropertyChanged("Calendar");
			}
		}

		private string _supervisionMessage = string.Empty;
		private string _contactMessage = string.Empty;

		/// <summary>
		/// Calendar text or supervision message if exist.
		/// </summary>
		public string CalendarText => getCalendarText();

		private CPresenceInfo _presenceTWS;
		public CPresenceInfo PresenceTWS
		{
			get => _presenceTWS;
			set
			{
				_presenceTWS = value;
				this.OnPropertyChanged("PresenceTWS");
			}
		}
		private bool _isSearchContact;
		public bool IsSearchContact
		{
			get => _isSearchContact;
			set
			{
				_isSearchContact = value;
				this.OnPropertyChanged("IsSearchContact");
			}
		}
		private string _colorGlobalPresence;
		public string ColorGlobalPresence
		{
			get => _colorGlobalPresence;
			set
			{
				_colorGlobalPresence = value;
				this.OnPropertyChanged("ColorGlobalPresence");
			}
		}
		private bool _isEditable;
		public bool IsEditable
		{
			get => _isEditable;
			set
			{
				_isEditable = value;
				this.OnPropertyChanged("IsEditable");
			}
		}

		private bool _isDeletable;
		public bool IsDeletable
		{
			get => _isDeletable;
			set
			{
				_isDeletable = value;
				this.OnPropertyChanged("IsDeletable");
			}
		}
		/// <summary>
		/// Cached list. It is built from Phones and Devices the first time it is read while null,
		/// without raising PropertyChanged, and the setter replaces it whole.
		/// </summary>
		private List<CPhoneExt> _phonesExt;
		public List<CPhoneExt> PhonesExt
		{
			get
			{
				if (_phonesExt == null)
				{
					_phonesExt = this.getPhonesExtByPhonesAndDevices(this.Phones, this.Devices);
				}
				return _phonesExt;
			}
			set
			{
				_phonesExt = value;
				this.OnPropertyChanged("PhonesExt");
			}
		}
		/// <summary>
		/// Filled on first read with copies of each non-null entry in Emails, so edits to these
		/// lines do not change the Emails entries. The setter raises no notification.
		/// </summary>
		private List<CContactInfo>	_emailsExt;
		public List<CContactInfo> EmailsExt
		{
			get
			{
				if (_emailsExt == null)
				{
					_emailsExt = new List<CContactInfo>();
					if (this.Emails != null)
						this.Emails.ForEach(u => { if (u != null) _emailsExt.Add(CUtils.CopyObject<CContactInfo, CContactInfo>(u)); });
				}
				return _emailsExt;
			}
			set
			{
				_emailsExt = value;
			}
		}
		/// <summary>
		/// Get the default phone with the underscore deletion.
		/// </summary>
		public string DefaultPhone
		{
			// Reading resolves the stored default phone each time through getDefaultPhone.
			// Assigning ignores the value and only calls RaisePropertyChanged for DefaultPhone.
			get => getDefaultPhone();
			set => this.RaisePropertyChanged("DefaultPhone");
		}
		public string SupervisionMessage
		{
			get { return _supervisionMessage; }
			set
			{
				_supervisionMessage = value;
				this.OnPropertyChanged("SupervisionMessage");
			}
		}

		/// <summary>
		/// Supevision message ot Calendar message or presence message or company info
		/// </summary>
		public string ContactMessage
		{
			get
			{
				// Reset on every read and set again only when the calendar text is chosen, so each
				// read raises PropertyChanged for IsCalendarMessage at least once.
				this.IsCalendarMessage = false;

				// Priority order: a non-empty supervision message wins, then the short calendar
				// text, then the user presence summary, then the company, otherwise empty.
				if (string.IsNullOrEmpty(this.SupervisionMessage))
				{
					if (this.Calendar != null)
					{
						_contactMessage =  this.getShortCalendarMessage();
						this.IsCalendarMessage = true;
					}
					else if(this.PresenceTWS != null && !string.IsNullOrEmpty(this.PresenceTWS.Summary))
						_contactMessage = this.PresenceTWS.Summary;
					else if (!string.IsNullOrEmpty(this.Company))
						_contactMessage = this.Company;
					else
						_contactMessage = string.Empty;
				}
				else
				{
					_contactMessage = this.SupervisionMessage;
				}
				return _contactMessage;
			}
			set
			{
				_contactMessage = value;
				this.OnPropertyChanged("ContactMessage");
			}
		}
		private bool _isCalendarMessage;

		/// <summary>
		/// If calendar message is current message.
		/// </summary>
		public bool IsCalendarMessage
		{
			get => _isCalendarMessage;
			set
			{
				_isCalendarMessage = value;
				this.OnPropertyChanged("IsCalendarMessage");
			}
		}

		/// <summary>
		/// Is VIP contact contact.
		/// </summary>
		public bool IsVip
		{
			get
			{
				if (this.Customs != null && this.Customs.Count > 0)
				{
					// Matches the label "[vip]" in any letter case, and the entry counts only when
					// its Value is non-empty.
					if (this.Customs.FirstOrDefault(u => u != null && u.Label.ToLower() == "[vip]" && !string.IsNullOrEmpty(u.Value)) != null)
						return true;
				}
				return false;
			}
		}
		private string _ruleInfo = string.Empty;

		/// <summary>
		/// If contact is one of user, is there rule set ?
		/// Like fowarding active or do not disturb.
		/// </summary>
		public bool IsRuleInfo => this.IsUser && !string.IsNullOrEmpty(_ruleInfo);
		public string RuleInfo
		{
			get { return _ruleInfo; }
			set
			{
				_ruleInfo = value;
				this.OnPropertyChanged("RuleInfo");
				// IsRuleInfo is computed from RuleInfo, so it is notified alongside it.
				this.OnPropertyChanged("IsRuleInfo");
			}
		}
		private string _userName;
		public string Username
		{
			get => _userName;
			set
			{
				_userName = value;
				this.OnPropertyChanged("Username");
			}
		}

		#endregion 

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			// Copying the delegate to a local keeps the null check and the call on the same
			// subscriber list even if a handler is removed in between.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}
		/// <summary>
		/// Command to set default phone.
		/// </summary>
		public DelegateCommand<CPhoneExt> Command_SetDefaultPhone { get; private set; }
		private void onSetDefaultPhone(CPhoneExt phone)
		{
			// Nothing happens unless the web services manager has a signed-in user.
			if (WebManager.CWebServicesManager.Instance.User != null)
			{
				// The value sent as the key is the phone's Value, as returned by
				// getphoneKeyByPhoneExt.
				string key = this.getphoneKeyByPhoneExt(phone);
				if (!string.IsNullOrEmpty(key))
				{
					// The server is updated first; then the local default and the phone lines are
					// refreshed so the IsDefault flags and the PhonesExt bindings follow the new
					// choice. If the service call throws, the local state is left as it was.
					WebManager.CWebServicesManager.Instance.User.Client.TWS_SetDefaultPhone(CDataUtils.Token, this.PersonGuid, key);
					this.PersonalInfos.DefaultPhone = key;
					this.PhonesExt = this.getPhonesExtByPhonesAndDevices(this.Phones, this.Devices);
				}
			}
		}

		#region ctor

		public CContactExt()
		{
			// Only the command is set up here; the message and rule fields start empty from their
			// initialisers.
			this.Command_SetDefaultPhone = new DelegateCommand<CPhoneExt>(this.onSetDefaultPhone);
		}
		/// <summary>
		/// Ctor to create object from CContact
		/// </summary>
		/// <param name="cContact"></param>
		public CContactExt(CContact cContact, bool copyAll = true)
		{
			_supervisionMessage = string.Empty;
			_contactMessage = string.Empty;
			_ruleInfo = string.Empty;

			try
			{
				this.Company = cContact.Company;
				this.DomainGuid = cContact.DomainGuid;
				// Null names become empty strings so the fallback below and Username can test and
				// join them.
				this.Firstname = cContact.Firstname == null ? string.Empty : cContact.Firstname;
				this.Lastname = cContact.Lastname == null ? string.Empty : cContact.Lastname;

				if(string.IsNullOrEmpty(this.Firstname) && string.IsNullOrEmpty(this.Lastname))
				{
					// A contact with no name shows the company as its last name, or the localized
					// Unknown text when there is no company either.
					if (string.IsNullOrEmpty(this.Company))
						this.Lastname = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Unknown", LocalizeDictionary.Instance.Culture);
					else
						this.Lastname = this.Company;
				}

				this.PersonGuid = cContact.PersonGuid;

				// When copyAll is false, only the company, domain, names and person GUID are
				// taken, and Command_SetDefaultPhone stays null.
				if (copyAll)
				{
					this.Addresses = cContact.Addresses;
					this.Presences = cContact.Presences;
					if(cContact.Presences != null)
					{
						// Calendar and PresenceTWS take the first non-null presence of the
						// Calendar and User types; with no match they stay null.
						this.Calendar = cContact.Presences.FirstOrDefault(u => u != null && u.Type == EPresenceType.Calendar);
						this.PresenceTWS = cContact.Presences.FirstOrDefault(u => u != null && u.Type == EPresenceType.User);
					}
					// Each fully copied contact starts with a transparent connection colour, a
					// lime-green presence colour and a cleared connection state.
					this.ColorConnectionState = Brushes.Transparent.ToString();
					this.ColorGlobalPresence =  Brushes.LimeGreen.ToString();
					this.ConnectionState = EConnectionState.ConnectionCleared;
					this.CreatedOn = cContact.CreatedOn;
					this.Customs = cContact.Customs;
					this.Devices = cContact.Devices;
					this.DirectoryInfos = cContact.DirectoryInfos;
					this.Emails = cContact.Emails;
					this.ExternalUserInfos = cContact.ExternalUserInfos;
					this.Guid = cContact.Guid;
					this.IsNew = cContact.IsNew;
					this.IsUser = cContact.IsUser;
					this.MergedInfos = cContact.MergedInfos;
					this.PersonalInfos = cContact.PersonalInfos;
					this.Phones = cContact.Phones;
					// PersonalInfos is assigned before this call because the default-phone flags
					// are read from it.
					this.PhonesExt = this.getPhonesExtByPhonesAndDevices(cContact.Phones, cContact.Devices);
					this.Picture = cContact.Picture;
					this.UpdatedOn = cContact.UpdatedOn;
					this.Urls = cContact.Urls;
					this.UserInfos = cContact.UserInfos;
					// Built as last name, then first name: Lastname "L" and Firstname "F" give "L
					// F". With an empty last name the result is just the first name.
					this.Username = this.Lastname + (string.IsNullOrEmpty(this.Lastname) ? this.Firstname : " " + this.Firstname);

					this.Command_SetDefaultPhone = new DelegateCommand<CPhoneExt>(this.onSetDefaultPhone);
				}
			}
			catch(Exception ex)
			{
				// A failure leaves the object partly filled; it is logged and not rethrown.
				CLogger.Error(ex);
			}
		}
		/// <summary>
		/// Ctor to create a contact from a phone number
		/// </summary>
		/// <param name="contactNumber"></param>
		public CContactExt(string contactNumber)
		{
			try
			{
				// The number doubles as the display name, the only phone and the default phone.
				this.Lastname = contactNumber;
				var phoneInfo = new CContactInfo();
				phoneInfo.Key = contactNumber;
				phoneInfo.Value = contactNumber;
				phoneInfo.Type = EContactInfoType.Phone;
				this.Phones = new List<CContactInfo>() { phoneInfo };
				// PersonalInfos is set before PhonesExt is built so the single phone is flagged
				// default. When Devices is null or empty, IsSupervisable depends only on the
				// number being shorter than the numbering-plan length, and IsCTI is false.
				this.PersonalInfos = new CPersonalInfos() { DefaultPhone = contactNumber };
				this.PhonesExt = this.getPhonesExtByPhonesAndDevices(this.Phones, this.Devices);

				this.IsEditable = true;
				this.ColorConnectionState = Brushes.Transparent.ToString();
				this.ColorGlobalPresence = Brushes.LimeGreen.ToString();
				this.Command_SetDefaultPhone = new DelegateCommand<CPhoneExt>(this.onSetDefaultPhone);
			}
			catch(Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		#endregion

		public CContact ToCContact()
		{
			try
			{
				// Copies this object into a plain CContact, returning null after logging if the
				// copy fails.
				return CUtils.CopyObject<CContact, CContactExt>(this);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return null;
			}

		}
		/// <summary>
		/// Call by enumerated to set phone directory than
		/// add to list phones
		/// </summary>
		/// <param name="phoneNumber"></param>
		/// <param name="key"></param>
		public void AddPhone(string phoneNumber, string key)
		{
			try
			{
				// The new entry is flagged default without clearing the flag on other entries.
				// PhonesExt is built first if it is still null, and no PropertyChanged is raised.
				var phone = new CPhoneExt();
				phone.IsDefault = true;
				phone.Value = phoneNumber;
				phone.Key = key;
				phone.Type = EContactInfoType.Phone;
				this.PhonesExt.Add(phone);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}
		/// <summary>
		/// Clone method.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// A copy to edit: it has its own phone and e-mail lines and its own default-phone
			// command, and shares the other lists, the calendar and the PropertyChanged
			// subscribers with the original.
			CContactExt clone = (CContactExt)this.MemberwiseClone();
			// Reading PhonesExt and EmailsExt through their getters builds them first when they
			// are null, so the clone gets lists even when the original's caches were not yet
			// filled.
			clone._phonesExt = this.PhonesExt.Select(p => CUtils.CopyObject<CPhoneExt, CPhoneExt>(p)).ToList();
			clone._emailsExt = this.EmailsExt.Select(m => CUtils.CopyObject<CContactInfo, CContactInfo>(m)).ToList();
			clone.Command_SetDefaultPhone = new DelegateCommand<CPhoneExt>(clone.onSetDefaultPhone);
			return clone;
		}
		/// <summary>
		/// Refresh supervision message
		/// </summary>
		public void RefreshContactMessage()
		{
			try
			{
				// ContactMessage is recomputed on each read, so raising the notification makes
				// bindings pick up new supervision, calendar or presence text.
				this.OnPropertyChanged("ContactMessage");
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}
		/// <summary>
		/// Refresh rule info
		/// </summary>
		public void RefreshRuleInfo()
		{
			try
			{
				// Only RuleInfo is notified; IsRuleInfo is notified only through the RuleInfo
				// setter.
				this.OnPropertyChanged("RuleInfo");
			}
			catch(Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		/// <summary>
		/// Get PhoneExt from phone and Devices
		/// </summary>
		/// <param name="phones"></param>
		/// <param name="devices"></param>
		/// <returns></returns>
		private List<CPhoneExt> getPhonesExtByPhonesAndDevices(List<CContactInfo> phones, List<CDevice> devices)
		{
			var phonesExt = new List<CPhoneExt>();

			try
			{
				// Null or empty input yields an empty list, and null entries are skipped.
				if (phones != null && phones.Count > 0)
				{
					foreach(var phone in phones)
					{
						if(phone != null)
						{
							var phoneEx = CUtils.CopyObject<CPhoneExt, CContactInfo>(phone);
							// With devices, a phone is supervisable when some device number equals
							// its value; without devices, when its value is shorter than
							// CDataUtils.NumerotationPlanLength.
							phoneEx.IsSupervisable = devices != null && devices.Count > 0 ? devices.FirstOrDefault(u => u.Number == phone.Value) != null : phone.Value.Length < CDataUtils.NumerotationPlanLength;

							if (this.PersonalInfos != null)
							{
								var defaultPhone = PersonalInfos.DefaultPhone;
								if (!string.IsNullOrEmpty(defaultPhone))
								{
									// Only the part before the first underscore is matched. A
									// stored default of "100_x" makes every phone whose Key
									// contains "100", or whose Value equals "100", default. A
									// stored "_x" gives an empty first part and marks the phone
									// not default. If PersonalInfos or its default is empty,
									// IsDefault is left as the copy produced it.
									var parts = defaultPhone.Split('_');
									if(parts != null && parts.Length > 0 && !string.IsNullOrEmpty(parts[0]))
									{
										defaultPhone = parts[0];
										phoneEx.IsDefault = phone.Key.Contains(defaultPhone) || phone.Value == defaultPhone;
									}
									else
									{
										phoneEx.IsDefault = false;
									}
								}
							}
							// Set only by an exact device-number match, and false when no devices
							// are given.
							phoneEx.IsCTI = devices != null && devices.Count > 0 ? devices.FirstOrDefault(u => u.Number == phone.Value) != null : false;
							phonesExt.Add(phoneEx);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// An exception stops the loop, and the phones added so far are returned.
				CLogger.Error(ex);
			}
			return phonesExt;
		}
		/// <summary>
		/// Default phone without __user_phone
		/// </summary>
		/// <returns></returns>
		private string getDefaultPhone()
		{
			string defaultPhone = string.Empty;
			try
			{
				if(this.PersonalInfos != null)
				{
					var personalDefaultPhone = this.PersonalInfos.DefaultPhone;
					if (!string.IsNullOrEmpty(personalDefaultPhone))
					{
						// A stored default that contains an underscore is resolved to a phone
						// value. The part before the first underscore is searched for in the keys
						// of Phones. The first phone whose Key contains it supplies the result and
						// also overwrites PersonalInfos.DefaultPhone, so later reads take the
						// plain branch. For example, "7_a" finds a phone keyed "k7" and returns
						// that phone's value.
						if (personalDefaultPhone.Contains('_'))
						{
							foreach (var phone in this.Phones)
							{
								if (!string.IsNullOrEmpty(personalDefaultPhone))
								{
									var parts = personalDefaultPhone.Split('_');
									if (parts != null && parts.Length > 0 && !string.IsNullOrEmpty(parts[0]))
									{
										personalDefaultPhone = parts[0];
										if (phone.Key.Contains(personalDefaultPhone))
										{
											defaultPhone = phone.Value;
											this.PersonalInfos.DefaultPhone = phone.Value;
											break;
										}
									}
								}
							}
						}
						else
						{
							// Without an underscore, the stored text is returned as is.
							defaultPhone = personalDefaultPhone;
						}
					}
					// Falls back to the first phone line when nothing matched; with no
					// PersonalInfos the result stays empty.
					if (string.IsNullOrEmpty(defaultPhone))
					{
						defaultPhone = this.PhonesExt != null && this.PhonesExt.Count > 0 ? this.PhonesExt[0].Value : "";
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, and the value found so far, possibly empty, is returned.
				CLogger.Error(ex);
				
			}
			return defaultPhone;
		}
		/// <summary>
		/// This methods get a short sentence to be displayed for calendar.
		/// </summary>
		/// <returns></returns>
		private string getShortCalendarMessage()
		{
			// The text starts empty, so every non-empty result begins with a space.
			string calendarInfo = string.Empty;

			try
			{
				if(this.Calendar != null)
				{
					// Subtracting one second makes an end at midnight count as the day before. For
					// example, an end at 00:00 tomorrow gives the all-day text, an end at 17:30
					// today gives "until 17:30", and an end on a later day gives "up to" that
					// date.
					if (this.Calendar.End.ToLocalTime().AddSeconds(-1).Date == DateTime.Now.Date)
					{
						// The comparison with "00:00" relies on the short time text of the current
						// culture.
						if (this.Calendar.End.ToLocalTime().ToShortTimeString() == "00:00")
							calendarInfo += " " + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "AllDay", LocalizeDictionary.Instance.Culture).ToLower();
						else
							calendarInfo = $"{calendarInfo} {LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Until", LocalizeDictionary.Instance.Culture).ToLower()} {this.Calendar.End.ToLocalTime().ToShortTimeString()}";
					}
					else
					{
						calendarInfo = $"{calendarInfo} {LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "UpTo", LocalizeDictionary.Instance.Culture).ToLower()} {this.Calendar.End.ToLocalTime().ToShortDateString()}";
					}
				}
			}
			catch(Exception ex)
			{
				CLogger.Error(ex);
			}
			return calendarInfo;
		}
		/// <summary>
		/// Format calendar text
		/// </summary>
		/// <returns></returns>
		private string getCalendarText()
		{
			string calendarText = string.Empty;

			try
			{
				if (this.Calendar != null)
				{
					// Private entries show a localized label instead of their summary, and a
					// non-empty label or summary gets a trailing comma before the time part.
					if (this.Calendar.IsPrivate)
						calendarText = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "RDVPrivate", LocalizeDictionary.Instance.Culture).ToLower();
					else
						calendarText = Calendar.Summary;

					if (!string.IsNullOrEmpty(calendarText))
						calendarText += ",";

					if (this.Calendar.End.ToLocalTime().AddSeconds(-1).Date == DateTime.Now.Date)
					{
						if (this.Calendar.End.ToLocalTime().ToShortTimeString() == "00:00")
							calendarText+= " " + LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "AllDay", LocalizeDictionary.Instance.Culture).ToLower();
						else
							calendarText = $"{calendarText} {LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "Until", LocalizeDictionary.Instance.Culture).ToLower()} {this.Calendar.End.ToLocalTime().ToShortTimeString()}";
					}
					else
					{
						// Entries ending on a later day also show the time unless it is midnight;
						// the At text is not lower-cased, unlike the other labels.
						calendarText =  $"{calendarText} {LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "UpTo", LocalizeDictionary.Instance.Culture).ToLower()} {this.Calendar.End.ToLocalTime().ToShortDateString()}";
						if (this.Calendar.End.ToLocalTime().ToShortTimeString() != "00:00")
							calendarText = $"{calendarText} {LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "At", LocalizeDictionary.Instance.Culture)} {this.Calendar.End.ToLocalTime().ToShortTimeString()}";
					}
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return calendarText;
		}

		/// <summary>
		/// Get the key of the default phone.
		/// </summary>
		/// <param name="phone"></param>
		/// <returns></returns>
		private string getphoneKeyByPhoneExt(CPhoneExt phone)
		{
			string result = string.Empty;
			try
			{
				// The phone's Value, not its Key, is returned, and a null phone gives an empty
				// string.
				if (phone != null)
					result = phone.Value;
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return result;
		}

		/// <summary>
		/// Return the lastname .
		/// </summary>
		/// <returns>Name contact</returns>
		public override string ToString()
		{
			// Formatted as the last name, a bar, then the first name.
			return $"{this.Lastname} | {this.Firstname}";
		}
	}
}
