using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// The value of a parameter for one target.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CTargetedParameter
    {
    }
}
