/*
 * Checks the caches of the static context. Each test stores a record under a fresh guid and reads
 * it through a cache. It then publishes or stores an update to see whether the next read gives the
 * kept object or a newly read one. assertKeptThenEvicted performs the kept-then-reloaded check by
 * object identity, not by value. Every test shares the store set up once by CContextSetup.Init, so
 * fresh guids keep one test's records apart from another's.
 */
using System;
using DorsaLix;
using DorsaLix.Cloud;
using TWS_Constants;
using TWS_Context;
using TWS_Context.Controllers;
using Xunit;

namespace TWS.Tests.TWSContext
{
    /// <summary>
    /// Joining the CContext collection makes xUnit run these tests one after another with the other
    /// classes that use the static context.
    /// </summary>
    [Collection("CContext")]
    public class CCachesTests
    {
        public CCachesTests()
        {
            CContextSetup.Init();
        }

        /// <summary>
        /// Cast to the concrete controller, through which the tests call Publish and CheckUpdates.
        /// </summary>
        private static CUpdateController update
        {
            get { return (CUpdateController)CContext.Controllers.Update; }
        }

        /// <summary>
        /// The item is read once and kept; after the update it is read again.
        /// </summary>
        private static void assertKeptThenEvicted<T>(CCacheBase<T> cache, string key, EUpdateWhat what) where T : class
        {
            var first = cache.Get(key);
            Assert.NotNull(first);
            // A second Get that returns the very same instance shows the first read was kept
            // rather than read again.
            Assert.Same(first, cache.Get(key));

            // The update kind differs per cache, for example DirectoryContact for Directory and
            // DomainDeleted for Domain, so each test passes the kind it expects to evict that
            // cache.
            update.Publish(what, key);

            var second = cache.Get(key);
            Assert.NotNull(second);
            // NotSame rather than NotEqual: the record itself is unchanged, so only a new instance
            // proves the cache read the store again.
            Assert.NotSame(first, second);
        }

        [Fact]
        public void Directory_KeptUntilADirectoryUpdate()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CDirectory() { Guid = guid });
            assertKeptThenEvicted(CContext.Caches.Directory, guid, EUpdateWhat.DirectoryContact);
        }

        [Fact]
        public void Domain_KeptUntilADomainUpdate()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CDomain() { Guid = guid });
            assertKeptThenEvicted(CContext.Caches.Domain, guid, EUpdateWhat.DomainDeleted);
        }

        [Fact]
        public void Company_KeptUntilACompanyUpdate()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CCompany() { Guid = guid });
            assertKeptThenEvicted(CContext.Caches.Company, guid, EUpdateWhat.Company);
        }

        [Fact]
        public void CompanyDomain_GivesTheCompanyOfTheDomain_UntilADomainUpdate()
        {
            var guidDomain = CContextSetup.NewGuid();
            var guidCompany = CContextSetup.NewGuid();
            CContext.Database.Save(new CCompany() { Guid = guidCompany });
            CContext.Database.Save(new CDomain() { Guid = guidDomain, CompanyGuid = guidCompany });

            // CompanyDomain maps a domain guid to a company: the domain saved with CompanyGuid
            // gives back that company's record.
            Assert.Equal(guidCompany, CContext.Caches.CompanyDomain.Get(guidDomain).Guid);
            assertKeptThenEvicted(CContext.Caches.CompanyDomain, guidDomain, EUpdateWhat.Domain);
        }

        [Fact]
        public void CloudCompany_KeptUntilACloudCompanyUpdate()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CCloudCompany() { Guid = guid, Email = "company@tws.test" });
            assertKeptThenEvicted(CContext.Caches.CloudCompany, guid, EUpdateWhat.CloudCompany);
        }

        [Fact]
        public void DomainsByCompany_ListsTheCloudDomains_UntilTheCompanyIsDeleted()
        {
            var guidCompany = CContextSetup.NewGuid();
            var guidDomain1 = CContextSetup.NewGuid();
            var guidDomain2 = CContextSetup.NewGuid();
            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain1, CompanyGuid = guidCompany });

            Assert.Equal(new[] { guidDomain1 }, CContext.Caches.DomainsByCompany.Get(guidCompany));

            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain2, CompanyGuid = guidCompany });
            // domain2 is in the store now, but no update was published, so the kept one-guid list
            // is still returned.
            Assert.Equal(new[] { guidDomain1 }, CContext.Caches.DomainsByCompany.Get(guidCompany));

            // Only after CloudCompanyDeleted for the company is the list read again, now holding
            // both domains.
            update.Publish(EUpdateWhat.CloudCompanyDeleted, guidCompany);
            Assert.Equal(new[] { guidDomain1, guidDomain2 }, CContext.Caches.DomainsByCompany.Get(guidCompany));
        }

        [Fact]
        public void DomainsByCompany_IsReadAgain_WhenADomainIsAddedOrRemoved()
        {
            var guidCompany = CContextSetup.NewGuid();
            var guidDomain1 = CContextSetup.NewGuid();
            var guidDomain2 = CContextSetup.NewGuid();
            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain1, CompanyGuid = guidCompany });
            Assert.Equal(new[] { guidDomain1 }, CContext.Caches.DomainsByCompany.Get(guidCompany));

            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain2, CompanyGuid = guidCompany });
            // A Domain update keyed by the new domain's guid, not the company's, still refreshes
            // the company's list.
            update.Publish(EUpdateWhat.Domain, guidDomain2);
            Assert.Equal(new[] { guidDomain1, guidDomain2 }, CContext.Caches.DomainsByCompany.Get(guidCompany));

            // Re-saving domain1 under another company and publishing DomainDeleted for it leaves
            // only domain2 in the list.
            CContext.Database.Save(new CCloudDomain() { Guid = guidDomain1, CompanyGuid = CContextSetup.NewGuid() });
            update.Publish(EUpdateWhat.DomainDeleted, guidDomain1);
            Assert.Equal(new[] { guidDomain2 }, CContext.Caches.DomainsByCompany.Get(guidCompany));
        }

        [Fact]
        public void AnUpdateWithoutKey_EmptiesTheCache()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CDomain() { Guid = guid });
            var first = CContext.Caches.Domain.Get(guid);

            // An empty key drops the whole cache rather than one entry, so the next Get reads the
            // domain again.
            update.Publish(EUpdateWhat.Domain, "");

            Assert.NotSame(first, CContext.Caches.Domain.Get(guid));
        }

        [Fact]
        public void AnUpdateStoredByAnotherProcess_ReachesTheCacheAtTheNextCheck()
        {
            var guid = CContextSetup.NewGuid();
            CContext.Database.Save(new CDomain() { Guid = guid });
            var first = CContext.Caches.Domain.Get(guid);

            // The update arrives only as a stored CUpdate row, named by the enum's text and dated
            // a second ahead of now.
            CContext.Database.Save(new CUpdate() { What = EUpdateWhat.Domain.ToString(), When = DateTime.UtcNow.AddSeconds(1), Parameter = guid });
            // CheckUpdates reads the stored rows and evicts the domain without any Publish call.
            update.CheckUpdates();
            Assert.NotSame(first, CContext.Caches.Domain.Get(guid));
        }

        [Fact]
        public void AnUnknownKey_IsNotKept()
        {
            var guid = CContextSetup.NewGuid();
            // A miss gives null, and the null is not kept: once the domain is saved, the next Get
            // finds it with no update published.
            Assert.Null(CContext.Caches.Domain.Get(guid));

            CContext.Database.Save(new CDomain() { Guid = guid });
            Assert.NotNull(CContext.Caches.Domain.Get(guid));
        }
    }
}
