using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Short form of an object: its guid and name.
    /// </summary>
    [DataContract]
    public class CMiniData
    {
    }
}
