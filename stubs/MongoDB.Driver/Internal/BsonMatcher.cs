// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the query side of the
// in-process store. It evaluates a query document against a stored document the way the server does
// for the operators the callers build (equality, $ne, $in, $nin, $all, $size, $and, $or), with dotted
// paths that reach into embedded documents and arrays of documents.
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoDB.Driver.Internal
{
    internal static class BsonMatcher
    {
        #region Matching

        /// <summary>True when the document satisfies every condition of the query (a null or empty query matches all).</summary>
        public static bool Matches(BsonDocument document, BsonDocument query)
        {
            if (query == null)
                return true;
            foreach (BsonElement element in query)
            {
                if (!matchesElement(document, element))
                    return false;
            }
            return true;
        }

        private static bool matchesElement(BsonDocument document, BsonElement element)
        {
            switch (element.Name)
            {
                case "$and":
                    foreach (BsonValue sub in element.Value.AsBsonArray)
                    {
                        if (!Matches(document, sub.AsBsonDocument))
                            return false;
                    }
                    return true;
                case "$or":
                    foreach (BsonValue sub in element.Value.AsBsonArray)
                    {
                        if (Matches(document, sub.AsBsonDocument))
                            return true;
                    }
                    return false;
            }
            if (element.Name.StartsWith("$"))
                throw new InvalidOperationException("Unsupported query operator " + element.Name);

            List<BsonValue> values = GetValues(document, element.Name);
            BsonDocument operators = element.Value as BsonDocument;
            if (operators != null && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith("$"))
            {
                foreach (BsonElement op in operators)
                {
                    if (!matchesOperator(values, op))
                        return false;
                }
                return true;
            }
            return matchesEquality(values, element.Value);
        }

        private static bool matchesOperator(List<BsonValue> values, BsonElement op)
        {
            switch (op.Name)
            {
                case "$ne":
                    return !matchesEquality(values, op.Value);
                case "$in":
                    foreach (BsonValue wanted in op.Value.AsBsonArray)
                    {
                        if (matchesEquality(values, wanted))
                            return true;
                    }
                    return false;
                case "$nin":
                    foreach (BsonValue wanted in op.Value.AsBsonArray)
                    {
                        if (matchesEquality(values, wanted))
                            return false;
                    }
                    return true;
                case "$all":
                    // an empty $all matches nothing
                    if (op.Value.AsBsonArray.Count == 0)
                        return false;
                    foreach (BsonValue wanted in op.Value.AsBsonArray)
                    {
                        if (!matchesEquality(values, wanted))
                            return false;
                    }
                    return true;
                case "$size":
                    foreach (BsonValue value in values)
                    {
                        if (value != null && value.IsBsonArray && value.AsBsonArray.Count == op.Value.ToInt32())
                            return true;
                    }
                    return false;
                default:
                    throw new InvalidOperationException("Unsupported query operator " + op.Name);
            }
        }

        /// <summary>
        /// Equality as the server sees it: a value matches when it equals the wanted value, or when it is an
        /// array holding the wanted value. A missing field (null in the list) matches only a wanted null.
        /// </summary>
        private static bool matchesEquality(List<BsonValue> values, BsonValue wanted)
        {
            if (values.Count == 0)
                return wanted.IsBsonNull;
            foreach (BsonValue value in values)
            {
                if (value == null)
                {
                    if (wanted.IsBsonNull)
                        return true;
                    continue;
                }
                if (AreEqual(value, wanted))
                    return true;
                if (value.IsBsonArray && !wanted.IsBsonArray)
                {
                    foreach (BsonValue item in value.AsBsonArray)
                    {
                        if (AreEqual(item, wanted))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Numbers compare by value whatever their Bson type; everything else by Bson equality.</summary>
        public static bool AreEqual(BsonValue a, BsonValue b)
        {
            if (a.IsNumeric && b.IsNumeric)
                return a.ToDouble() == b.ToDouble();
            return a.Equals(b);
        }

        #endregion

        #region Paths

        /// <summary>
        /// The values a dotted path reaches in the document. Arrays met on the way are entered element by
        /// element (or by index when the part is a number); a path that ends on a missing field adds null.
        /// </summary>
        public static List<BsonValue> GetValues(BsonDocument document, string path)
        {
            List<BsonValue> values = new List<BsonValue>();
            collect(document, path.Split('.'), 0, values);
            return values;
        }

        private static void collect(BsonValue current, string[] parts, int index, List<BsonValue> values)
        {
            if (index == parts.Length)
            {
                values.Add(current);
                return;
            }
            if (current is BsonDocument)
            {
                BsonValue next;
                if (((BsonDocument)current).TryGetValue(parts[index], out next))
                    collect(next, parts, index + 1, values);
                else
                    values.Add(null);
                return;
            }
            if (current is BsonArray)
            {
                BsonArray array = (BsonArray)current;
                int position;
                if (int.TryParse(parts[index], out position))
                {
                    if (position >= 0 && position < array.Count)
                        collect(array[position], parts, index + 1, values);
                    return;
                }
                foreach (BsonValue item in array)
                {
                    if (item is BsonDocument)
                        collect(item, parts, index, values);
                }
                return;
            }
            values.Add(null);
        }

        /// <summary>
        /// Index of the first element of the array at arrayPath that the query's conditions on that array
        /// match: what the positional operator $ stands for in an update. -1 when there is none.
        /// </summary>
        public static int FindPositionalIndex(BsonDocument document, BsonDocument query, string arrayPath)
        {
            if (query == null)
                return -1;
            List<BsonValue> arrays = GetValues(document, arrayPath);
            if (arrays.Count != 1 || arrays[0] == null || !arrays[0].IsBsonArray)
                return -1;

            // The conditions that name the array or a field inside its elements, re-rooted on "v".
            BsonArray conditions = new BsonArray();
            collectConditions(query, arrayPath, conditions);
            if (conditions.Count == 0)
                return -1;
            BsonDocument elementQuery = new BsonDocument("$and", conditions);

            BsonArray array = arrays[0].AsBsonArray;
            for (int i = 0; i < array.Count; i++)
            {
                if (Matches(new BsonDocument("v", array[i]), elementQuery))
                    return i;
            }
            return -1;
        }

        private static void collectConditions(BsonDocument query, string arrayPath, BsonArray conditions)
        {
            foreach (BsonElement element in query)
            {
                if (element.Name == "$and")
                {
                    foreach (BsonValue sub in element.Value.AsBsonArray)
                        collectConditions(sub.AsBsonDocument, arrayPath, conditions);
                }
                else if (element.Name == arrayPath || element.Name.StartsWith(arrayPath + "."))
                {
                    conditions.Add(new BsonDocument("v" + element.Name.Substring(arrayPath.Length), element.Value));
                }
            }
        }

        #endregion
    }
}
