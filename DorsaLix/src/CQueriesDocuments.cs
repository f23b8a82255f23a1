/*
 * Builds and runs paged MongoDB queries over CDocument records with the driver's legacy Query and
 * SortBy builders, and finds or creates CCurrentConversation records. Most document queries start
 * from getACLSQuery, which turns prefixed user, group and domain ids into an access filter. They
 * then narrow it with person or type conditions, taken either from a switch or from
 * setQueryActionType. Some also OR in a branch for SMS records matched by phone number. Every
 * document query sorts by CreateOn, newest first, and pages with a 1-based page number.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using TWS_Constants;
using TWS_Logger;

namespace DorsaLix
{
    public class CQueriesDocuments
    {
        /// <summary>
        /// Set once in the constructor; every method reaches its collections through it, and
        /// GetCurrentConversationIdByPersonGuids also saves new records through it.
        /// </summary>
        CDatabaseMongo _databaseMongo;
        public CQueriesDocuments(CDatabaseMongo databaseMongo) { _databaseMongo = databaseMongo; }

        /// <summary>
        /// Matches documents whose Acls array holds any of the given values as they stand, without
        /// the prefix parsing and deny rules of getACLSQuery. It then optionally ANDs one field
        /// equality read from search.
        /// </summary>
        [Obsolete]
        public List<CDocument> GetDocumentsWithAcls(string[] acls, int pageNumber, int pagelength, string search)
        {
            var collection = _databaseMongo.getCollection<CDocument>();

            var query = Query.In("Acls",new BsonArray(acls));

            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            // IndexOf > 0 requires "EQ" after at least one character, so the field part is never
            // empty. A search without "EQ", or one that starts with it, adds no condition.
            if (!string.IsNullOrWhiteSpace(search) && search.IndexOf("EQ") > 0)
            {
                // "NameEQBob" gives ["Name", "Bob"].
                string[] toSearch = search.Split(new string[] { "EQ" }, 2, StringSplitOptions.None);
                // The split count of 2 keeps any later "EQ" in the value, so "NameEQBobEQ"
                // compares Name with "BobEQ". isFieldName drops names starting with "$", which
                // MongoDB reserves for operators.
                if (isFieldName(toSearch[0].Trim()))
                {
                    query = Query.And(query, Query.EQ(toSearch[0].Trim(), toSearch[1].Trim()));
                }
            }

            // Skip is (pageNumber - 1) * pagelength, so page 3 with length 20 skips 40 records and
            // returns up to the next 20, and page 1 skips none.
            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);
            return resultDocuments.ToList();
        }

        /// <summary>
        /// Selects documents that pass the ACL filter and whose ToGuid is personGuid, then applies
        /// one EActionType filter through the switch below.
        /// </summary>
        public List<CDocument> GetPersonDocumentsByTypeWithAcls(string userGuidRequester,string userGuidRequested, string personGuid, string[] acls, int pageNumber, int pagelength, EActionType search, String[] mobileNumbersForSMS = null)
        {
            var collection = _databaseMongo.getCollection<CDocument>();
            IMongoQuery query = new QueryDocument();

            var queryAcls = getACLSQuery(acls);
            
            query = Query.And(queryAcls, Query.EQ("ToGuid", personGuid));

            // When phone numbers are given, it also accepts SMS records that pass the same ACL
            // filter and carry the fixed ToGuid value below. Those records must also have a
            // ToPhone in the list and Sms.direction equal to 1.
            if (mobileNumbersForSMS != null && mobileNumbersForSMS.Length > 0)
            {
                query = Query.Or(query, Query.And(queryAcls, Query.EQ("ActionType",EActionType.SMS),Query.EQ("ToGuid", "2D3962F2-ED5A-43E8-A8B9-F04D7B1D1B9B"), Query.In("ToPhone", new BsonArray(mobileNumbersForSMS)), Query.EQ("Sms.direction", 1)));
            }

            // The filter is ANDed onto the whole query after the SMS OR, so it restricts both the
            // person branch and the SMS branch. For example, FILTER_CALLS_INCOMING drops every SMS
            // match, since that branch requires ActionType SMS.
            switch (search)
            {
                // The three call filters differ only in their flags. Answered needs IncomingCall 0
                // and Success 1, incoming needs IncomingCall 1 with any Success, and not answered
                // needs both flags at 0.
                case EActionType.FILTER_CALLS_ANSWERED:
                    query = Query.And(query, Query.EQ("ActionType",EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    query = Query.And(query, Query.EQ("Call.Success", 1));
                    break;
                case EActionType.FILTER_CALLS_INCOMING:
                    query = Query.And(query, Query.EQ("ActionType", EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 1));
                    break;
                case EActionType.FILTER_CALLS_NOT_ANSWERED:
                    query = Query.And(query, Query.EQ("ActionType", EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.Success", 0));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    break;
                // FILTER_DOCUMENTS keeps every action type except CALL.
                case EActionType.FILTER_DOCUMENTS:
                    query = Query.And(query, Query.NE("ActionType", EActionType.CALL));
                    break;
                default:
                    // FILTER_ALL adds no condition; any other value is matched directly against
                    // the document's ActionType.
                    if (search == EActionType.FILTER_ALL)
                    {

                    }
                    else
                    {
                        query = Query.And(query, Query.EQ("ActionType", search));
                    }
                    break;
            }

            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);
            return resultDocuments.ToList();

        }
        /// <summary>
        /// Uses the same switch as GetPersonDocumentsByTypeWithAcls, but the query holds only the
        /// ACL filter and the type filter. No ToGuid, OwnerGuid or phone conditions are added.
        /// </summary>
        public List<CDocument> GetMyDocumentsByTypeWithAcls(string ownerGuid, string personGuid, string[] acls, int pageNumber, int pagelength, EActionType search, Boolean querySMS = false)
        {
            var collection = _databaseMongo.getCollection<CDocument>();
            IMongoQuery query = new QueryDocument();

            query = getACLSQuery(acls);

            switch (search)
            {
                case EActionType.FILTER_CALLS_ANSWERED:
                    query = Query.And(query, Query.EQ("ActionType", EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    query = Query.And(query, Query.EQ("Call.Success", 1));
                    break;
                case EActionType.FILTER_CALLS_INCOMING:
                    query = Query.And(query, Query.EQ("ActionType", EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 1));
                    break;
                case EActionType.FILTER_CALLS_NOT_ANSWERED:
                    query = Query.And(query, Query.EQ("ActionType", EActionType.CALL));
                    query = Query.And(query, Query.EQ("Call.Success", 0));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    break;
                case EActionType.FILTER_DOCUMENTS:
                    query = Query.And(query, Query.NE("ActionType", EActionType.CALL));
                    break;
                default:
                    if (search != EActionType.FILTER_ALL)
                    {
                        query = Query.And(query, Query.EQ("ActionType", search));
                    }
                    break;
            }

            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);
            return resultDocuments.ToList();
        }

        /// <summary>
        /// Like GetMyDocumentsByTypeWithAcls, but the filter comes as a string that
        /// setQueryActionType parses. That string can combine several action types and field
        /// equalities.
        /// </summary>
        public List<CDocument> GetMyDocumentsWithAcls(string ownerGuid, string personGuid, string[] acls, int pageNumber, int pagelength, string search,Boolean querySMS = false)
        {
            
            IMongoQuery query=null;

            // no person guid is checked, because the person is owner of the document : acls are used to ease/speed the query process 
            // also note that we do not query the "ToGuid"
            var collection = _databaseMongo.getCollection<CDocument>();

            query = getACLSQuery(acls);
            
            setQueryActionType(ref query, search);

            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);

            return resultDocuments.ToList();


        }

        /// <summary>
        /// Accepts documents, within the ACL filter, where the person is either the recipient
        /// (ToGuid) or the owner (OwnerGuid).
        /// </summary>
        public List<CDocument> GetMyPersonDocumentsWithAcls(string personGuid, string[] acls, int pageNumber, int pagelength, string search, String[] mobileNumbersForSMS = null)
        {
            var collection = _databaseMongo.getCollection<CDocument>();
       
            var queryAcls = getACLSQuery(acls);
     
            IMongoQuery query = Query.And(queryAcls, Query.Or(Query.EQ("ToGuid", personGuid),Query.EQ("OwnerGuid",personGuid)));

            // Here the type filter is applied before the SMS branch is ORed in, so SMS records
            // matched by phone number come back whatever search asks for.
            // GetPersonDocumentsByTypeWithAcls applies its filter after the OR instead.
            setQueryActionType(ref query, search);

            if (mobileNumbersForSMS != null && mobileNumbersForSMS.Length > 0)
            {
                query = Query.Or(query, Query.And(queryAcls, Query.EQ("ActionType", EActionType.SMS), Query.EQ("ToGuid", "2D3962F2-ED5A-43E8-A8B9-F04D7B1D1B9B"), Query.In("ToPhone", new BsonArray(mobileNumbersForSMS)), Query.EQ("Sms.direction", 1)));
            }
            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);
            return resultDocuments.ToList();
        }

        /// <summary>
        /// A recipient-only form of GetMyPersonDocumentsWithAcls: it matches ToGuid alone, with the
        /// same step order, so its SMS branch is likewise not narrowed by search.
        /// </summary>
        public List<CDocument> GetPersonDocumentsWithAcls(string personGuid, string[] acls, int pageNumber, int pagelength, string search, String[] mobileNumbersForSMS = null)
        {
            var collection = _databaseMongo.getCollection<CDocument>();

            var queryAcls = getACLSQuery(acls);
            IMongoQuery query = Query.And(queryAcls, Query.EQ("ToGuid", personGuid));

            setQueryActionType(ref query, search);

            if (mobileNumbersForSMS != null && mobileNumbersForSMS.Length > 0)
            {
                query = Query.Or(query, Query.And(queryAcls, Query.EQ("ActionType", EActionType.SMS), Query.EQ("ToGuid", "2D3962F2-ED5A-43E8-A8B9-F04D7B1D1B9B"), Query.In("ToPhone", new BsonArray(mobileNumbersForSMS)), Query.EQ("Sms.direction", 1)));
            }
            // order by the date
            var sortBy = SortBy.Descending("CreateOn");

            var resultDocuments = collection.Find(query).SetSortOrder(sortBy).SetSkip((pageNumber - 1) * pagelength).SetLimit(pagelength);
            return resultDocuments.ToList();
        }


        // Current Conversation

        public string GetCurrentConversationIdByPersonGuids(string[] personGuids)
        {
            var collection = _databaseMongo.getCollection<CCurrentConversation>();

            // Matches the conversation holding exactly these guids, in any order.
            var queryCurrentConversation = Query.And(Query.All("PersonGuids", new BsonArray(personGuids)), Query.Size("PersonGuids", personGuids.Length));
            // Size counts array elements, duplicates included, so an input of ["a","a"] does not
            // match a stored ["a"].
            var currentConversation = collection.Find(queryCurrentConversation).FirstOrDefault();

            // When no conversation holds exactly these ids, a new one is created with them and
            // saved before its Guid is returned, so later calls with the same ids find it.
            if (currentConversation == null)
            {
                currentConversation = new CCurrentConversation();
                currentConversation.PersonGuids = personGuids.ToList();

                _databaseMongo.Save<CCurrentConversation>(currentConversation);
            }

            return currentConversation.Guid;
        }

        /// <summary>
        /// Narrows query from a '|'-separated filter. Each FieldEQValue term is ANDed as a field
        /// equality, while the other terms are parsed as EActionType names, ORed together and ANDed
        /// once at the end. For example, "NameEQBob|CALL|SMS" gives query AND Name = "Bob" AND
        /// (CALL match OR SMS match). A blank search leaves query unchanged, and the ref parameter
        /// hands the result back to the caller's variable.
        /// </summary>
        private void setQueryActionType(ref IMongoQuery query,string search) 
        {
            if (!string.IsNullOrWhiteSpace(search))
            {
                var searchCategories = search.Split('|');
                IMongoQuery queryCategory = null;
                // category = filter is supposed to be empty or composed of several categories
                if (searchCategories != null && searchCategories.Length >1)
                {
                    foreach (string category in searchCategories)
                    {
                        // Unlike in GetDocumentsWithAcls, these parts are not trimmed, so spaces
                        // around "EQ" stay in the field name and in the value.
                        if (category.IndexOf("EQ") > 0)
                        {
                            string[] fieldValue = category.Split(new string[] { "EQ" }, 2, StringSplitOptions.None);
                            if (isFieldName(fieldValue[0]))
                            {
                                query = Query.And(query, Query.EQ(fieldValue[0], fieldValue[1]));
                            }
                        }
                        else
                        {
                            EActionType anActionType;
                            // Enum.TryParse also accepts numeric text, and unknown names are
                            // skipped without error. FILTER_ALL parses, but getActionTypeQuery
                            // returns null for it.
                            if (Enum.TryParse(category, out anActionType))
                            {
                                var queryFilter = getActionTypeQuery(anActionType);
                                queryCategory = Query.Or(queryCategory, queryFilter);
                            }
                        }
                    }
                }
                // filter is supposed to be equal to one category
                else if (searchCategories != null && searchCategories.Length > 0)
                {
                    EActionType anActionType;
                    if (Enum.TryParse(searchCategories[0], out anActionType))
                    {
                        queryCategory = getActionTypeQuery(anActionType);
                    }
                }

                if (queryCategory != null)
                {
                    query = Query.And(query,queryCategory);
                }
            }
        }

        /// <summary>
        /// Accepts a non-blank name that does not begin with "$" once leading spaces are removed,
        /// so an operator key cannot serve as the field of an equality.
        /// </summary>
        private static bool isFieldName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && !name.TrimStart().StartsWith("$");
        }

        /// <summary>
        /// Builds a standalone query for one filter value, following the same rules as the switches
        /// above but starting from an ActionType condition instead of ANDing onto an existing
        /// query. It returns null for FILTER_ALL.
        /// </summary>
        private IMongoQuery getActionTypeQuery(EActionType search)
        {
            IMongoQuery query=null;

            switch (search)
            {
                case EActionType.FILTER_CALLS_ANSWERED:
                    query = Query.EQ("ActionType", EActionType.CALL);
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    query = Query.And(query, Query.EQ("Call.Success", 1));
                    break;
                case EActionType.FILTER_CALLS_INCOMING:
                    query = Query.EQ("ActionType", EActionType.CALL);
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 1));
                    break;
                case EActionType.FILTER_CALLS_NOT_ANSWERED:
                    query = Query.EQ("ActionType", EActionType.CALL);
                    query = Query.And(query, Query.EQ("Call.Success", 0));
                    query = Query.And(query, Query.EQ("Call.IncomingCall", 0));
                    break;
                case EActionType.FILTER_DOCUMENTS:
                    query = Query.NE("ActionType", EActionType.CALL);
                    break;

                default:
                    if (search != EActionType.FILTER_ALL)
                    {
                        query = Query.EQ("ActionType", search);
                    }
                    break;
            }

            return query;
        }

        /// <summary>
        /// Sorts entries by first character: "u" for user, "g" for group and "d" for domain. It
        /// then drops the first two characters, so "u_42" yields "42". An entry of one character
        /// with a known prefix makes Substring throw, and entries with any other first character
        /// are ignored.
        /// </summary>
        private IMongoQuery getACLSQuery(string[] acls)
        {
            IMongoQuery queryResult = null;

            if (acls != null && acls.Length > 0)
            {
                var userGuids = acls.Where(a => a.IndexOf("u") == 0).Select(a => a.Substring(2)).ToArray();
                var groupGuids = acls.Where(a => a.IndexOf("g") == 0).Select(a => a.Substring(2)).ToArray();
                var domainGuids = acls.Where(a => a.IndexOf("d") == 0).Select(a => a.Substring(2)).ToArray();

                IMongoQuery queryUserAcls = null;
                IMongoQuery queryGroupAcls = null;
                IMongoQuery queryDomainAcls = null;

                // USER ACLS
                if (userGuids != null && userGuids.Length > 0)
                {
                    // A user id found in Acls grants access without any AclsDeny check.
                    queryUserAcls = Query.In("Acls", new BsonArray(userGuids));
                }

                // GROUP ACLS
                if (groupGuids != null && groupGuids.Length > 0)
                {

                    // Group access needs a group id in Acls and none of the group or user ids in
                    // AclsDeny, so a document that lists the group but denies the user is
                    // excluded.
                    var unionUserGroup = userGuids != null ? groupGuids.Union(userGuids) : groupGuids;

                    queryGroupAcls = Query.And(Query.In("Acls", new BsonArray(groupGuids)),
                        Query.NotIn("AclsDeny", new BsonArray(unionUserGroup)));
                }
                // DOMAIN ACLS
                if (domainGuids != null && domainGuids.Length > 0)
                {
                    // Domain access is refused when AclsDeny holds any of the domain, group or
                    // user ids.
                    var unionDomainUserGroup = groupGuids != null ? domainGuids.Union(groupGuids) : domainGuids;
                    var results = userGuids == null ? unionDomainUserGroup : unionDomainUserGroup.Union(userGuids);

                    queryDomainAcls = Query.And(Query.In("Acls", new BsonArray(domainGuids)),
                        Query.NotIn("AclsDeny", new BsonArray(results)));
                }

                // RESULT MIX

                if (queryUserAcls != null || queryGroupAcls != null || queryDomainAcls != null)
                {

                    // The three grants are ORed. With the entries "u_1" and "g_2", a document
                    // passes if Acls holds "1", or if Acls holds "2" and AclsDeny holds neither
                    // "1" nor "2". When acls is null or empty, or no entry has a known prefix, the
                    // method returns null.
                    queryResult = Query.Or(queryUserAcls, queryGroupAcls, queryDomainAcls);
                }
            }

            return queryResult;
        }
    }
}
