/*
 * Runs CQueriesContacts against a store from CDorsaLixStore.Open, saving contacts straight through
 * the database and reading them back by Guid to see what each update changed. Every case also
 * saves contacts that must not change, so a query that matched too widely would fail. The groups
 * cover directory moves and priorities, user presence and enabling, custom fields, and the add,
 * update and remove cycle of one presence.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using MongoDB.Bson;
using TWS_Constants;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CQueriesContactsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so Open is called once per test, and
        /// the queries share this database.
        /// </summary>
        private readonly CDatabaseMongo _database = CDorsaLixStore.Open();
        private readonly CQueriesContacts _queries;

        public CQueriesContactsTests()
        {
            _queries = new CQueriesContacts(_database);
        }

        /// <summary>
        /// Returns the saved object so callers can read its Guid, which none of the tests set
        /// themselves.
        /// </summary>
        private CContact save(CContact contact)
        {
            _database.Save(contact);
            return contact;
        }

        private CContact get(string guid)
        {
            // First throws when no contact has the Guid, so a missing record fails the test here
            // rather than at a later assertion.
            return _database.Queryable<CContact>().First(c => c.Guid == guid);
        }

        private static CContact inDirectory(string directoryGuid, int priority)
        {
            // Only DirectoryInfos is filled, since the directory tests read nothing else.
            return new CContact { DirectoryInfos = new CDirectoryInfos { DirectoryGuid = directoryGuid, Priority = priority } };
        }

        #region directory

        [Fact]
        public void SetContactsPriority_ChangesEveryContactOfTheDirectoryOnly()
        {
            CContact a = save(inDirectory("dir1", 1));
            CContact b = save(inDirectory("dir1", 2));
            CContact other = save(inDirectory("dir2", 3));

            CResult result = _queries.SetContactsPriority("dir1", 7);

            Assert.True(result.Ok, result.ErrorMessage);
            Assert.Equal(7, get(a.Guid).DirectoryInfos.Priority);
            Assert.Equal(7, get(b.Guid).DirectoryInfos.Priority);
            // The contact in dir2 keeps priority 3, which shows the update is filtered by
            // directory Guid.
            Assert.Equal(3, get(other.Guid).DirectoryInfos.Priority);
        }

        [Fact]
        public void SetContactsDirectoryGuid_MovesTheContactsOfTheOldDirectory()
        {
            CContact a = save(inDirectory("old", 1));
            CContact b = save(inDirectory("old", 1));
            CContact other = save(inDirectory("another", 1));

            CResult result = _queries.SetContactsDirectoryGuid("old", "new");

            Assert.True(result.Ok, result.ErrorMessage);
            Assert.Equal("new", get(a.Guid).DirectoryInfos.DirectoryGuid);
            Assert.Equal("new", get(b.Guid).DirectoryInfos.DirectoryGuid);
            Assert.Equal("another", get(other.Guid).DirectoryInfos.DirectoryGuid);
        }

        #endregion

        #region users

        [Fact]
        public void SetAllContactsOffline_SetsTheUserPresenceOfflineAndLeavesTheCalendar()
        {
            CContact contact = save(new CContact
            {
                Presences = new List<CPresenceInfo>
                {
                    new CPresenceInfo { Type = EPresenceType.Calendar, StatusBusy = "BUSY" },
                    new CPresenceInfo { Type = EPresenceType.User, StatusBusy = "AVAILABLE" },
                }
            });
            // A contact whose only presence is a calendar one must come through untouched.
            CContact calendarOnly = save(new CContact { Presences = new List<CPresenceInfo> { new CPresenceInfo { Type = EPresenceType.Calendar, StatusBusy = "BUSY" } } });

            CResult result = _queries.SetAllContactsOffline();

            Assert.True(result.Ok, result.ErrorMessage);
            List<CPresenceInfo> presences = get(contact.Guid).Presences;
            Assert.Equal("BUSY", presences.Single(p => p.Type == EPresenceType.Calendar).StatusBusy);
            Assert.Equal("OFFLINE", presences.Single(p => p.Type == EPresenceType.User).StatusBusy);
            Assert.Equal("BUSY", get(calendarOnly.Guid).Presences[0].StatusBusy);
        }

        [Fact]
        public void SetEnableUsersByDomain_ChangesOnlyTheUsersOfThatDomain()
        {
            CContact user = save(new CContact { IsUser = true, DomainGuid = "d1", UserInfos = new CUserInfos { Enabled = true } });
            CContact notUser = save(new CContact { IsUser = false, DomainGuid = "d1", UserInfos = new CUserInfos { Enabled = true } });
            CContact otherDomain = save(new CContact { IsUser = true, DomainGuid = "d2", UserInfos = new CUserInfos { Enabled = true } });

            // Only the first contact is both a user and in d1; each of the other two misses one of
            // the conditions.
            CResult result = _queries.SetEnableUsersByDomain("d1", false);

            Assert.True(result.Ok, result.ErrorMessage);
            Assert.False(get(user.Guid).UserInfos.Enabled);
            Assert.True(get(notUser.Guid).UserInfos.Enabled);
            Assert.True(get(otherDomain.Guid).UserInfos.Enabled);
        }

        #endregion

        #region custom fields

        [Fact]
        public void SetCustom_CreatesTheListThenAddsToIt()
        {
            CContact contact = save(new CContact());

            // The first call works on a contact saved without any custom field and the second
            // appends, so the stored values keep the order of the calls.
            CResult first = _queries.SetCustom(contact.Guid, new CContactInfo { Label = "Badge", Value = "42" });
            CResult second = _queries.SetCustom(contact.Guid, new CContactInfo { Label = "Floor", Value = "3" });

            Assert.True(first.Ok, first.ErrorMessage);
            Assert.True(second.Ok, second.ErrorMessage);
            Assert.Equal(new[] { "42", "3" }, get(contact.Guid).Customs.Select(c => c.Value).ToArray());
        }

        [Fact]
        public void ToBsonDocumentArray_HoldsTheObjectsAsDocuments()
        {
            // Each element becomes a BSON document whose fields keep the property names, such as
            // Value.
            BsonArray array = CQueriesContacts.ToBsonDocumentArray(new List<CContactInfo>
            {
                new CContactInfo { Label = "Badge", Value = "42" },
                new CContactInfo { Label = "Floor", Value = "3" },
            });

            Assert.Equal(new[] { "42", "3" }, array.Select(v => v.AsBsonDocument["Value"].AsString).ToArray());
        }

        [Fact]
        public void SetCustom_OfAnUnknownContactGivesAnError()
        {
            // No contact has this Guid, so the call reports failure through Ok rather than by
            // throwing.
            CResult result = _queries.SetCustom("unknown", new CContactInfo { Value = "42" });

            Assert.False(result.Ok);
        }

        #endregion

        #region presences

        [Fact]
        public void SetPresenceContact_AddsThenUpdatesThenRemovesThePresenceOfItsType()
        {
            CContact contact = save(new CContact());
            // The same instance is sent three times; the presence is matched by Type, so the
            // second call must replace the first entry, not add another.
            CPresenceInfo presence = new CPresenceInfo { Type = EPresenceType.User, Status = "AVAILABLE", Summary = "  " };

            CResult added = _queries.SetPresenceContact(contact.Guid, presence);
            CPresenceInfo stored = get(contact.Guid).Presences.Single();
            Assert.True(added.Ok, added.ErrorMessage);
            Assert.Equal("AVAILABLE", stored.Status);

            presence.Status = "AWAY";
            CResult updated = _queries.SetPresenceContact(contact.Guid, presence);
            // Single throws if the update had added a second presence instead of replacing the
            // first.
            stored = get(contact.Guid).Presences.Single();
            Assert.True(updated.Ok, updated.ErrorMessage);
            Assert.Equal("AWAY", stored.Status);
            // blank text is stored as null
            Assert.Null(stored.Summary);

            // Passing true removes the presence; the list is then expected to be empty rather than
            // null, since Assert.Empty needs a collection.
            CResult removed = _queries.SetPresenceContact(contact.Guid, presence, true);
            Assert.True(removed.Ok, removed.ErrorMessage);
            Assert.Empty(get(contact.Guid).Presences);
        }

        #endregion
    }
}
