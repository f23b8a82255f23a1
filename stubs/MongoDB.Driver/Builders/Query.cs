// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the Query builder. Each
// method gives the query document the server would read; And and Or leave out null arguments (and give
// null when every argument is null), which the callers count on.
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver.Builders
{
    public static class Query
    {
        #region Builders

        /// <summary>{ name : value }; matches a field equal to the value or an array holding it.</summary>
        public static QueryComplete EQ(string name, BsonValue value)
        {
            return new QueryComplete(new BsonDocument(name, value ?? BsonNull.Value));
        }

        /// <summary>{ name : { $ne : value } }.</summary>
        public static QueryConditionList NE(string name, BsonValue value)
        {
            return new QueryConditionList(new BsonDocument(name, new BsonDocument("$ne", value ?? BsonNull.Value)));
        }

        /// <summary>{ name : { $in : values } }.</summary>
        public static QueryComplete In(string name, BsonArray values)
        {
            return new QueryComplete(new BsonDocument(name, new BsonDocument("$in", values)));
        }

        /// <summary>{ name : { $nin : values } }.</summary>
        public static QueryComplete NotIn(string name, BsonArray values)
        {
            return new QueryComplete(new BsonDocument(name, new BsonDocument("$nin", values)));
        }

        /// <summary>{ name : { $all : values } }; matches an array holding every one of the values.</summary>
        public static QueryComplete All(string name, BsonArray values)
        {
            return new QueryComplete(new BsonDocument(name, new BsonDocument("$all", values)));
        }

        /// <summary>{ name : { $size : size } }; matches an array of that many elements.</summary>
        public static QueryComplete Size(string name, int size)
        {
            return new QueryComplete(new BsonDocument(name, new BsonDocument("$size", size)));
        }

        /// <summary>Every non-null query must match; null when there is none.</summary>
        public static QueryComplete And(params IMongoQuery[] queries)
        {
            return combine("$and", queries);
        }

        /// <summary>One of the non-null queries must match; null when there is none.</summary>
        public static QueryComplete Or(params IMongoQuery[] queries)
        {
            return combine("$or", queries);
        }

        private static QueryComplete combine(string op, IMongoQuery[] queries)
        {
            List<BsonDocument> documents = queries.Where(q => q != null).Select(q => q.ToBsonDocument()).ToList();
            if (documents.Count == 0)
                return null;
            if (documents.Count == 1)
                return new QueryComplete(documents[0]);
            return new QueryComplete(new BsonDocument(op, new BsonArray(documents)));
        }

        #endregion
    }

    /// <summary>A query built by the Query builder.</summary>
    public class QueryComplete : IMongoQuery
    {
        private readonly BsonDocument _document;

        internal QueryComplete(BsonDocument document)
        {
            _document = document;
        }

        public BsonDocument ToBsonDocument()
        {
            return _document;
        }
    }

    /// <summary>A query on one field with operator conditions ($ne …), as Query.NE builds it.</summary>
    public class QueryConditionList : QueryComplete
    {
        internal QueryConditionList(BsonDocument document)
            : base(document)
        {
        }
    }
}
