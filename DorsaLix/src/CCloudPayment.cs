using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// Payment settings of a cloud company.
    /// </summary>
    [DataContract]
    public class CCloudPayment
    {
    }
}
