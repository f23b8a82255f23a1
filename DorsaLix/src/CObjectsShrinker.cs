/*
 * Trims an object graph in place so that only the named properties keep their values. Names are
 * matched without regard to case. A dotted name such as "a.b" keeps property a and is passed on as
 * "b" when a is recursed into.
 */
using System;
using System.Linq;
using System.Reflection;
using TWS_Logger;
using MongoDB.Driver.Builders;

namespace DorsaLix
{
    public class CObjectsShrinker
    {

        public static void KeepProperties(ref object data, string[] propertiesNames)
        {
            try
            {
                // An empty name list ends the walk. This is what leaves a kept property, such as a
                // string, whole when it is recursed into with no suffixes.
                if (data == null || propertiesNames == null || propertiesNames.Length == 0)
                    return;

                propertiesNames = propertiesNames.Select<string, string>(p => p.ToLower()).ToArray();

                Type type = data.GetType();
                if (type.IsArray)
                {
                    for (int i = 0; i < (data as object[]).Length; i++)
                    {
                        object value = (data as object[])[i];
                        KeepProperties(ref value, propertiesNames);
                    }
                }
                else if (type.IsClass)
                    foreach (PropertyInfo property in type.GetProperties())
                    {
                        string propertyName = property.Name.ToLower();
                        // Example on a CAdminUser with ["Username"]: Username stays, Guid,
                        // Password and both lists become null, and IsSuperUser becomes false.
                        if (!propertiesNames.Any(p => p == propertyName || p.StartsWith(propertyName + ".")))
                            property.SetValue(data, getDefault(property.PropertyType), null);
                        else if (property.PropertyType.IsArray || property.PropertyType.IsClass)
                        {
                            object value = property.GetValue(data, null);
                            string[] propertiesSuffix = propertiesNames
                                                        .Where(p => p.StartsWith(propertyName + "."))
                                                        .Select(p => p.Remove(0, propertyName.Length + 1))
                                                        .ToArray();

                            KeepProperties(ref value, propertiesSuffix);
                        }
                    }
            }
            catch (Exception ex)
            {
                // Any failure, such as SetValue on a property without a setter, stops the walk,
                // and properties already cleared stay cleared.
                CLogger.Error(ex);
            }


        }

        private static object getDefault(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null;
        }
    }
}
