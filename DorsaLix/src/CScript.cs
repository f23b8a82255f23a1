using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A script.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CScript
    {
    }
}
