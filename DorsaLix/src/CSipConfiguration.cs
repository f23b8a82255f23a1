/*
 * SIP settings carried by both DataContract and MongoDB serialization: credentials, proxy host and
 * port, STUN host, client port, audio and video codec lists, transports, realm, expire interval
 * and DTMF method. Each of its fourteen public properties is a DataMember. Unlike the stored
 * records beside it, it has no BsonId or CTargetDatabase tag. Extra stored elements are ignored on
 * load.
 */
using MongoDB.Bson.Serialization.Attributes;
using System.Runtime.Serialization;
using TWS_Constants;
using System;

namespace DorsaLix
{
    [Serializable()]
    [DataContract]
    [BsonIgnoreExtraElements]
    public class CSipConfiguration
    {
        private string _username;
        private string _password;
        private string _proxy;
        /// <summary>
        /// Both port fields default to 0 when unset, and no range is enforced.
        /// </summary>
        private int _proxyPort;
        private string _stun;
        private int _clientPort;

        /// <summary>
        /// Codec arrays are kept in the order given. No BsonIgnoreIfNull applies, so a null array
        /// is written as null.
        /// </summary>
        private ECodec[] _audioCodec;
        private EVideoCodec[] _videoCodec;
        private ESipTransport _sipTransport;
        private EMediaTransport _mediaTransport;
        private string _realm;
        /// <summary>
        /// Plain integer with no unit fixed by this class; it is 0 when unset.
        /// </summary>
        private int _expireInterval;
        private EDtmfMethod _dtmfMethod;

        [DataMember]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        [DataMember]
        public string Proxy
        {
            get { return _proxy; }
            set { _proxy = value; }
        }

        [DataMember]
        public int ProxyPort
        {
            get { return _proxyPort; }
            set { _proxyPort = value; }
        }
        [DataMember]
        public string Stun
        {
            get { return _stun; }
            set { _stun = value; }
        }
        [DataMember]
        public int ClientPort
        {
            get { return _clientPort; }
            set { _clientPort = value; }
        }

        [DataMember]
        public ECodec[] AudioCodec
        {
            get { return _audioCodec; }
            set { _audioCodec = value; }
        }

        [DataMember]
        public EVideoCodec[] VideoCodec
        {
            get { return _videoCodec; }
            set { _videoCodec = value; }
        }

        [DataMember]
        public ESipTransport SipTransport
        {
            get { return _sipTransport; }
            set { _sipTransport = value; }
        }

        [DataMember]
        public EMediaTransport MediaTransport
        {
            get { return _mediaTransport; }
            set { _mediaTransport = value; }
        }

        [DataMember]
        public string Realm
        {
            get { return _realm; }
            set { _realm = value; }
        }

        [DataMember]
        public int ExpireInterval
        {
            get { return _expireInterval; }
            set { _expireInterval = value; }
        }

        [DataMember]
        public EDtmfMethod DtmfMethod
        {
            get { return _dtmfMethod; }
            set { _dtmfMethod = value; }
        }


        [DataMember]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// New objects start as true. BsonDefaultValue(true) also makes a document saved without
        /// this element load as true, so such records count as monitored.
        /// </summary>
        private bool _isMonitoredByServer = true;
        [DataMember]
        [BsonDefaultValue(true)]
        public bool IsMonitoredByServer
        {
            get { return _isMonitoredByServer; }
            set { _isMonitoredByServer = value; }
        }
    }
}
