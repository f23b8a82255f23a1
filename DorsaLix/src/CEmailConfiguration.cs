using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// E-mail settings.
    /// </summary>
    [BsonIgnoreExtraElements]
    [DataContract]
    public class CEmailConfiguration
    {
    }
}
