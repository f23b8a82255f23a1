// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): the acknowledgement of a
// write (the server's getLastError answer). A write the server refuses gives Ok false and the error text.
using MongoDB.Bson;

namespace MongoDB.Driver
{
    public class SafeModeResult
    {
        internal SafeModeResult(long documentsAffected, string errorMessage)
        {
            Response = new BsonDocument { { "n", documentsAffected }, { "err", errorMessage == null ? (BsonValue)BsonNull.Value : errorMessage }, { "ok", errorMessage == null ? 1 : 0 } };
        }

        /// <summary>The server's answer: n (documents affected), err and ok.</summary>
        public BsonDocument Response { get; private set; }

        public bool Ok
        {
            get { return Response["ok"].ToBoolean(); }
        }

        public string ErrorMessage
        {
            get { return Response["err"].IsBsonNull ? null : Response["err"].AsString; }
        }
    }
}
