// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): a query written as a plain
// BsonDocument, e.g. new QueryDocument("Emails.Value", email) or a collection initializer of fields.
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public class QueryDocument : BsonDocument, IMongoQuery
    {
        public QueryDocument()
        {
        }

        public QueryDocument(string name, BsonValue value)
            : base(name, value)
        {
        }
    }
}
