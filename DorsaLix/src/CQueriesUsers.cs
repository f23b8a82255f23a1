/*
 * Looks up a user contact by e-mail address in the CContact collection. Any failure is logged, and
 * the method then returns null instead of throwing.
 */
using System;
using System.Linq;

using MongoDB.Bson;
using MongoDB.Driver;
using TWS_Logger;

namespace DorsaLix
{
    public class CQueriesUsers
    {
        CDatabaseMongo _databaseMongo;
        public CQueriesUsers(CDatabaseMongo databaseMongo) { _databaseMongo = databaseMongo; }

        public CContact GetUserByEmail(string email)
        {
            try
            {
                var collection = _databaseMongo.getCollection<CContact>();
                // The address is lowercased before it is matched against Emails.Value. A null
                // email throws here and ends in the catch below.
                var query = new QueryDocument("Emails.Value", email.ToLower());

                // Of the contacts matching the address, only the first one with IsUser set is
                // returned.
                return collection.Find(query).FirstOrDefault((CContact u) => { return u.IsUser; });
            }
            catch(Exception ex)
            {
                CLogger.Error(ex);
            }

            return null;
        }
    }
}
