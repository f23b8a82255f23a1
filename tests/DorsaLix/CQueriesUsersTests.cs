/*
 * Checks CQueriesUsers.GetUserByEmail against contacts saved with one email each: case is ignored,
 * only contacts flagged IsUser count, and an unknown address gives null.
 */
using System.Collections.Generic;
using DorsaLix;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CQueriesUsersTests
    {
        private readonly CDatabaseMongo _database = CDorsaLixStore.Open();

        private CContact save(bool isUser, string email)
        {
            CContact contact = new CContact { IsUser = isUser, Emails = new List<CContactInfo> { new CContactInfo { Value = email } } };
            _database.Save(contact);
            return contact;
        }

        [Fact]
        public void GetUserByEmail_FindsTheUserWhateverTheCaseAndSkipsContacts()
        {
            // A non-user contact with the same address is saved first, so a lookup that ignored
            // IsUser could return it instead.
            save(false, "jane.doe@example.com");
            CContact user = save(true, "jane.doe@example.com");

            CContact found = new CQueriesUsers(_database).GetUserByEmail("Jane.Doe@Example.com");

            Assert.NotNull(found);
            Assert.Equal(user.Guid, found.Guid);
        }

        [Fact]
        public void GetUserByEmail_OfAnUnknownAddressGivesNull()
        {
            save(true, "jane.doe@example.com");

            Assert.Null(new CQueriesUsers(_database).GetUserByEmail("john@example.com"));
        }
    }
}
