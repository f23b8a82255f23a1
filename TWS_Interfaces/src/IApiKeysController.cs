/*
 * Declares API key handling outside the WCF contract: listing a company's keys, creating one for a
 * type, scope, company and server, checking an encrypted key string against a requested server,
 * company and scope, and decrypting such a string.
 */
namespace TWS_Interfaces
{
    using TWS_Constants;
    using DorsaLix;

    public interface IApiKeysController
    {
        #region <CRUD APIKEY>
        CResult<CApiKey[]> Get(string guidCompany);
        #endregion

        #region <CREATE APIKEY>
        CApiKey Create(EApiKeyType type, EApiKeyScope scope, string guidCompany, string serverName, string guidCreator = null, string app = null);
        #endregion

        #region <CHECK APIKEY>
        CApiKey Check(string apiKeyEncryptedString, string requestedServerName, string requestedGuidCompany, EApiKeyScope requestedScope, string adminGuidUser = null, string app = null, bool count = false);
        #endregion

        #region <DECRYPT APIKEY>
        CApiKey Decrypt(string apiKeyEncryptedString);
        #endregion
    }
}
