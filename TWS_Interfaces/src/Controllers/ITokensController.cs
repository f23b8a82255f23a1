using DorsaLix;

namespace TWS_Interfaces
{
    /// <summary>
    /// Reads the session tokens.
    /// </summary>
    public interface ITokensController
    {
        #region <tokens...>
        /// <summary>
        /// The user that holds the token, or null for an unknown token. With useCache a token
        /// already resolved is answered without reading the database.
        /// </summary>
        CContact GetUserByToken(string guidToken, bool useCache);
        #endregion
    }
}
