// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): an update written as a plain
// BsonDocument, e.g. new UpdateDocument("$set", new BsonDocument(path, value)).
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public class UpdateDocument : BsonDocument, IMongoUpdate
    {
        public UpdateDocument(string name, BsonValue value)
            : base(name, value)
        {
        }
    }
}
