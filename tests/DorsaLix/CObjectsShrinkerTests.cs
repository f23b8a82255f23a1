/*
 * Checks that CObjectsShrinker.KeepProperties rewrites the object behind a ref argument so that
 * only the listed properties keep their values and all others fall back to their defaults. The
 * first case shows that names match regardless of case and that a dotted path reaches into a
 * nested object. The second shows that an array is shrunk element by element.
 */
using DorsaLix;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CObjectsShrinkerTests
    {
        [Fact]
        public void KeepProperties_KeepsTheNamedPropertiesAndTheDottedPaths()
        {
            object data = new CContact
            {
                Firstname = "Jane",
                Lastname = "Doe",
                IsUser = true,
                UserInfos = new CUserInfos { Username = "jdoe", Password = "secret" },
            };

            // IsUser is not listed, so it ends false even though it was set to true.
            CObjectsShrinker.KeepProperties(ref data, new[] { "FIRSTNAME", "userinfos.username" });

            CContact contact = (CContact)data;
            Assert.Equal("Jane", contact.Firstname);
            Assert.Null(contact.Lastname);
            Assert.False(contact.IsUser);
            Assert.Equal("jdoe", contact.UserInfos.Username);
            Assert.Null(contact.UserInfos.Password);
        }

        [Fact]
        public void KeepProperties_ShrinksEachElementOfAnArray()
        {
            object data = new[] { new CDomain { Name = "a", CompanyGuid = "c1" }, new CDomain { Name = "b", CompanyGuid = "c2" } };

            CObjectsShrinker.KeepProperties(ref data, new[] { "Name" });

            CDomain[] domains = (CDomain[])data;
            Assert.Equal("a", domains[0].Name);
            Assert.Null(domains[0].CompanyGuid);
            Assert.Null(domains[1].CompanyGuid);
        }
    }
}
