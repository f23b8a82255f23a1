using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A directory server of type Intelligate.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CDirectoryServerIntelligate
    {
    }
}
