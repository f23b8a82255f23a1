/*
 * Defines database-backed caches over CCacheBase; each loads one record type by guid through
 * CContext.Database and names in its constructor the update kinds that expire its entries.
 * CCompanyDomainCache maps a domain guid to its company in two queries, and CDomainsByCompanyCache
 * maps a company guid to the guids of its cloud domains. CCaches builds each cache on first
 * access. Since every constructor subscribes to updates, touching a cache also builds CContext's
 * update controller if it does not exist yet.
 */
using System;
using System.Linq;
using TWS_Constants;
using DorsaLix;
using DorsaLix.Cloud;
using TWS_Logger;

namespace TWS_Context
{
    //directories
    //--------------------------------------------------------
    public class CDirectoryCache : CCacheBase<CDirectory>
    {

        //constructeur
        //--------------------------------------------------------
        public CDirectoryCache()
        {
            // Notices of either kind pass through onExpiration, so their key decides whether one
            // entry or all entries are dropped.
            subscribeToUpdate(EUpdateWhat.Directory, EUpdateWhat.DirectoryContact);
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override CDirectory getItem(string key)
        {
            // FirstOrDefault yields null when no directory has this guid, and CCacheBase then
            // leaves the key uncached.
            return CContext.Database.Queryable<CDirectory>().Where(d => d.Guid == key).FirstOrDefault();
        }
    }


    //domaines
    //--------------------------------------------------------
    public class CDomainCache : CCacheBase<CDomain>
    {

        //constructeur
        //--------------------------------------------------------
        public CDomainCache()
        {
            subscribeToUpdate(EUpdateWhat.Domain, EUpdateWhat.DomainDeleted);
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override CDomain getItem(string key)
        {
            return CContext.Database.Queryable<CDomain>().Where(d => d.Guid == key).FirstOrDefault();
        }

    }


    //companies
    //--------------------------------------------------------
    public class CCompanyCache : CCacheBase<CCompany>
    {

        //constructeur
        //--------------------------------------------------------
        public CCompanyCache()
        {
            subscribeToUpdate(EUpdateWhat.Company, EUpdateWhat.CompanyDeleted);
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override CCompany getItem(string key)
        {
            return CContext.Database.Queryable<CCompany>().Where(c => c.Guid == key).FirstOrDefault();
        }

    }


    //companyDomain
    //--------------------------------------------------------
    public class CCompanyDomainCache : CCacheBase<CCompany>
    {

        //constructeur
        //--------------------------------------------------------
        public CCompanyDomainCache()
        {
            // Entries are keyed by domain guid but hold companies, so both domain and company
            // notices are followed.
            subscribeToUpdate(EUpdateWhat.Domain, EUpdateWhat.DomainDeleted, EUpdateWhat.Company, EUpdateWhat.CompanyDeleted);
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override CCompany getItem(string guidDomain)
        {
            // First step gets the domain's company guid, which is null when no domain matches; the
            // second query then looks for a company with that guid.
            var guidCompany = CContext.Database.Queryable<CDomain>().Where(d => d.Guid == guidDomain).Select(d => d.CompanyGuid).FirstOrDefault();
            // A company found here is stored under the domain guid, so a later call for that
            // domain skips both queries until an update expires it.
            return CContext.Database.Queryable<CCompany>().Where(c => c.Guid == guidCompany).FirstOrDefault();
        }

    }


    //cloud company
    //--------------------------------------------------------
    public class CCloudCompanyCache : CCacheBase<CCloudCompany>
    {

        //constructeur
        //--------------------------------------------------------
        public CCloudCompanyCache()
        {
            subscribeToUpdate(EUpdateWhat.CloudCompany, EUpdateWhat.CloudCompanyDeleted);
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override CCloudCompany getItem(string key)
        {
            return CContext.Database.Queryable<CCloudCompany>().Where(c => c.Guid == key).FirstOrDefault();
        }

    }


    //domains by company
    //--------------------------------------------------------
    public class CDomainsByCompanyCache : CCacheBase<string[]>
    {

        //constructeur
        //--------------------------------------------------------
        public CDomainsByCompanyCache()
        {
            // Cloud-company deletion notices go through onExpiration with their own key; domain
            // notices are wired on the next lines.
            subscribeToUpdate(EUpdateWhat.CloudCompanyDeleted);
            // A domain notice names the domain, not its company: every company's list is read again.
            CContext.Controllers.Update.Subscribe(EUpdateWhat.Domain, k => this.onExpiration(null));
            CContext.Controllers.Update.Subscribe(EUpdateWhat.DomainDeleted, k => this.onExpiration(null));
        }

        //fonctions protegees
        //--------------------------------------------------------
        protected override string[] getItem(string guidCompany)
        {


            // ToArray returns an empty array, not null, when a company has no cloud domains, so
            // that empty result is cached like any other.
            return CContext.Database.Queryable<CCloudDomain>().Where( d => d.CompanyGuid == guidCompany ).Select( d => d.Guid ).ToArray();

        }

    }


    //caches
    //--------------------------------------------------------
    public class CCaches
    {

        //fonctions publiques
        //--------------------------------------------------------
        private CDirectoryCache _directory = null;
        /// <summary>
        /// Built on first read; the constructor subscribes the cache to its update kinds, so the
        /// first read also builds the update controller if needed.
        /// </summary>
        public CDirectoryCache Directory
        {
            get
            {
                if (_directory == null)
                {
                    _directory = new CDirectoryCache();
                }
                return _directory;
            }
        }


        private CDomainCache _domain = null;
        public CDomainCache Domain
        {
            get
            {
                if (_domain == null)
                {
                    _domain = new CDomainCache();
                }
                return _domain;
            }
        }


        private CCompanyCache _company = null;
        public CCompanyCache Company
        {
            get
            {
                if (_company == null)
                {
                    _company = new CCompanyCache();
                }
                return _company;
            }
        }

        private CCompanyDomainCache _companyDomain = null;
        /// <summary>
        /// Same lazy pattern; this cache holds companies looked up by domain guid, apart from the
        /// Company cache keyed by company guid.
        /// </summary>
        public CCompanyDomainCache CompanyDomain
        {
            get
            {
                if (_companyDomain == null)
                {
                    _companyDomain = new CCompanyDomainCache();
                }
                return _companyDomain;
            }
        }


        private CCloudCompanyCache _cloudCompany = null;
        public CCloudCompanyCache CloudCompany
        {
            get
            {
                if (_cloudCompany == null)
                {
                    _cloudCompany = new CCloudCompanyCache();
                }
                return _cloudCompany;
            }
        }

        private CDomainsByCompanyCache _domainsByCompany = null;
        /// <summary>
        /// Each read after the first returns the same instance, so its entries and subscriptions
        /// last for the life of this CCaches object.
        /// </summary>
        public CDomainsByCompanyCache DomainsByCompany
        {
            get
            {
                if (_domainsByCompany == null)
                {
                    _domainsByCompany = new CDomainsByCompanyCache();
                }
                return _domainsByCompany;
            }
        }


    }
}
