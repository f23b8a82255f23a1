using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A session of a cloud container.
    /// </summary>
    [DataContract]
    public class CCloudSession
    {
    }
}
