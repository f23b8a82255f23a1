// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the in-process store that
// takes the place of the MongoDB server. One store per connection string, holding named databases of
// named collections of BsonDocuments (kept in insertion order, as a server returns them without a sort).
// Nothing is written to disk; the store lives as long as the process.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver.Internal
{
    internal class InProcessServer
    {
        private static readonly Dictionary<string, InProcessServer> _servers = new Dictionary<string, InProcessServer>();
        private readonly Dictionary<string, InProcessDatabase> _databases = new Dictionary<string, InProcessDatabase>();

        /// <summary>The same connection string always gives the same store.</summary>
        public static InProcessServer Get(string connectionString)
        {
            string key = (connectionString ?? string.Empty).Trim();
            lock (_servers)
            {
                InProcessServer server;
                if (!_servers.TryGetValue(key, out server))
                {
                    server = new InProcessServer();
                    _servers.Add(key, server);
                }
                return server;
            }
        }

        public InProcessDatabase GetDatabase(string name)
        {
            lock (_databases)
            {
                InProcessDatabase database;
                if (!_databases.TryGetValue(name, out database))
                {
                    database = new InProcessDatabase();
                    _databases.Add(name, database);
                }
                return database;
            }
        }
    }

    internal class InProcessDatabase
    {
        private readonly Dictionary<string, InProcessCollection> _collections = new Dictionary<string, InProcessCollection>();

        public InProcessCollection GetCollection(string name)
        {
            lock (_collections)
            {
                InProcessCollection collection;
                if (!_collections.TryGetValue(name, out collection))
                {
                    collection = new InProcessCollection();
                    _collections.Add(name, collection);
                }
                return collection;
            }
        }
    }

    internal class InProcessCollection
    {
        private readonly object _syncRoot = new object();
        private readonly List<BsonDocument> _documents = new List<BsonDocument>();

        #region Reads

        /// <summary>Copies of the documents the query matches, sorted, skipped and limited as asked.</summary>
        public List<BsonDocument> Find(BsonDocument query, BsonDocument sortBy, int skip, int limit)
        {
            List<BsonDocument> found;
            lock (_syncRoot)
            {
                found = _documents.Where(d => BsonMatcher.Matches(d, query)).Select(d => d.DeepClone().AsBsonDocument).ToList();
            }
            IEnumerable<BsonDocument> result = found;
            if (sortBy != null && sortBy.ElementCount > 0)
                result = found.OrderBy(d => d, new SortComparer(sortBy));
            if (skip > 0)
                result = result.Skip(skip);
            if (limit != 0)
                result = result.Take(Math.Abs(limit));
            return result.ToList();
        }

        #endregion

        #region Writes

        /// <summary>Adds the document.</summary>
        public void Insert(BsonDocument document)
        {
            lock (_syncRoot)
            {
                _documents.Add(document.DeepClone().AsBsonDocument);
            }
        }

        /// <summary>Replaces the document with the same _id, or adds it. True when one was replaced.</summary>
        public bool Save(BsonDocument document)
        {
            lock (_syncRoot)
            {
                int index = indexOfId(document["_id"]);
                if (index >= 0)
                {
                    _documents[index] = document.DeepClone().AsBsonDocument;
                    return true;
                }
                _documents.Add(document.DeepClone().AsBsonDocument);
                return false;
            }
        }

        /// <summary>
        /// Updates the first matching document, or all of them when multi is set. Stops at the first error,
        /// as the server does; the documents already changed keep their change. Returns the count changed.
        /// </summary>
        public int Update(BsonDocument query, BsonDocument update, bool multi)
        {
            int count = 0;
            lock (_syncRoot)
            {
                for (int i = 0; i < _documents.Count; i++)
                {
                    if (!BsonMatcher.Matches(_documents[i], query))
                        continue;
                    BsonDocument updated = BsonUpdater.Apply(_documents[i], update, query);
                    if (!BsonMatcher.AreEqual(updated["_id"], _documents[i]["_id"]))
                        throw new MongoUpdateException("The _id field cannot be changed");
                    _documents[i] = updated;
                    count++;
                    if (!multi)
                        break;
                }
            }
            return count;
        }

        private int indexOfId(BsonValue id)
        {
            for (int i = 0; i < _documents.Count; i++)
            {
                BsonValue other;
                if (_documents[i].TryGetValue("_id", out other) && BsonMatcher.AreEqual(other, id))
                    return i;
            }
            return -1;
        }

        #endregion

        #region Sort

        /// <summary>Orders by the sort document's fields (1 ascending, -1 descending), missing fields as null.</summary>
        private class SortComparer : IComparer<BsonDocument>
        {
            private readonly BsonDocument _sortBy;
            public SortComparer(BsonDocument sortBy) { _sortBy = sortBy; }

            public int Compare(BsonDocument x, BsonDocument y)
            {
                foreach (BsonElement key in _sortBy)
                {
                    int result = sortValue(x, key.Name).CompareTo(sortValue(y, key.Name));
                    if (result != 0)
                        return key.Value.ToInt32() < 0 ? -result : result;
                }
                return 0;
            }

            private static BsonValue sortValue(BsonDocument document, string path)
            {
                BsonValue value = BsonMatcher.GetValues(document, path).FirstOrDefault();
                return value ?? BsonNull.Value;
            }
        }

        #endregion
    }
}
