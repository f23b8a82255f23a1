using TWS_Constants;

namespace TWS_Interfaces
{
    /// <summary>
    /// Reads the authorizations (who may reach what).
    /// </summary>
    public interface IAuthorizationsController
    {
        #region <authorizations...>
        /// <summary>
        /// Guids of the things of type guidWhatType that the user is authorized on. With useCache
        /// the answer of an earlier call for the same user and type is given again.
        /// </summary>
        string[] GetAuthorizedSomethingsGuidsByUser(string guidUser, EGuidType guidWhatType, bool useCache = false);
        #endregion
    }
}
