// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the interfaces that
// queries, updates and sort orders share, each one convertible to the BsonDocument the store reads.
using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>A query (QueryDocument or a Query builder result).</summary>
    public interface IMongoQuery : IConvertibleToBsonDocument
    {
    }

    /// <summary>An update (UpdateDocument or an Update builder result).</summary>
    public interface IMongoUpdate : IConvertibleToBsonDocument
    {
    }

    /// <summary>A sort order (a SortBy builder result).</summary>
    public interface IMongoSortBy : IConvertibleToBsonDocument
    {
    }
}
