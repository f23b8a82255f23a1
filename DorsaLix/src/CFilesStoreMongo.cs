/*
 * Keeps file contents in MongoDB GridFS plus one CFile metadata record per guid, and serves reads
 * through a local disk cache. Store uploads the file with the guid as its GridFS file name, then
 * creates or updates the CFile. Get finds that record, refreshes basePath/guid/name from GridFS
 * only when the cached copy is missing or older than LastUpdated, and returns its bytes. Both
 * methods call init first, so the database must be a CDatabaseMongo. Failures are logged; Store
 * reports them in ErrorMessage and Get returns null.
 */
using System;
using System.Linq;
using System.IO;
using TWS_Logger;
using TWS_Constants;
using MongoDB.Driver.GridFS;
using MongoDB.Driver;

namespace DorsaLix
{
    public class CFilesStoreMongo : CFilesStoreBase, IFilesStore
    {
        public CFilesStoreMongo(string basePath, string baseUrl, IDatabase database)
            : base(basePath, baseUrl, database)
        {
        }

        MongoGridFS _gridFS = null;
        /// <summary>
        /// GridFS is opened lazily on first use, on the files database of the store's database.
        /// </summary>
        private void init()
        {
            if (_gridFS == null)
            {
                CDatabaseMongo database = (CDatabaseMongo)_database;

                MongoDatabase mongoDatabase = database.GetFilesDatabase();
                _gridFS = new MongoGridFS(mongoDatabase);
            }
        }

        public CResult Store(string guid, string filePath)
        {
            CResult result = new CResult();
            try
            {
                init();

                MongoGridFSFileInfo gridFsfileInfo = _gridFS.Upload(filePath, guid);

                // Reusing the record found by guid means a second Store updates that record rather
                // than adding another CFile.
                CFile file = _database.Queryable<CFile>().Where(f => f.Guid == guid.ToLower()).FirstOrDefault();
                if (file == null)
                    file = new CFile();

                // Guids are saved and looked up in lower case.
                file.Guid = guid.ToLower();
                file.Name = Path.GetFileName(filePath);
                // Get compares the cache file's write time, converted to UTC, against this value.
                file.LastUpdated = DateTime.UtcNow;
                file.Size = gridFsfileInfo.Length;

                _database.Save(file);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                CLogger.Error(ex);
            }
            return result;
        }

        public byte[] Get(string guid)
        {
            CResult<string> result = new CResult<string>();
            try
            {
                init();

                CFile file = _database.Queryable<CFile>().Where(f => f.Guid == guid.ToLower()).FirstOrDefault();

                if (file == null)
                    throw new CTwsException("File '" + guid + "' not found in database");
                
                string outputPath = Path.Combine(_basePath, guid, file.Name);
                // Example: basePath "cache", guid "AB12" and name "x.pdf" give cache/AB12/x.pdf.
                // The folder keeps the guid's case, while the record match uses lower case.
                if (!File.Exists(outputPath) || File.GetLastWriteTime(outputPath).ToUniversalTime() < file.LastUpdated)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
                    _gridFS.Download(outputPath, guid);
                    _gridFS.OpenRead(guid);
                }
                return File.ReadAllBytes(outputPath);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
                CLogger.Error(ex);
                return null;
            }
        }
    }
}
