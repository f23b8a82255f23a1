/*
 * Runs CQueriesDocuments against a freshly opened store, saving call and SMS documents that differ
 * in recipient, type, call flags and access lists, then compares the subjects the queries return.
 * The save helper stamps each document a minute after the previous one, so expected arrays list
 * subjects newest first. The cases cover paging by type, the call filters, search strings that mix
 * field conditions with action types, allow and deny lists, and how a current conversation id is
 * found or created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CQueriesDocumentsTests
    {
        private readonly CDatabaseMongo _database = CDorsaLixStore.Open();
        private readonly CQueriesDocuments _queries;
        /// <summary>
        /// A fixed start in UTC makes creation times, and so the sort order, depend only on the
        /// order of saves.
        /// </summary>
        private readonly DateTime _start = new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Raised by each save, and starts again at zero in every test because each test gets a new
        /// instance.
        /// </summary>
        private int _minutes = 0;

        public CQueriesDocumentsTests()
        {
            _queries = new CQueriesDocuments(_database);
        }

        /// <summary>
        /// Saves a document; each one is a minute newer than the one before.
        /// </summary>
        private CDocument save(string subject, EActionType type, string toGuid, string[] acls, string[] aclsDeny = null, int incomingCall = 0, int success = 1)
        {
            CDocument document = new CDocument
            {
                Subject = subject,
                OwnerGuid = "owner",
                ToGuid = toGuid,
                CreateOn = _start.AddMinutes(_minutes++),
                ActionType = type,
                Acls = acls.ToList(),
                AclsDeny = aclsDeny == null ? new List<string>() : aclsDeny.ToList(),
                Call = type == EActionType.CALL ? new CCall { IncomingCall = incomingCall, Success = success } : null,
            };
            _database.Save(document);
            return document;
        }

        private static string[] subjects(List<CDocument> documents)
        {
            return documents.Select(d => d.Subject).ToArray();
        }

        #region timelines

        [Fact]
        public void GetMyDocumentsByTypeWithAcls_GivesTheDocumentsOfTheTypeNewestFirstByPage()
        {
            save("call1", EActionType.CALL, "p1", new[] { "me" });
            save("sms1", EActionType.SMS, "p1", new[] { "me" });
            save("call2", EActionType.CALL, "p1", new[] { "me" });
            save("call3", EActionType.CALL, "p1", new[] { "me" });
            save("callOfOther", EActionType.CALL, "p1", new[] { "other" });

            // Callers pass prefixed ids such as u:me, while the documents store the bare id me in
            // Acls, so the query must match across the two forms.
            string[] acls = { "u:me" };
            // Three calls are visible to me and the page size is 2, so page 1 holds call3 and
            // call2 and page 2 holds call1; the SMS and the call visible only to other never
            // appear.
            Assert.Equal(new[] { "call3", "call2" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 2, EActionType.CALL)));
            Assert.Equal(new[] { "call1" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 2, 2, EActionType.CALL)));
        }

        [Fact]
        public void GetMyDocumentsByTypeWithAcls_FiltersTheCalls()
        {
            save("incoming", EActionType.CALL, "p1", new[] { "me" }, incomingCall: 1);
            save("answered", EActionType.CALL, "p1", new[] { "me" }, incomingCall: 0, success: 1);
            save("missed", EActionType.CALL, "p1", new[] { "me" }, incomingCall: 0, success: 0);
            save("sms", EActionType.SMS, "p1", new[] { "me" });

            string[] acls = { "u:me" };
            Assert.Equal(new[] { "incoming" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 10, EActionType.FILTER_CALLS_INCOMING)));
            Assert.Equal(new[] { "answered" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 10, EActionType.FILTER_CALLS_ANSWERED)));
            Assert.Equal(new[] { "missed" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 10, EActionType.FILTER_CALLS_NOT_ANSWERED)));
            Assert.Equal(new[] { "sms" }, subjects(_queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 10, EActionType.FILTER_DOCUMENTS)));
            // FILTER_ALL keeps all four documents, whatever their type.
            Assert.Equal(4, _queries.GetMyDocumentsByTypeWithAcls("owner", null, acls, 1, 10, EActionType.FILTER_ALL).Count);
        }

        [Fact]
        public void GetPersonDocumentsWithAcls_GivesTheDocumentsSentToThePerson()
        {
            save("toP1", EActionType.CALL, "p1", new[] { "me" });
            save("toP2", EActionType.CALL, "p2", new[] { "me" });
            save("toP1Hidden", EActionType.CALL, "p1", new[] { "other" });

            // Matching is by ToGuid, so the call to p2 and the one that only other may read are
            // both dropped.
            Assert.Equal(new[] { "toP1" }, subjects(_queries.GetPersonDocumentsWithAcls("p1", new[] { "u:me" }, 1, 10, null)));
        }

        [Fact]
        public void GetMyDocumentsWithAcls_SearchesByFieldAndByActionTypes()
        {
            save("callP1", EActionType.CALL, "p1", new[] { "me" });
            save("smsP1", EActionType.SMS, "p1", new[] { "me" });
            save("callP2", EActionType.CALL, "p2", new[] { "me" });
            save("callQE", EActionType.CALL, "QE7", new[] { "me" });

            string[] acls = { "u:me" };
            // a field condition and an action type, separated by '|'
            Assert.Equal(new[] { "callP1" }, subjects(_queries.GetMyDocumentsWithAcls("owner", null, acls, 1, 10, "ToGuidEQp1|CALL")));
            // a value holding the letters E and Q
            Assert.Equal(new[] { "callQE" }, subjects(_queries.GetMyDocumentsWithAcls("owner", null, acls, 1, 10, "ToGuidEQQE7|CALL")));
            // a single entry is read as an action type
            Assert.Equal(new[] { "smsP1" }, subjects(_queries.GetMyDocumentsWithAcls("owner", null, acls, 1, 10, "SMS")));
        }

        /// <summary>
        /// GetDocumentsWithAcls is marked Obsolete, hence warning 612 is turned off around its
        /// call; unlike the other queries it takes bare ids and no owner.
        /// </summary>
        [Fact]
        public void GetDocumentsWithAcls_SearchesByField()
        {
            save("callP1", EActionType.CALL, "p1", new[] { "me" });
            save("callQE", EActionType.CALL, "QE7", new[] { "me" });

            // a value holding the letters E and Q
#pragma warning disable 612
            Assert.Equal(new[] { "callQE" }, subjects(_queries.GetDocumentsWithAcls(new[] { "me" }, 1, 10, "ToGuidEQQE7")));
#pragma warning restore 612
        }

        #endregion

        #region ACLs

        [Fact]
        public void GetMyDocumentsWithAcls_LeavesOutTheDocumentsDeniedToTheUserOrItsGroup()
        {
            save("mine", EActionType.CALL, "p1", new[] { "me" });
            save("group", EActionType.CALL, "p1", new[] { "g1" });
            save("groupDeniedToMe", EActionType.CALL, "p1", new[] { "g1" }, new[] { "me" });
            save("domain", EActionType.CALL, "p1", new[] { "d1" });
            save("domainDeniedToGroup", EActionType.CALL, "p1", new[] { "d1" }, new[] { "g1" });
            save("otherGroup", EActionType.CALL, "p1", new[] { "g2" });

            // The user is also in g1 and d1. A deny entry drops a document when it names the user
            // or one of the user's groups, even if an allow entry matches. g2 matches nothing, so
            // domain, group and mine remain, newest first.
            List<CDocument> found = _queries.GetMyDocumentsWithAcls("owner", null, new[] { "u:me", "g:g1", "d:d1" }, 1, 10, null);

            Assert.Equal(new[] { "domain", "group", "mine" }, subjects(found));
        }

        #endregion

        #region current conversation

        [Fact]
        public void GetCurrentConversationIdByPersonGuids_CreatesTheConversationThenFindsIt()
        {
            // Call order matters: the p1 and p3 conversation exists before p1 and p2 ask, and the
            // reversed pair must then find the same id.
            IDatabase database = _database;

            string withP3 = database.GetCurrentConversationIdByPersonGuids(new[] { "p1", "p3" });
            string created = database.GetCurrentConversationIdByPersonGuids(new[] { "p1", "p2" });
            string found = database.GetCurrentConversationIdByPersonGuids(new[] { "p2", "p1" });

            Assert.False(string.IsNullOrEmpty(created));
            // p1 already talks with p3: the conversation of p1 and p2 is another one
            Assert.NotEqual(withP3, created);
            Assert.Equal(created, found);
            // A single person is a different set from p1 and p2, so it must not get their id.
            Assert.NotEqual(created, database.GetCurrentConversationIdByPersonGuids(new[] { "p2" }));
        }

        #endregion
    }
}
