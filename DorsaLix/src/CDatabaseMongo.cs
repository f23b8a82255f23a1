using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The MongoDB database of TWS. Each document class lives in the database its CTargetDatabase
    /// names (EDorsaLix.DORSALIX when it has none), in a collection named after the class. The
    /// CIndex indexes of a class are created on the first use of its collection.
    /// </summary>
    public class CDatabaseMongo : IDatabase
    {
        #region Constants

        /// <summary>
        /// Application setting that holds the connection string when none is given.
        /// </summary>
        private const string CONNECTION_STRING_SETTING = "DatabaseConnectionString";

        /// <summary>
        /// Database that holds the GridFS files.
        /// </summary>
        private const string FILES_DATABASE = "FILES";

        #endregion

        #region Fields

        private MongoServer _server = null;
        private readonly object _locker = new object();
        private readonly HashSet<Type> _indexedTypes = new HashSet<Type>();

        #endregion

        #region IDatabase Membres

        public void Initialize(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                connectionString = ConfigurationManager.AppSettings[CONNECTION_STRING_SETTING];

            _server = new MongoClient(connectionString).GetServer();
        }

        public IQueryable<T> Queryable<T>()
        {
            return getCollection<T>().AsQueryable<T>();
        }

        public void Save<T>(T document)
        {
            getCollection<T>().Save(document);
        }

        public string GetCurrentConversationIdByPersonGuids(string[] personGuids)
        {
            return new CQueriesDocuments(this).GetCurrentConversationIdByPersonGuids(personGuids);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The collection of the documents of type T, its indexes created on first use.
        /// </summary>
        public MongoCollection<T> getCollection<T>()
        {
            MongoCollection<T> collection = getDatabase(typeof(T)).GetCollection<T>(typeof(T).Name);

            lock (_locker)
            {
                if (!_indexedTypes.Contains(typeof(T)))
                {
                    foreach (PropertyInfo property in typeof(T).GetProperties())
                    {
                        if (Attribute.IsDefined(property, typeof(CIndex)))
                            collection.EnsureIndex(property.Name);
                    }
                    _indexedTypes.Add(typeof(T));
                }
            }
            return collection;
        }

        /// <summary>
        /// The database that holds the GridFS files.
        /// </summary>
        public MongoDatabase GetFilesDatabase()
        {
            return _server.GetDatabase(FILES_DATABASE);
        }

        #endregion

        #region Private methods

        private MongoDatabase getDatabase(Type type)
        {
            CTargetDatabase target = (CTargetDatabase)Attribute.GetCustomAttribute(type, typeof(CTargetDatabase));
            EDorsaLix targetDatabase = target != null ? target.TargetDatabase : EDorsaLix.DORSALIX;
            return _server.GetDatabase(targetDatabase.ToString());
        }

        #endregion
    }
}
