// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): GridFS over the in-process
// store. A file is kept as the server keeps it: one document in "fs.files" (filename, length, chunkSize,
// uploadDate) and its bytes in 256 KB "fs.chunks" documents (files_id, n, data). A name uploaded twice
// has two versions; reads take the newest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver.Internal;

namespace MongoDB.Driver.GridFS
{
    public class MongoGridFS
    {
        private const int ChunkSize = 256 * 1024;
        private readonly InProcessCollection _files;
        private readonly InProcessCollection _chunks;

        public MongoGridFS(MongoDatabase database)
        {
            _files = database.Store.GetCollection("fs.files");
            _chunks = database.Store.GetCollection("fs.chunks");
        }

        #region Upload / Download

        /// <summary>Stores the local file's bytes under the remote name.</summary>
        public MongoGridFSFileInfo Upload(string localFileName, string remoteFileName)
        {
            byte[] bytes = File.ReadAllBytes(localFileName);
            ObjectId id = ObjectId.GenerateNewId();
            for (int n = 0; n * ChunkSize < bytes.Length; n++)
            {
                int length = Math.Min(ChunkSize, bytes.Length - n * ChunkSize);
                byte[] data = new byte[length];
                Array.Copy(bytes, n * ChunkSize, data, 0, length);
                _chunks.Insert(new BsonDocument { { "_id", ObjectId.GenerateNewId() }, { "files_id", id }, { "n", n }, { "data", new BsonBinaryData(data) } });
            }
            BsonDocument file = new BsonDocument { { "_id", id }, { "filename", remoteFileName }, { "length", (long)bytes.Length }, { "chunkSize", ChunkSize }, { "uploadDate", DateTime.UtcNow } };
            _files.Insert(file);
            return new MongoGridFSFileInfo(file);
        }

        /// <summary>Writes the newest version of the remote file to the local file.</summary>
        public void Download(string localFileName, string remoteFileName)
        {
            File.WriteAllBytes(localFileName, readAll(remoteFileName));
        }

        /// <summary>A read-only stream over the newest version of the remote file.</summary>
        public Stream OpenRead(string remoteFileName)
        {
            return new MemoryStream(readAll(remoteFileName), false);
        }

        #endregion

        #region Helpers

        private byte[] readAll(string remoteFileName)
        {
            BsonDocument file = _files.Find(new BsonDocument("filename", remoteFileName), null, 0, 0).LastOrDefault();
            if (file == null)
                throw new FileNotFoundException("GridFS file not found: " + remoteFileName, remoteFileName);
            List<BsonDocument> chunks = _chunks.Find(new BsonDocument("files_id", file["_id"]), new BsonDocument("n", 1), 0, 0);
            byte[] bytes = new byte[file["length"].ToInt64()];
            int offset = 0;
            foreach (BsonDocument chunk in chunks)
            {
                byte[] data = chunk["data"].AsByteArray;
                Array.Copy(data, 0, bytes, offset, data.Length);
                offset += data.Length;
            }
            return bytes;
        }

        #endregion
    }
}
