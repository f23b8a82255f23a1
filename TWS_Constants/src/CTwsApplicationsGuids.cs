/*
 * Maps short application names to GUID strings and back again. Each application has a public
 * static property over a private field. Both lookups find these properties by reflection, so a
 * value replaced through a setter is what later calls see. Get ignores the first four characters
 * of a short name, and Parse builds names by prefixing "TWS-" to the property name.
 * GetClientApplications returns a fixed subset of the values, with one optional member.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TWS_Constants
{
    public class CTwsApplicationsGuids
    {
        /// <summary>
        /// Default GUID strings, one per application. The public properties below read and write
        /// these fields.
        /// </summary>
        private static string _cal = "11111111-0001-ffff-ffff-ffffffffffff";
        private static string _alt = "11111111-0002-ffff-ffff-ffffffffffff";
        private static string _php = "11111111-0003-ffff-ffff-ffffffffffff";
        private static string _vip = "11111111-0004-ffff-ffff-ffffffffffff";
        private static string _mal = "11111111-0005-ffff-ffff-ffffffffffff";
        private static string _rul = "11111111-0006-ffff-ffff-ffffffffffff";
        private static string _rec = "11111111-0007-ffff-ffff-ffffffffffff";
        private static string _vis = "11111111-0008-ffff-ffff-ffffffffffff";
        private static string _sta = "11111111-0009-ffff-ffff-ffffffffffff";
        private static string _ste = "11111111-000a-ffff-ffff-ffffffffffff";
        private static string _omk = "11111111-000b-ffff-ffff-ffffffffffff";
        private static string _cnv = "11111111-000c-ffff-ffff-ffffffffffff";
        private static string _cnf = "11111111-000d-ffff-ffff-ffffffffffff";
        private static string _tlk = "11111111-000e-ffff-ffff-ffffffffffff";
        private static string _por = "11111111-000f-ffff-ffff-ffffffffffff";
        private static string _nvw = "11111111-0010-ffff-ffff-ffffffffffff";
        private static string _edy = "11111111-0011-ffff-ffff-ffffffffffff";
        private static string _rcc = "11111111-0012-ffff-ffff-ffffffffffff";
        private static string _srv = "11111111-0013-ffff-ffff-ffffffffffff";
        private static string _msr = "11111111-0014-ffff-ffff-ffffffffffff";
        private static string _smt = "11111111-0015-ffff-ffff-ffffffffffff";
        private static string _slf = "11111111-001a-ffff-ffff-ffffffffffff";

        /// <summary>
        /// Property names must stay upper case and three letters long. Get looks them up by the
        /// upper-cased last three characters of a seven-character name, and Parse returns the
        /// property name itself.
        /// </summary>
        public static string CAL { get { return _cal; } set { _cal = value; } }
        public static string ALT { get { return _alt; } set { _alt = value; } }
        public static string PHP { get { return _php; } set { _php = value; } }
        public static string VIP { get { return _vip; } set { _vip = value; } }
        public static string MAL { get { return _mal; } set { _mal = value; } }
        public static string RUL { get { return _rul; } set { _rul = value; } }
        public static string REC { get { return _rec; } set { _rec = value; } }
        public static string VIS { get { return _vis; } set { _vis = value; } }
        public static string STA { get { return _sta; } set { _sta = value; } }
        public static string STE { get { return _ste; } set { _ste = value; } }
        public static string OMK { get { return _omk; } set { _omk = value; } }
        public static string CNV { get { return _cnv; } set { _cnv = value; } }
        public static string CNF { get { return _cnf; } set { _cnf = value; } }
        public static string TLK { get { return _tlk; } set { _tlk = value; } }
        public static string POR { get { return _por; } set { _por = value; } }
        public static string NVW { get { return _nvw; } set { _nvw = value; } }
        public static string EDY { get { return _edy; } set { _edy = value; } }
        public static string RCC { get { return _rcc; } set { _rcc = value; } }
        public static string SRV { get { return _srv; } set { _srv = value; } }
        public static string MSR { get { return _msr; } set { _msr = value; } }
        public static string SMT { get { return _smt; } set { _smt = value; } }
        public static string SLF { get { return _slf; } set { _slf = value; } }

        /// <summary>
        /// Retournez la guid de l'application associée à l'application demandée.
        /// </summary>
        /// <param name="applicationShortName"> nom court d'une application TWS</param>
        /// <returns>guid de l'application</returns>
        public static string Get(string applicationShortName)
        {
            string result = null;
            if (applicationShortName != null)
            {
                // Only seven-character names are accepted, and the first four characters are
                // skipped unchecked, so "TWS-cal" and "XYZ-CAL" both resolve to CAL. Other
                // lengths, null, or a name with no matching property give null.
                if (applicationShortName.Length == 7)
                {
                    string appShortName = (applicationShortName.Substring(4).ToUpper());
                    PropertyInfo pi = typeof(CTwsApplicationsGuids).GetProperty(appShortName);
                    if (pi != null)
                    {
                        // GetValue with a null target reads the static property and returns its
                        // current value.
                        result = pi.GetValue(null, null).ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retournez le nom de l'application associé à la guid
        /// </summary>
        /// <param name="guidApplication">guid de l'application</param>
        /// <returns>nom court d'une application TWS</returns>
        public static string Parse(string guidApplication)
        {
            string result = null;
            if (!string.IsNullOrEmpty(guidApplication))
            {
                // Only the input is lower-cased. Stored values are compared exactly as they are,
                // so a match needs them in lower case as well.
                guidApplication = guidApplication.ToLower();
                
                // The first matching property ends the scan. If two properties held the same
                // value, the name returned depends on the order in which reflection lists them.
                PropertyInfo[] pis = typeof(CTwsApplicationsGuids).GetProperties();
                foreach (PropertyInfo pi in pis)
                {
                    if (pi.GetValue(null, null).ToString() == guidApplication)
                    {
                        result = "TWS-" + pi.Name;
                        break;
                    }
                }
            }
            return result; 
        }

        /// <summary>
        /// Translates each GUID, drops those with no match, and removes duplicate names, so several
        /// GUIDs for one application give a single entry.
        /// </summary>
        public static string[] Parse(string[] guidsApplications)
        {
            List<string> result = new List<string>();
            foreach (string guid in guidsApplications)
            {
                string shortName = Parse(guid);
                if (!string.IsNullOrWhiteSpace(shortName))
                {
                    result.Add(shortName);
                }
            }
            return result.Distinct().ToArray();
        }

        /// <summary>
        /// Always includes the CAL, SMT, SRV and SLF values, plus OMK when allClickToCallApps is
        /// true. Distinct only matters if setters have made two of them equal.
        /// </summary>
        public static string[] GetClientApplications(bool allClickToCallApps)
        {
            List<string> result = new List<string>();
            result.Add(CAL);
            result.Add(SMT);
            result.Add(SRV);
            result.Add(SLF);

            if (allClickToCallApps)
            {
                result.Add(OMK);
            }

            return result.Distinct().ToArray();
        }
    }
}
