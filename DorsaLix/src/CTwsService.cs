using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// State of a TWS service.
    /// </summary>
    [DataContract]
    public class CTwsService
    {
    }
}
