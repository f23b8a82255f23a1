/*
 * MongoDB id generator for int keys. It reads the document with the highest _id and returns that
 * document's ID property plus one.
 */
using System.Linq;
using System.Reflection;
using MongoDB.Bson.Serialization;
using TWS_Constants;
using MongoDB.Driver;
using MongoDB.Driver.Builders;

namespace DorsaLix
{
    public class CIntIdGenerator<T> : IIdGenerator
    {
        #region IIdGenerator Membres

        public object GenerateId(object container, object document)
        {
            MongoCollection<T> collection = (MongoCollection<T>)container;
            SortByBuilder sort = SortBy.Descending("_id");
            T item = collection.FindAll().SetSortOrder(sort).Take(1).FirstOrDefault();
            // An empty collection starts at 1. A found document whose ID property is not an int
            // yields -1.
            if (item == null)
                return 1;

            PropertyInfo propertyInfo = item.GetType().GetProperty("ID");
            if (propertyInfo.PropertyType == typeof(int))
            {
                int id = (int)propertyInfo.GetValue(item, null);
                return id + 1;
            }
            return -1;
        }

        public bool IsEmpty(object id)
        {
            // Only an int 0 counts as empty, so the driver asks for a new id only in that case.
            if (id is int)
                return (id as int?) == 0;
            return false;
        }

        #endregion
    }
}
