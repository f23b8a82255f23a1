/*
 * Re-exposes the TWS_Security key manager in this namespace, adding only a parameterless
 * constructor.
 */
using TWS_Security;

namespace TWS_Models.Cryptage
{
    public class CApiKeysManager : TWS_Security.CApiKeysManager
    {
        #region "Constructeurs"
        public CApiKeysManager()
            : base() { }
        #endregion        
    }
}
