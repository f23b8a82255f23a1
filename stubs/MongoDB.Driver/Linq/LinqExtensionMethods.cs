// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the LINQ entry point. The
// queryable reads the whole collection when it is enumerated and runs the LINQ operators in memory.
using System.Linq;

namespace MongoDB.Driver.Linq
{
    public static class LinqExtensionMethods
    {
        public static IQueryable<T> AsQueryable<T>(this MongoCollection<T> collection)
        {
            return new EnumerableQuery<T>(collection.FindAll());
        }
    }
}
