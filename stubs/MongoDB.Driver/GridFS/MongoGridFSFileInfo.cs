// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): what Upload tells of the
// stored GridFS file (its "fs.files" document).
using MongoDB.Bson;

namespace MongoDB.Driver.GridFS
{
    public class MongoGridFSFileInfo
    {
        internal MongoGridFSFileInfo(BsonDocument file)
        {
            Length = file["length"].ToInt64();
        }

        /// <summary>The file's size in bytes.</summary>
        public long Length { get; private set; }
    }
}
