/*
 * Returns the distinct GuidWhat values of a user's authorizations for one kind of guid, read from
 * the database and kept in a per-instance cache keyed by user and kind. Only calls with useCache
 * read the cache, but every database read refreshes it.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Constants;
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Authorizations: CAuthorization documents, GuidWho holding a right on GuidWhat.
    /// </summary>
    public class CAuthorizationsController : IAuthorizationsController
    {

        //donnees privees
        //--------------------------------------------------------
        private readonly Dictionary<string, string[]> _cache = new Dictionary<string, string[]>();


        //fonctions publiques
        //--------------------------------------------------------
        public string[] GetAuthorizedSomethingsGuidsByUser(string guidUser, EGuidType guidWhatType, bool useCache = false)
        {
            // For example, user "u1" and EGT_GROUP give the key "u1|EGT_GROUP", since the enum
            // formats by name.
            var key = guidUser + "|" + guidWhatType;
            if (useCache)
            {
                lock (_cache)
                {
                    if (_cache.ContainsKey(key))
                    {
                        return _cache[key];
                    }
                }
            }

            // The first ToArray runs the query, so Distinct runs in memory; no match gives an
            // empty array.
            var guids = CContext.Database.Queryable<CAuthorization>()
                .Where(a => a.GuidWho == guidUser && a.GuidWhatType == guidWhatType)
                .Select(a => a.GuidWhat)
                .ToArray()
                .Distinct()
                .ToArray();

            lock (_cache)
            {
                // The cache stores the same array that is returned, so a caller that changes it
                // also changes later cached answers.
                _cache[key] = guids;
            }
            return guids;
        }
    }
}
