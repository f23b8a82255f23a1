// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the result of a Find. The
// sort, skip and limit set on it apply when it is enumerated; each enumeration reads the store again.
using System;
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public class MongoCursor<TDocument> : IEnumerable<TDocument>
    {
        private readonly MongoCollection<TDocument> _collection;
        private readonly IMongoQuery _query;
        private IMongoSortBy _sortBy;
        private int _skip;
        private int _limit;

        internal MongoCursor(MongoCollection<TDocument> collection, IMongoQuery query)
        {
            _collection = collection;
            _query = query;
        }

        public MongoCursor<TDocument> SetSortOrder(IMongoSortBy sortBy)
        {
            _sortBy = sortBy;
            return this;
        }

        public MongoCursor<TDocument> SetSkip(int skip)
        {
            _skip = skip;
            return this;
        }

        /// <summary>0 means no limit; a negative limit is read as its absolute value.</summary>
        public MongoCursor<TDocument> SetLimit(int limit)
        {
            _limit = limit;
            return this;
        }

        public IEnumerator<TDocument> GetEnumerator()
        {
            if (_skip < 0)
                throw new InvalidOperationException("bad skip value in query");
            List<BsonDocument> documents = _collection.Store.Find(_query == null ? null : _query.ToBsonDocument(), _sortBy == null ? null : _sortBy.ToBsonDocument(), _skip, _limit);
            foreach (BsonDocument document in documents)
                yield return _collection.fromBsonDocument(document);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
