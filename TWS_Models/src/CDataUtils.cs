/*
 * Holds session-wide state in static members: server name, credentials, authentication tokens, the
 * user profile and alerter settings. It also has helpers that turn presence and call state into
 * display values. Several getters fetch lazily from CWebServicesManager. UserProfile reads Token,
 * and Token uses ServerName, UserName and Password, so those must be set before Token, or anything
 * that needs it, is first read. A failed token fetch leaves the cache empty so the next read tries
 * again, while TokenError keeps a localized message for the last failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvirex.TWS.GenericClass;
using TWS_Constants;
using DorsaLix;
using TWS_Logger;
using TWS_Models.Contact;
using TWS_Models.WebManager;
using TWS_Security;
using System.Windows.Media;
using WPFLocalizeExtension.Engine;
using System.Security.Principal;

namespace TWS_Models
{
    public class CDataUtils
    {
        #region AlerterInformation

        public static CAlerterInformation AlerterInformation { get; set; }

        public static void InitAlerterInformation(string alerterMode, string alerterUrl, string width, string height)
        {
            // Reading Token here may first fetch the token. Width and height go through
            // Double.Parse, which uses the current culture and throws on non-numeric text. Nothing
            // here catches that, and AlerterInformation then keeps its previous value.
            AlerterInformation = new CAlerterInformation()
                                        {
                                            AlerterTemplate =  CWebServicesManager.Instance.User.Client.TWS_GetMyAlerter(Token),
                                            AlerterMode = alerterMode,
                                            AlerterUrl = alerterUrl,
                                            Width = Double.Parse(width),
                                            Height = Double.Parse(height)
                                        };
        }
        #endregion


        private static string _serverName = "localhost";

        public static int NumerotationPlanLength = 6;

        public static string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        public static string TokenError { 
            get
            {
                return _tokenError;
            }
            set
            {
                try
                {
                    // Every value, null included, is logged as an error first.
                    CLogger.Error(value);
                    if (value != null)
                    {
                        // The first space-separated word is used as the resource key, so "key
                        // rest" becomes the localized text for "key". A null value leaves the
                        // previous message in place. If the lookup throws, the raw value is kept.
                        string[] erreur = value.Split(' ');
                        _tokenError = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", erreur[0], LocalizeDictionary.Instance.Culture);
                    }

                }
                catch (Exception)
                {
                    _tokenError = value;
                    
                }


            } 
        }

        private static string _tokenError = string.Empty;

        public static string AuthMethod { 
            get
            {
                // Fetched from the server with the current Windows account name, then cached. The
                // fetch repeats only while the cache holds the empty string, so a null returned by
                // the server is kept and returned on later reads.
                if (_authMethod == string.Empty)
                {
                    string windowsUserName = WindowsIdentity.GetCurrent().Name;
                    _authMethod = CWebServicesManager.Instance.User.Client.TWS_GetAutoConnectInfos(windowsUserName).AuthMethods;
                }
                return _authMethod;
                
            }
            set
            {
                _authMethod = value;
            }
        }

        private static string _authMethod = string.Empty;

        private static string _token = string.Empty;
        

        public static string Token { 
            get
            {
                // An empty cache means there is no token yet. The getter asks the User client with
                // an Admin-scope key built from ServerName and the stored credentials, and on a
                // null result retries once through the UserAuth client. The first call's
                // ErrorMessage is written to TokenError even when a token comes back. If both
                // calls fail, or a call throws, the cache stays empty and the next read tries
                // again.
                if (_token == string.Empty)
                    try
                    {
                        CLogger.Info("Token - CApiKeysManager.Create(ServerName) ");
                        CResult<CToken> token = CWebServicesManager.Instance.User.Client.TWS_GetMyToken2(CApiKeysManager.Create(ServerName, EApiKeyScope.Admin)
                                   , UserName, Password);
                        CLogger.Info("get token");
                        TokenError = token.ErrorMessage;
                        if (token.Result == null)
                        {
                            CLogger.Warn("GetMyToken no Auth == null");
                            token = CWebServicesManager.Instance.UserAuth.Client.TWS_GetMyToken2(CApiKeysManager.Create(ServerName, EApiKeyScope.Admin)
                                  , UserName, Password);

                            if (token.Result == null)
                            {
                                _token = string.Empty;
                                TokenError = token.ErrorMessage;
                            }
                            else
                                _token = token.Result.Guid;

                        }
                        else
                            _token = token.Result.Guid;
                  
                    }
                    catch (Exception ex)
                    {
                        _token = string.Empty;
                        // The enum name becomes the key that the TokenError setter looks up in the
                        // resources.
                        TokenError = CEnum.EError.serverException.ToString();
                        CLogger.Error(ex);
                    }
                return _token; 
            }
            set
            {
                CLogger.Info("Set Token");
                // Only whether the old and new values are empty is logged, never the token text.
                CLogger.Info("Set Token value : " + (string.IsNullOrEmpty(value) ? "empty" : "***"));
                CLogger.Info("Set Token CDataUtils._token : " + (string.IsNullOrEmpty(_token) ? "empty" : "***"));
                _token = value;
            }
        }

        private static string _superToken = string.Empty;
        public static string SuperToken { 
            get
            {
                // Unlike Token, nothing is cached: every read asks the server for a
                // SuperAdmin-scope token. A value assigned through the setter is replaced on the
                // next read, and any failure returns the empty string.
                try
                {
                    CResult<CToken> token = CWebServicesManager.Instance.User.Client.TWS_GetMyToken2(CApiKeysManager.Create(ServerName, EApiKeyScope.SuperAdmin)
                        , UserName, Password);
                    if (token.Result == null)
                    {
                        _superToken = string.Empty;
                        CLogger.Error(token.ErrorMessage);
                    }
                    else
                        _superToken = token.Result.Guid;
                    
                }
                catch (Exception ex)
                {
                    _superToken = string.Empty;
                    CLogger.Error(ex);
                }
                return _superToken;
            }
            set
            {
                _superToken = value; 
            }
        } 



        private static DorsaLix.CUserProfile _userProfile;

        public static DorsaLix.CUserProfile UserProfile
        {
            get
            {
                // Fetched with Token on first read. A null answer is not kept, so later reads ask
                // again, and assigning null forces a new fetch.
                if (_userProfile == null)
                    _userProfile = CWebServicesManager.Instance.User.Client.TWS_GetMyProfile(Token);
                return _userProfile;
            }
            set
            {
                _userProfile = value;
            }
        }
        
        private static string _userName = string.Empty;

        public static string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private static string _password = string.Empty;
        
        public static string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        #region Octopus
        public static CPresenceInfo CurrentTwsPresence { get; set; }
        #endregion

        public static string GlobalPresence(CContactExt contact, bool? isTWS, bool? isCalendar, bool? isTelephony)
        {
            try
            {
                // When no flag is given, all three come from the profile's TWS_SmartAttendant
                // parameters, each compared as lowercase "true". This reads the field rather than
                // the UserProfile property, so no fetch happens here. A missing profile or
                // parameter throws and ends in the green result. When only some flags are given,
                // the null ones count as off.
                if (!isTWS.HasValue && !isCalendar.HasValue && !isTelephony.HasValue)
                {
                    List<CMiniParameter> cMiniParameters =
                        _userProfile.Parameters.Where(u => u.Category == "TWS_SmartAttendant").ToList();
                    isTWS = cMiniParameters.FirstOrDefault(u => u.Name == "IsTWSPresence").Value.ToLower() == "true";
                    isCalendar = cMiniParameters.FirstOrDefault(u => u.Name == "IsCalendarPresence").Value.ToLower() == "true";
                    isTelephony = cMiniParameters.FirstOrDefault(u => u.Name == "IsTelephonyPresence").Value.ToLower() == "true"; 
                }


                // Crimson is returned when any enabled source shows the contact unavailable: an
                // established call, TWS status OFFLINE, calendar OOF, or calendar BUSY while TWS
                // says ABSENT. Otherwise the result is LimeGreen. The method returns the brush's
                // colour text, not the brush itself.
                if (isTelephony == true && contact.ConnectionState == EConnectionState.CallStateEstablished)
                    return Brushes.Crimson.ToString();
                if (isTWS == true && contact.PresenceTWS != null && contact.PresenceTWS.StatusBusy == "OFFLINE")
                    return Brushes.Crimson.ToString();
                if (isCalendar == true && contact.Calendar != null)
                {
                    if (contact.Calendar.StatusBusy == "OOF")
                        return Brushes.Crimson.ToString();
                    else if (contact.Calendar.StatusBusy == "BUSY" && isTWS == true && contact.PresenceTWS.StatusBusy == "ABSENT")
                        return Brushes.Crimson.ToString();
                }
                return Brushes.LimeGreen.ToString();   
            }
            catch 
            {
                return Brushes.LimeGreen.ToString();   
            }
            


        }

        public static string GetSupervisionMessage(CGenericConnectionSupervision cgcs)
        {
            string result = string.Empty;
            try
            {
                CLogger.Info("GetSupervisionMessage");
                if (cgcs != null)
                {
                    // Only the first user is used. The name is "Lastname Firstname", or the last
                    // name alone when there is no first name. If that is blank, the company is
                    // used instead. An empty m_Users array throws, and the catch returns the empty
                    // string.
                    if (cgcs.m_Users != null && cgcs.m_Users[0] != null)
                    {
                        if (string.IsNullOrEmpty(cgcs.m_Users[0].Firstname))
                        {
                            result = cgcs.m_Users[0].Lastname;
                        }
                        else
                        {
                            result = cgcs.m_Users[0].Lastname + " " + cgcs.m_Users[0].Firstname;
                        }

                        if (string.IsNullOrEmpty(result) || string.IsNullOrEmpty(result.Trim()))
                        {
                            if (!string.IsNullOrEmpty(cgcs.m_Users[0].Company))
                            {
                                result = cgcs.m_Users[0].Company;
                            }
                        }
                        CLogger.Info("(cgcs.m_Users != null && cgcs.m_Users[0] != null)");
                    }


                    if (!string.IsNullOrEmpty(result))
                    {
                        result = result.Trim();
                        
                        // The trimmed name replaces {0} in the localized CallFrom template for an
                        // alerting call, or in the SpeakingWith template for an established one.
                        // For example, last "L" and first "F" while alerting gives the CallFrom
                        // text with "L F" in it. Any other state returns the bare name.
                        if (cgcs.m_currentState == EConnectionState.CallStateAlerting)
                        {
                            result = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "CallFrom", LocalizeDictionary.Instance.Culture).Replace("{0}", result);
                            CLogger.Info("GetSupervisionMessage delivered");
                        }
                        else if (cgcs.m_currentState == EConnectionState.CallStateEstablished)
                        {
                            result = LocalizeDictionary.Instance.GetLocalizedObject<string>("SOLRIREN", "resources", "SpeakingWith", LocalizeDictionary.Instance.Culture).Replace("{0}", result);
                            CLogger.Info("GetSupervisionMessage established");
                        }
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }

            }
            catch (Exception ex)
            {
                CLogger.Error(ex);
                return string.Empty;
            }

            return result;
        }

        public static bool SetCanTransfert(CGenericUser[] users, CContactExt contact)
        {
            try
            {
                // Only the first non-null user decides: the result is true when its PersonGuid
                // differs from the contact's. A null or empty array, an array of nulls, or an
                // exception such as a null contact gives false.
                if (users != null && users.Length > 0)
                {
                    foreach (CGenericUser generic in users)
                    {
                        if (generic != null)
                        {
                           return generic.PersonGuid != contact.PersonGuid;
                        }
                    }
                }
                else return false;
            }
            catch (Exception ex)
            {
                CLogger.Error("CRelationCalls - SetCanTransfert : " +ex.Message);
            }
            return false;
        }
        

    }
}
