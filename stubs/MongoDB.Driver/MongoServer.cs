// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the server of a connection
// string, here an in-process store holding named databases.
using MongoDB.Driver.Internal;

namespace MongoDB.Driver
{
    public class MongoServer
    {
        private readonly InProcessServer _store;

        internal MongoServer(InProcessServer store)
        {
            _store = store;
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            return new MongoDatabase(_store.GetDatabase(databaseName));
        }
    }
}
