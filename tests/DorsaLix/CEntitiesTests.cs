/*
 * Saves entities through a database of their own and reads them back, checking the ids that saving
 * gives and a computed price.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaLix;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    /// <summary>
    /// Entities as the database stores them: their ids and their computed values.
    /// </summary>
    public class CEntitiesTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test opens a fresh store whose
        /// collections start empty.
        /// </summary>
        private readonly CDatabaseMongo _database = CDorsaLixStore.Open();

        [Fact]
        public void CIntIdGenerator_GivesTheNextIntId()
        {
            CCloudInvoice first = new CCloudInvoice { InvoiceNumber = "A1", TotalPrice = 100, TVA = 0.2 };
            CCloudInvoice second = new CCloudInvoice { InvoiceNumber = "A2" };

            _database.Save(first);
            _database.Save(second);

            // The test expects ids given in saving order, 1 then 2, in that empty store.
            Assert.Equal(1, first.ID);
            Assert.Equal(2, second.ID);
            // A total of 100 with TVA 0.2 is expected to read back as 120.0.
            Assert.Equal(120.0, _database.Queryable<CCloudInvoice>().Single(i => i.ID == 1).TotalPriceTTC);
        }

        [Fact]
        public void CAstUser_IsKeyedByItsGuidAndKeepsItsOtherGuids()
        {
            CAstUser user = new CAstUser { SeldarexUserGuid = "user", EntityGuid = "entity", LineGuids = new List<string>() };

            _database.Save(user);
            CAstUser stored = _database.Queryable<CAstUser>().Single();

            // Saving must give the user a Guid, and the stored copy must carry the same one.
            Assert.False(string.IsNullOrEmpty(user.Guid));
            Assert.Equal(user.Guid, stored.Guid);
            Assert.Equal("user", stored.SeldarexUserGuid);
            Assert.Equal("entity", stored.EntityGuid);
        }
    }
}
