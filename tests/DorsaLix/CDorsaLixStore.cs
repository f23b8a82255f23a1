using System;
using DorsaLix;

namespace TWS.Tests.DorsaLix
{
    /// <summary>
    /// Opens a CDatabaseMongo on a store of its own: the stand-in gives one in-process store per
    /// connection string, so a fresh connection string keeps tests apart.
    /// </summary>
    internal static class CDorsaLixStore
    {
        public static CDatabaseMongo Open()
        {
            CDatabaseMongo database = new CDatabaseMongo();
            database.Initialize("mongodb://localhost/?test=" + Guid.NewGuid().ToString("N"));
            return database;
        }
    }
}
