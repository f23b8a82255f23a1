using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A directory server of type A5000.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDirectoryServerA5000
    {
    }
}
