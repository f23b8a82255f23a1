using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A page of search results.
    /// </summary>
    [DataContract]
    public class CSearchResult
    {
    }
}
