// Stand-in for the legacy MongoDB 1.x C# driver (not served by any registry): a collection of the
// in-process store. Documents are serialized to BsonDocuments and back by the real MongoDB.Bson
// serializer (class maps, Bson attributes); ids are given, as the driver does, by the id member's
// IdGenerator when the id is empty, else by the server rule (an ObjectId for a document without _id).
using System;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver.Internal;

namespace MongoDB.Driver
{
    public class MongoCollection<TDefaultDocument>
    {
        private readonly InProcessCollection _store;

        internal MongoCollection(InProcessCollection store)
        {
            _store = store;
        }

        internal InProcessCollection Store { get { return _store; } }

        #region Reads

        /// <summary>The documents the query matches (all of them for a null query), read when enumerated.</summary>
        public MongoCursor<TDefaultDocument> Find(IMongoQuery query)
        {
            return new MongoCursor<TDefaultDocument>(this, query);
        }

        public MongoCursor<TDefaultDocument> FindAll()
        {
            return new MongoCursor<TDefaultDocument>(this, null);
        }

        /// <summary>The first document the query matches, or null.</summary>
        public TDefaultDocument FindOne(IMongoQuery query)
        {
            return Find(query).SetLimit(1).FirstOrDefault();
        }

        #endregion

        #region Writes

        /// <summary>Replaces the document with the same _id, or inserts it (giving it an id first when empty).</summary>
        public SafeModeResult Save(TDefaultDocument document)
        {
            try
            {
                BsonDocument bson = toBsonDocument(document);
                bool updatedExisting = _store.Save(bson);
                return new SafeModeResult(updatedExisting ? 1 : 0, null);
            }
            catch (MongoUpdateException ex)
            {
                return new SafeModeResult(0, ex.Message);
            }
        }

        /// <summary>Updates the first matching document.</summary>
        public SafeModeResult Update(IMongoQuery query, IMongoUpdate update)
        {
            return Update(query, update, UpdateFlags.None);
        }

        /// <summary>Updates the first matching document, or every one with UpdateFlags.Multi.</summary>
        public SafeModeResult Update(IMongoQuery query, IMongoUpdate update, UpdateFlags flags)
        {
            try
            {
                int count = _store.Update(query == null ? null : query.ToBsonDocument(), update.ToBsonDocument(), (flags & UpdateFlags.Multi) != 0);
                return new SafeModeResult(count, null);
            }
            catch (MongoUpdateException ex)
            {
                return new SafeModeResult(0, ex.Message);
            }
        }

        /// <summary>
        /// Creates an ascending index on the keys unless it exists. The in-process store scans its documents,
        /// which finds what an index would, so there is nothing to build.
        /// </summary>
        public void EnsureIndex(params string[] keyNames)
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the document, first giving it an id from its IdGenerator when its id is empty (the
        /// generator gets this collection as its container); a document still without _id gets an ObjectId.
        /// </summary>
        private BsonDocument toBsonDocument(TDefaultDocument document)
        {
            IBsonSerializer serializer = BsonSerializer.LookupSerializer(document.GetType());
            IBsonIdProvider idProvider = serializer as IBsonIdProvider;
            if (idProvider != null)
            {
                object id;
                Type idNominalType;
                IIdGenerator idGenerator;
                if (idProvider.GetDocumentId(document, out id, out idNominalType, out idGenerator) && idGenerator != null && idGenerator.IsEmpty(id))
                {
                    id = idGenerator.GenerateId(this, document);
                    idProvider.SetDocumentId(document, id);
                }
            }
            BsonDocument bson = document.ToBsonDocument(typeof(TDefaultDocument));
            if (!bson.Contains("_id"))
                bson.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return bson;
        }

        internal TDefaultDocument fromBsonDocument(BsonDocument bson)
        {
            return BsonSerializer.Deserialize<TDefaultDocument>(bson);
        }

        #endregion
    }
}
