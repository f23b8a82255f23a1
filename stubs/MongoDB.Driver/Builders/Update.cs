// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the Update builder. Each
// method adds its operator ($set, $push, $pull) to the update document the store applies.
using MongoDB.Bson;

namespace MongoDB.Driver.Builders
{
    public static class Update
    {
        /// <summary>{ $set : { name : value } }.</summary>
        public static UpdateBuilder Set(string name, BsonValue value)
        {
            return new UpdateBuilder().Set(name, value);
        }

        /// <summary>{ $push : { name : value } }: appends the value to the array.</summary>
        public static UpdateBuilder Push(string name, BsonValue value)
        {
            return new UpdateBuilder().add("$push", name, value);
        }

        /// <summary>{ $pull : { name : query } }: removes the array elements the query matches.</summary>
        public static UpdateBuilder Pull(string name, IMongoQuery query)
        {
            return new UpdateBuilder().add("$pull", name, query.ToBsonDocument());
        }
    }

    /// <summary>An update built by the Update builder; Set calls can be chained.</summary>
    public class UpdateBuilder : IMongoUpdate
    {
        private readonly BsonDocument _document = new BsonDocument();

        public UpdateBuilder Set(string name, BsonValue value)
        {
            return add("$set", name, value);
        }

        internal UpdateBuilder add(string op, string name, BsonValue value)
        {
            BsonValue fields;
            if (!_document.TryGetValue(op, out fields))
            {
                fields = new BsonDocument();
                _document.Add(op, fields);
            }
            fields.AsBsonDocument.Set(name, value ?? BsonNull.Value);
            return this;
        }

        public BsonDocument ToBsonDocument()
        {
            return _document;
        }
    }
}
