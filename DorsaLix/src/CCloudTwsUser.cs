using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using TWS_Constants;

namespace DorsaLix
{
    /// <summary>
    /// A TWS user of a cloud company.
    /// </summary>
    [DataContract]
    public class CCloudTwsUser
    {
    }
}
