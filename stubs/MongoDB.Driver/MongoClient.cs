// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): opens the store that a
// connection string names. No server is contacted: the same connection string always gives the same
// in-process store, which lives as long as the process.
using MongoDB.Driver.Internal;

namespace MongoDB.Driver
{
    public class MongoClient
    {
        private readonly string _connectionString;

        public MongoClient(string connectionString)
        {
            _connectionString = connectionString;
        }

        public MongoServer GetServer()
        {
            return new MongoServer(InProcessServer.Get(_connectionString));
        }
    }
}
