using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Outcome of a quick configuration.
    /// </summary>
    [DataContract]
    public class CQuickConfigResult
    {
    }
}
