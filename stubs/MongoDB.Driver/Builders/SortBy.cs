// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the SortBy builder.
using MongoDB.Bson;

namespace MongoDB.Driver.Builders
{
    public static class SortBy
    {
        /// <summary>{ key : -1, … }: largest values first.</summary>
        public static SortByBuilder Descending(params string[] keys)
        {
            SortByBuilder sortBy = new SortByBuilder();
            foreach (string key in keys)
                sortBy.ToBsonDocument().Set(key, -1);
            return sortBy;
        }
    }

    /// <summary>A sort order built by the SortBy builder.</summary>
    public class SortByBuilder : IMongoSortBy
    {
        private readonly BsonDocument _document = new BsonDocument();

        public BsonDocument ToBsonDocument()
        {
            return _document;
        }
    }
}
