// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the update side of the
// in-process store. It applies an update document to a stored document as the server does for the
// operators the callers build ($set with dotted paths and the positional $, $push, $pull). Errors are
// the server's: a path that would have to go through an array or a scalar, a $push/$pull on a field
// that is not an array, a positional $ that the query did not match.
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoDB.Driver.Internal
{
    internal class MongoUpdateException : Exception
    {
        public MongoUpdateException(string message) : base(message) { }
    }

    internal static class BsonUpdater
    {
        #region Apply

        /// <summary>Returns the updated copy of the document; the stored one is left untouched.</summary>
        public static BsonDocument Apply(BsonDocument document, BsonDocument update, BsonDocument query)
        {
            BsonDocument result = document.DeepClone().AsBsonDocument;
            foreach (BsonElement op in update)
            {
                if (!op.Name.StartsWith("$") || !op.Value.IsBsonDocument)
                    throw new MongoUpdateException("Unsupported update " + op.Name + " (an update needs $set, $push or $pull)");
                foreach (BsonElement field in op.Value.AsBsonDocument)
                {
                    string path = resolvePositional(document, query, field.Name);
                    switch (op.Name)
                    {
                        case "$set":
                            set(result, path, field.Value.DeepClone());
                            break;
                        case "$push":
                            getArray(result, path, true, "$push").Add(field.Value.DeepClone());
                            break;
                        case "$pull":
                            pull(getArray(result, path, false, "$pull"), field.Value);
                            break;
                        default:
                            throw new MongoUpdateException("Unsupported update operator " + op.Name);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Helpers

        /// <summary>Replaces a "$" part of the path by the index of the array element the query matched.</summary>
        private static string resolvePositional(BsonDocument document, BsonDocument query, string path)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != "$")
                    continue;
                string arrayPath = string.Join(".", parts, 0, i);
                int index = BsonMatcher.FindPositionalIndex(document, query, arrayPath);
                if (index < 0)
                    throw new MongoUpdateException("The positional operator did not find the match needed from the query.");
                parts[i] = index.ToString();
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// The container that holds the last part of the path, created as embedded documents where missing.
        /// </summary>
        private static BsonValue getParent(BsonDocument document, string[] parts, string path)
        {
            BsonValue current = document;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (current is BsonDocument)
                {
                    BsonDocument doc = (BsonDocument)current;
                    BsonValue next;
                    if (!doc.TryGetValue(parts[i], out next))
                    {
                        next = new BsonDocument();
                        doc.Add(parts[i], next);
                    }
                    if (!(next is BsonDocument) && !(next is BsonArray))
                        throw new MongoUpdateException("cannot use the part (" + parts[i + 1] + " of " + path + ") to traverse the element");
                    current = next;
                }
                else
                {
                    BsonArray array = (BsonArray)current;
                    int index;
                    if (!int.TryParse(parts[i], out index))
                        throw new MongoUpdateException("cannot use the part (" + parts[i] + " of " + path + ") to traverse the element");
                    while (array.Count <= index)
                        array.Add(BsonNull.Value);
                    if (array[index].IsBsonNull)
                        array[index] = new BsonDocument();
                    if (!(array[index] is BsonDocument) && !(array[index] is BsonArray))
                        throw new MongoUpdateException("cannot use the part (" + parts[i + 1] + " of " + path + ") to traverse the element");
                    current = array[index];
                }
            }
            if (current is BsonArray)
            {
                int index;
                if (!int.TryParse(parts[parts.Length - 1], out index))
                    throw new MongoUpdateException("cannot use the part (" + parts[parts.Length - 1] + " of " + path + ") to traverse the element");
            }
            return current;
        }

        private static void set(BsonDocument document, string path, BsonValue value)
        {
            string[] parts = path.Split('.');
            BsonValue parent = getParent(document, parts, path);
            string last = parts[parts.Length - 1];
            if (parent is BsonDocument)
            {
                ((BsonDocument)parent).Set(last, value);
                return;
            }
            BsonArray array = (BsonArray)parent;
            int index = int.Parse(last);
            while (array.Count <= index)
                array.Add(BsonNull.Value);
            array[index] = value;
        }

        private static BsonArray getArray(BsonDocument document, string path, bool create, string op)
        {
            string[] parts = path.Split('.');
            BsonValue parent = getParent(document, parts, path);
            string last = parts[parts.Length - 1];
            BsonValue value = null;
            if (parent is BsonDocument)
            {
                BsonDocument doc = (BsonDocument)parent;
                if (!doc.TryGetValue(last, out value))
                {
                    value = new BsonArray();
                    if (create)
                        doc.Add(last, value);
                }
            }
            else
            {
                BsonArray array = (BsonArray)parent;
                int index = int.Parse(last);
                if (index < array.Count)
                    value = array[index];
                else
                    value = new BsonArray();
            }
            if (!value.IsBsonArray)
                throw new MongoUpdateException("Cannot apply " + op + " to a non-array value (field " + path + " is " + value.BsonType + ")");
            return value.AsBsonArray;
        }

        /// <summary>
        /// Removes the elements the condition matches: a condition document is a query on each element
        /// document, any other value is compared for equality.
        /// </summary>
        private static void pull(BsonArray array, BsonValue condition)
        {
            BsonDocument query = condition as BsonDocument;
            for (int i = array.Count - 1; i >= 0; i--)
            {
                BsonValue item = array[i];
                bool remove;
                if (query != null && item is BsonDocument)
                    remove = BsonMatcher.Matches((BsonDocument)item, query);
                else
                    remove = BsonMatcher.AreEqual(item, condition);
                if (remove)
                    array.RemoveAt(i);
            }
        }

        #endregion
    }
}
