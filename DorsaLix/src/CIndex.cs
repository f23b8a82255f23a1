using System;

namespace DorsaLix
{
    /// <summary>
    /// Marks a property whose stored field gets an ascending index; CDatabaseMongo creates it on the
    /// first use of the collection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CIndex : Attribute
    {
    }
}
