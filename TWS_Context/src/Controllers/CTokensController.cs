/*
 * Resolves a session token guid to its user. It first tries an in-memory cache keyed by token
 * guid, then looks up the CToken and the CContact named by its UserGuid, and caches any user
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Interfaces;

namespace TWS_Context.Controllers
{
    /// <summary>
    /// Session tokens: a CToken document names the user (CContact) that holds it.
    /// </summary>
    public class CTokensController : ITokensController
    {

        //donnees privees
        //--------------------------------------------------------
        private readonly Dictionary<string, CContact> _users = new Dictionary<string, CContact>();


        //fonctions publiques
        //--------------------------------------------------------
        public CContact GetUserByToken(string guidToken, bool useCache)
        {
            // When useCache is false the cache is not read, but a user found below still
            // overwrites the cache entry.
            if (useCache)
            {
                lock (_users)
                {
                    // A null guid never reaches the dictionary lookup, which would throw on a null
                    // key.
                    if (guidToken != null && _users.ContainsKey(guidToken))
                    {
                        return _users[guidToken];
                    }
                }
            }

            var token = CContext.Database.Queryable<CToken>().Where(t => t.Guid == guidToken).FirstOrDefault();
            if (token == null)
            {
                return null;
            }
            var user = CContext.Database.Queryable<CContact>().Where(c => c.Guid == token.UserGuid).FirstOrDefault();
            // An unknown token or user is not cached, so it is queried again on every call.
            if (user != null)
            {
                lock (_users)
                {
                    _users[guidToken] = user;
                }
            }
            return user;
        }
    }
}
