/*
 * Holds the process-wide entry points as lazily built statics: controllers from the injected
 * factory, services, caches, a database and file store, and path, URL, variant and version values
 * read once and reused. Factory must be set before Controllers is first read, because CControllers
 * keeps the factory it is given at that moment. DataPath and DataURL go through the parameters
 * controller, so they need the factory too.
 */
using System.IO;
using TWS_Constants;
using DorsaLix;

namespace TWS_Context
{
    public class CContext
    {

        //variables static privees
        //--------------------------------------------------------
        private static readonly object _locker = new object();
        private static TWS_Interfaces.IFactory _factory = null;
        private static CControllers _controllers = null;
        private static CServices _services = null;
        private static CCaches _caches = null;
        private static IDatabase _database = null;
        private static IFilesStore _filesStore = null;
        private static string _configPath = null;
        private static string _dataPath = null;
        private static string _dataURL = null;
        private static string _databaseConnectionString = null;


        //fonctions static publiques
        //--------------------------------------------------------
        public static TWS_Interfaces.IFactory Factory { set { _factory = value; } }
        public static string DatabaseConnectionString { get { return _databaseConnectionString; } set { _databaseConnectionString = value; } }
        /// <summary>
        /// Only the first read passes _factory on; setting Factory afterwards leaves the existing
        /// controllers unchanged.
        /// </summary>
        public static CControllers Controllers { get { if (_controllers == null) _controllers = new CControllers(_factory); return _controllers; } }
        public static CServices Services { get { if (_services == null) _services = new CServices(); return _services; } }
        public static CCaches Caches { get { if (_caches == null) _caches = new CCaches(); return _caches; } }
        public static IDatabase Database
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the database exists,
                // and the inner one stops two threads that both saw null from creating two.
                if (_database == null)
                {
                    lock (_locker)
                    {
                        if (_database == null)
                        {
                            // Published only once initialised: a reader that skips the lock never
                            // gets a database without its connection.
                            IDatabase database = new CDatabaseMongo();
                            database.Initialize( _databaseConnectionString );
                            _database = database;
                        }
                    }
                }
                return _database;
            }
        }

        public static IFilesStore FilesStore
        {
            get
            {
                if (_filesStore == null)
                {
                    // Path and URL both take a Files suffix: a data path D gives D combined with
                    // Files, and a URL U gives U/Files.
                    string path = Path.Combine(CContext.DataPath, "Files");
                    string url = CContext.DataURL + "/Files";
                    _filesStore = new CFilesStoreMongo(path, url, CContext.Database);
                }
                return _filesStore;
            }
        }

        public static string ConfigPath
        {
            get
            {
                if (_configPath == null)
                {
                    _configPath = CPathManager.GetConfigPath();
                }
                return _configPath;
            }
        }

        public static string DataPath
        {
            get
            {
                if (_dataPath == null)
                {
                    //try to find data path in database
                    _dataPath = Controllers.Parameters.GetValue<string>("TWSDataDirectory", "", null, null);
                }
                // Also covers a parameter read that returned null or blank, so _dataPath then
                // comes from CPathManager and is not queried again.
                if (string.IsNullOrWhiteSpace(_dataPath))
                {
                    _dataPath = CPathManager.GetDataPath();
                }
                return _dataPath;
            }
        }


        public static string DataURL
        {
            get
            {
                if (_dataURL == null)
                {
                    _dataURL = Controllers.Parameters.GetValue<string>("TWSDataURL", "", null, null);
                }
                if (string.IsNullOrWhiteSpace(_dataURL))
                {
                    // Fixed template used when the TWSDataURL parameter is blank; it is stored, so
                    // later reads skip the parameter.
                    _dataURL = "http://[-ServerName-]/tws/TWS_Data";
                }
                return _dataURL;
            }
        }


        private static ETwsVariant? _variant = null;
        public static ETwsVariant Variant
        {
            get
            {
                if (_variant == null)
                {
                    _variant = CPathManager.GetVariant();
                }
                // The nullable backing field lets an unset state be told apart from every enum
                // value.
                return (ETwsVariant)_variant;
            }
        }


        public static string TwsVariant(string guidUser)
        {
            // Looked up per user on each call with no caching, passing the variant's enum name as
            // the second argument.
            return Controllers.Parameters.GetValue<string>("ProductName", Variant.ToString(), guidUser, null);
        }


        private static string _version = null;
        public static string Version
        {
            get
            {
                if (_version == null)
                {
                    _version = CPathManager.GetVersion();
                }
                return _version;
            }
        }

    }
}
