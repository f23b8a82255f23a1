/*
 * Shared state for file stores: a local base path, a base URL and the IDatabase, all set once by
 * the constructor and kept for subclasses such as CFilesStoreMongo.
 */
using TWS_Logger;
using TWS_Constants;
using MongoDB.Driver.GridFS;

namespace DorsaLix
{
    public class CFilesStoreBase
    {
        protected string _basePath;
        protected string _baseUrl;
        protected IDatabase _database;

        public CFilesStoreBase(string basePath, string baseUrl, IDatabase database)
        {
            this._basePath = basePath;
            this._baseUrl = baseUrl;
            this._database = database;
        }
    }
}
