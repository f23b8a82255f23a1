/*
 * Frames and inspects messages in a byte-stream protocol. It supplies shared delimiter and audit
 * byte arrays, which are built lazily, and it pulls values out of simple tag pairs in a message.
 * Every conversion between bytes and text goes through the MsgEncoding property, which falls back
 * to UTF-8 while no encoding name is stored. Each encoded array is built on first access and
 * cached, so it keeps the encoding that was in effect at that moment. The tag lookups accept bytes
 * or text and return an empty string, or false, when their tags are not found.
 */
using System;
using System.Linq;
using System.Text;

namespace TWS_Constants
{
    /// <summary>
    /// contains delimiters used by TWS PC server and TWS toolkit 
    /// specific message formats - delimiter between messages, delimiter for special messages
    /// </summary>
    public class CDelimiter
    {
        /// <summary>
        /// Caches for the lazily built arrays below. Once filled, each one is returned as the same
        /// instance on every read.
        /// </summary>
        private static byte[] _oneZeroDelimiter;
        private static byte[] _zeroDelimiter;
        private static byte[] _staticDelimiter;
        private static byte[] _auditBuffer;
        private static byte[] _auditDelimiterBuffer;
        /// <summary>
        /// Encoding name shared by all members. Null or empty means UTF-8 is used, as resolved by
        /// MsgEncoding.
        /// </summary>
        private static string _msgEncoding;
        
        /// <summary>
        /// Tag pairs searched for by the lookup methods. Matching runs on upper-cased text, so the
        /// tags are found in any letter case.
        /// </summary>
        private const string STRINITB = "<TWS_WaitForGenericEvent>";
        private const string STRINITE = "</TWS_WaitForGenericEvent>";
        private const string STRTOKENB = "<TOKENGUID>";
        private const string STRTOKENE = "</TOKENGUID>";
        private const string STRMOBILEB = "<MOBILEGUID>";
        private const string STRMOBILEE = "</MOBILEGUID>";
		private const string STRUSRGUIDB = "<USERGUID>";
        private const string STRUSRGUIDE = "</USERGUID>";
        private const string STROBJGUIDB = "<OBJECTGUID>";
        private const string STROBJGUIDE = "</OBJECTGUID>";
        private const string STREVENTTYPEB = "<EVENTTYPE>";
        private const string STREVENTTYPEE = "</EVENTTYPE>";

        /// <summary>
        /// Writes the shared static encoding name directly, bypassing the set-once rule of the
        /// MsgEncoding setter. Constructing any instance therefore changes the encoding for every
        /// static member, while arrays already cached keep their old bytes.
        /// </summary>
        public CDelimiter(string msgEncoding)
        {
            _msgEncoding = msgEncoding;
        }

