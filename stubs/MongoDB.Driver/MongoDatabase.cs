// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): one named database of the
// in-process store, holding named collections.
using MongoDB.Driver.Internal;

namespace MongoDB.Driver
{
    public class MongoDatabase
    {
        internal MongoDatabase(InProcessDatabase store)
        {
            Store = store;
        }

        internal InProcessDatabase Store { get; private set; }

        /// <summary>The collection of that name, whose documents are (de)serialized as TDefaultDocument.</summary>
        public MongoCollection<TDefaultDocument> GetCollection<TDefaultDocument>(string collectionName)
        {
            return new MongoCollection<TDefaultDocument>(Store.GetCollection(collectionName));
        }
    }
}
