using System;
using MongoDB.Bson.Serialization;

namespace DorsaLix
{
    /// <summary>
    /// Gives a new document a string id made of a new guid (lower case, with dashes).
    /// </summary>
    public class CGuidGenerator : IIdGenerator
    {
        #region IIdGenerator Membres

        public object GenerateId(object container, object document)
        {
            return Guid.NewGuid().ToString();
        }

        public bool IsEmpty(object id)
        {
            // A null or empty string id counts as unset.
            return id == null || (id is string && string.IsNullOrEmpty((string)id));
        }

        #endregion
    }
}