        /// <summary>
        /// Decodes the whole array with the current MsgEncoding. Any exception, including an
        /// unknown encoding name or a null array, is swallowed and the empty string is returned.
        /// </summary>
        public static string GetString(byte[] buf)
        {
            string result = string.Empty;
            try
            {
                result = System.Text.Encoding.GetEncoding(MsgEncoding).GetString(buf, 0, buf.Length);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Accepts a byte array, which is decoded first, or a string; any other type, or null,
        /// yields false. The result is true only when the text starts with the opening tag and the
        /// first occurrence of the closing tag ends at the last character, compared without case.
        /// Example: a 60-character message must have the 26-character closing tag at index 34.
        /// </summary>
        public static bool IsStringWaitForGenericEvent(object buf)
        {
            bool result = false;
            object buffer = buf;
            if (buffer is Byte[])
            {
                buffer = System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString((Byte[])buf, 0, ((Byte[])buf).Length);
            }
            if (buffer is String)
            {
                int initb = ((string)buffer).ToUpper().IndexOf(STRINITB.ToUpper());
                int inite = ((string)buffer).ToUpper().IndexOf(STRINITE.ToUpper());
                result = (initb == 0) && (inite == ((string)buffer).Length - STRINITE.Length);
                }
            return result;
        }

        /// <summary>
        /// Returns the text between the first opening and first closing token tag, keeping its
        /// original case. It returns empty when either tag is missing or the input is neither bytes
        /// nor a string. Example: "&lt;tokenguid&gt;abc&lt;/tokenguid&gt;" gives begin 0 and end
        /// 14, so Substring(11, 3) returns "abc".
        /// </summary>
        public static string GetTokenGuid(object buf)
        {
            string result = string.Empty;
            object buffer = buf;
            if (buffer is Byte[])
            {
                buffer = System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString((Byte[])buf, 0, ((Byte[])buf).Length);
            }
            if (buffer is String)
            {
                int tokenb = ((string)buffer).ToUpper().IndexOf(STRTOKENB);
                int tokene = ((string)buffer).ToUpper().IndexOf(STRTOKENE);
                if (tokenb >= 0 && tokene >= 0)
                {
                    // A closing tag placed before the opening tag gives a negative length, which
                    // Substring rejects by throwing.
                    result = ((string)buffer).Substring(tokenb + STRTOKENB.Length, tokene - (tokenb + STRTOKENB.Length));
                }
            }
            return result;
        }

        /// <summary>
        /// Same extraction as GetTokenGuid, applied to the mobile tag pair.
        /// </summary>
        public static string GetMobileGuid(object buf)
        {
            string result = string.Empty;
            object buffer = buf;
            if (buffer is Byte[])
            {
                buffer = System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString((Byte[])buf, 0, ((Byte[])buf).Length);
            }
            if (buffer is String)
            {
                int mobileb = ((string)buffer).ToUpper().IndexOf(STRMOBILEB);
                int mobilee = ((string)buffer).ToUpper().IndexOf(STRMOBILEE);
                if (mobileb >= 0 && mobilee >= 0)
                {
                    result = ((string)buffer).Substring(mobileb + STRMOBILEB.Length, mobilee - (mobileb + STRMOBILEB.Length));
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes with the current MsgEncoding, then delegates to the string overload.
        /// </summary>
        public static string GetObjectGuid(byte[] buf)
        {
            return GetObjectGuid(System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString(buf, 0, buf.Length));
        }

        /// <summary>
        /// Searches an upper-cased copy for the tags but cuts the value from the original string,
        /// so the value keeps its case. Returns empty when either tag is absent.
        /// </summary>
        public static string GetObjectGuid(string s)
        {
            string result = string.Empty;
            int objguidb = s.ToUpper().IndexOf(STROBJGUIDB);
            int objguide = s.ToUpper().IndexOf(STROBJGUIDE);
            if (objguidb >= 0 && objguide >= 0)
            {
                result = s.Substring(objguidb + STROBJGUIDB.Length, objguide - (objguidb + STROBJGUIDB.Length));
            }
            return result;
        }

        public static string GetEventType(byte[] buf)
        {
            return GetEventType(System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString(buf, 0, buf.Length));
        }

        /// <summary>
        /// Same extraction as GetObjectGuid, applied to the event-type tag pair.
        /// </summary>
        public static string GetEventType(string s)
        {
            string result = string.Empty;
            int eventtypeb = s.ToUpper().IndexOf(STREVENTTYPEB);
            int eventtypee = s.ToUpper().IndexOf(STREVENTTYPEE);
            if (eventtypeb >= 0 && eventtypee >= 0)
            {
                result = s.Substring(eventtypeb + STREVENTTYPEB.Length, eventtypee - (eventtypeb + STREVENTTYPEB.Length));
            }
            return result;
        }
        
        public static string GetUserGuid(byte[] buf)
        {
            return GetUserGuid(System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetString(buf, 0, buf.Length));
        }
 
        /// <summary>
        /// Same extraction as GetObjectGuid, applied to the user tag pair.
        /// </summary>
        public static string GetUserGuid(string s)
        {
            string result = string.Empty;
            int usrguidb = s.ToUpper().IndexOf(STRUSRGUIDB);
            int usrguide = s.ToUpper().IndexOf(STRUSRGUIDE);
            if (usrguidb >= 0 && usrguide >= 0)
            {
                result = s.Substring(usrguidb + STRUSRGUIDB.Length, usrguide - (usrguidb + STRUSRGUIDB.Length));
            }
            return result;
        }

        /// <summary>
        /// ONEZERODDELIMITER - used by TWS PC Server
        /// one zero delimiter 
        /// </summary>
        public static byte[] ONEZERODELIMITER
        {
            // Built once as a one-element array holding a zero byte. All callers share this
            // instance, so writing into it changes it for every user.
            get
            {
                if (_oneZeroDelimiter == null)
                {
                    _oneZeroDelimiter = new byte[1];
                }
                return _oneZeroDelimiter;
            }
        }
        
        /// <summary>
        /// ZERODELIMITER - used by TWS PC Server
        /// used to send reply to toolkit client in case of error - 
        /// if TWS Server sends zero-only msg, then client will receive the reply immediately
        /// (not after delimiter string)
        /// </summary>
        public static byte[] ZERODELIMITER
        {
            get
            {
                if (_zeroDelimiter == null)
                {
                    // Eight zero bytes, allocated once and shared in the same way as the one-byte
                    // array.
                    _zeroDelimiter = new byte[8];
                }
                return _zeroDelimiter;
            }
        }
        
        /// <summary>
        /// STATICDELIMITER: used by TWS PC Server  to terminate registration messages for all clients 
        /// and special messages from Toolkit clients (for disconnecting for example) 
        /// </summary>
        public static byte[] STATICDELIMITER
        {
            get 
            {
                if (_staticDelimiter == null)
                {
                    // Encoded with whatever MsgEncoding is current at first access. Later encoding
                    // changes do not rebuild it.
                    _staticDelimiter = System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetBytes(DELIMITER);
                }
                return _staticDelimiter;
            }
        }
        
        public static string DELIMITER
        {
            // Text form of the delimiter; STATICDELIMITER holds its encoded bytes.
            get { return "82E51812-45C9-4733"; }

        }

       /// <summary>
       /// AUDITBUFFER
       /// used by TWS_Network_Server to put in queue and send in certain period to TWS_Network_Client
       /// </summary>
        public static byte[] AUDITBUFFER
        {
            get 
            {
                if (_auditBuffer == null)
                {
                    // Encoded once, with the encoding current at first access.
                    _auditBuffer = System.Text.Encoding.GetEncoding(CDelimiter.MsgEncoding).GetBytes("<CGenericEvent><EventType>AUDIT</EventType></CGenericEvent>");
                }
                return _auditBuffer;
            }
        }

       /// <summary>
       /// AUDITANDDELIMITERBUFFER
       /// used by TWS_Network_Server to send AUDIT msg to TWS_Network_Client using delimiter
       /// </summary>
        public static byte[] AUDITANDDELIMITERBUFFER
        {
            get
            {
                if (_auditDelimiterBuffer == null)
                {
                    // Audit message bytes followed directly by the delimiter bytes. Reading this
                    // forces both cached source arrays to be built.
                    _auditDelimiterBuffer = AUDITBUFFER.Concat(STATICDELIMITER.ToList()).ToArray();
                }
                return _auditDelimiterBuffer;
            }
        }

        public static string MsgEncoding
        {
            get
            {
                // No encoding has been chosen yet, so the UTF-8 web name "utf-8" is returned.
                if (_msgEncoding == null || _msgEncoding == string.Empty)
                {
                    return System.Text.Encoding.UTF8.WebName;
                }
                else
                {
                    return _msgEncoding;
                }
            }
            set
            {
                // Set-once: a value is stored only while nothing is stored, so later assignments
                // are silently ignored. The constructor writes the field directly and is not bound
                // by this.
                if (_msgEncoding == null || _msgEncoding == string.Empty)
                {
                    _msgEncoding = value;
                }
            }
        }

        /// <summary>
        /// UTF8 - always UTF8
        /// </summary>
        public static string MsgEncodingUTF8
        {
            get
            {
                // Independent of MsgEncoding and of the constructor.
                return System.Text.Encoding.UTF8.WebName;
            }
        }

    }
}
