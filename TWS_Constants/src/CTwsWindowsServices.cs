/*
 * Holds the product's Windows service names and chooses which of them a set of PBX types needs.
 * The names live in private static fields exposed through read-only properties. AppSharing is the
 * exception, because it can be replaced at runtime. GetByPbxType walks the given types, appends
 * the services each one needs, and removes duplicates before returning.
 */
using System.Collections.Generic;
using System.Linq;

namespace TWS_Constants
{
    public class CTwsWindowsServices
    {
        #region static attributes

        /// <summary>
        /// Service name strings returned by the properties below.
        /// </summary>
        private static string _database = "TWS4$DorsaLix";
        private static string _web = "TWS4$TWS_WebServices";
        private static string _toolkit = "TWS4$TWS_ToolkitWebServices";
        private static string _vti = "TWS4$TWS_VTIXMLServices";
        private static string _script = "TWS4$TWS_ScriptServices";
        private static string _media = "TWS4$TWS_MediaServices";
        private static string _generic = "TWS4$TWS_GenericServices";
        private static string _flash = "TWS4$TWS_FlashServices";
        private static string _event = "TWS4$TWS_EventServices";
        private static string _csta = "TWS4$TWS_CSTAServices";
        private static string _jtapi = "TWS4$TWS_JTAPIServices";
        private static string _mitai = "TWS4$TWS_MiTaiServices";
        private static string _atns = "TWS4$TWS_ATNSServices";
        private static string _atpc3 = "TWS4$TWS_ATPC3Services";
        private static string _recorder = "TWS4$TWS_IpRecorderServices";
        private static string _telenor = "TWS4$TWS_TelenorServices";
        private static string _conference = "TWS4$TWS_ConferenceServices";
        private static string _appSharing = "TWS4$TWS_AppSharingRouterServices";
        private static string _browser = "TWS4$TWS_BrowserServices";
        #endregion
        
        #region static properties

        public static string Database { get { return _database; } }
        public static string Web { get { return _web; } }
        public static string Toolkit { get { return _toolkit; } }
        public static string Vti { get { return _vti; } }
        public static string Script { get { return _script; } }
        public static string Media { get { return _media; } }
        public static string Generic { get { return _generic; } }
        public static string Flash { get { return _flash; } }
        public static string Event { get { return _event; } }
        public static string Csta { get { return _csta; } }
        public static string Jtapi { get { return _jtapi; } }
        public static string Mitai { get { return _mitai; } }
        public static string Atns { get { return _atns; } }
        public static string Atpc3 { get { return _atpc3; } }
        public static string Recorder { get { return _recorder; } }
        public static string Telenor { get { return _telenor; } }
        public static string Conference { get { return _conference; } }
        /// <summary>
        /// The only writable name; later reads return the new value.
        /// </summary>
        public static string AppSharing { get { return _appSharing; } set { _appSharing = value; } }
        public static string Browser { get { return _browser; } }
        #endregion

        #region static public methods

        /// <summary>
        /// Every type except the two in the first case adds Csta, and unlisted types add Csta
        /// alone. Example: one type from the third case and one from the fourth give Jtapi, Csta,
        /// Mitai, Csta, which Distinct reduces to Jtapi, Csta, Mitai.
        /// </summary>
        public static string[] GetByPbxType(EPbxType[] pbxTypes)
        {
            List<string> servicesName = new List<string>();
            try
            {
                // A null array makes this foreach throw, and the empty catch turns that into an
                // empty result.
                foreach (EPbxType pbxType in pbxTypes)
                {
                    switch (pbxType)
                    {
                        case EPbxType.ASCOTEL:
                        case EPbxType.A400:
                            servicesName.Add(Atpc3);
                            break;
                        case EPbxType.AASTRA:
                            servicesName.Add(Vti);
                            servicesName.Add(Csta);
                            break;
                        case EPbxType.CISCO:
                            servicesName.Add(Jtapi);
                            servicesName.Add(Csta);
                            break;
                        case EPbxType.MITEL:
                            servicesName.Add(Mitai);
                            servicesName.Add(Csta);
                            break;
                        default:
                            servicesName.Add(Csta);
                            break;
                    }
                }
            }
            catch
            {

            }
            // Duplicates are removed while the first-seen order is kept, so services from earlier
            // types come first.
            return servicesName.Distinct().ToArray();
        }
        #endregion
    }
}
