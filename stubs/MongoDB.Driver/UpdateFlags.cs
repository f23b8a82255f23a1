// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the flags of
// MongoCollection<T>.Update.
using System;

namespace MongoDB.Driver
{
    [Flags]
    public enum UpdateFlags
    {
        /// <summary>Only the first matching document is updated.</summary>
        None = 0,
        /// <summary>Every matching document is updated.</summary>
        Multi = 2
    }
}
