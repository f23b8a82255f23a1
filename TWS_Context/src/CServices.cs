/*
 * Hands out WCF clients, one per client type and per key string, each pointed at the server
 * recorded for that key. getService resolves the server through CContext.Database, swaps the host
 * in a fixed endpoint URL for it, and caches the client until it faults. All access goes through
 * one lock on typeof(CServices), and any error is logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.ServiceModel.Channels;
using TWS_Logger;
using DorsaLix;
using DorsaLix.Cloud;


namespace TWS_Context
{
    public class CServices
    {

        //donnees privees
        //--------------------------------------------------------
        private const string ENDPOINT_ADMIN = "http://localhost:8000/tws/TWS_AdminWebSvc/TWS_AdminWebSvc.svc";
        private const string ENDPOINT_DIRECTORY = "http://localhost:8000/tws/TWS_DirectoryWebSvc/TWS_DirectoryWebSvc.svc";
        private const string ENDPOINT_MEDIA = "http://localhost:8000/tws/TWS_MediaWebSvc/TWS_MediaWebSvc.svc";
        private const string ENDPOINT_RULES = "http://localhost:8000/tws/TWS_RulesWebSvc/TWS_RulesWebSvc.asmx";
        private const string ENDPOINT_TOOLKIT = "http://localhost:8000/tws/TWS_ToolkitWebSvc/TWS_ToolkitWebSvc.svc";
        private const string ENDPOINT_USER = "http://localhost:8000/tws/TWS_UserWebSvc/TWS_UserWebSvc.svc";
        private const string ENDPOINT_MONITORING = "http://localhost:8000/tws/TWS_MonitoringWebSvc/TWS_MonitoringWebSvc.svc";
        /// <summary>
        /// The outer key is the client class and the inner key the normalised key string; values
        /// are the client objects, stored as Object.
        /// </summary>
        private Dictionary<Type, Dictionary<string, Object>> _servicesCache = new Dictionary<Type, Dictionary<string, Object>>();


        //fonctions publiques
        //--------------------------------------------------------
        public TWS_AdminService.IAdminService Admin(string guidDomain)
        {
            // Each public method pairs a generated client class with its service interface and
            // endpoint; the client is returned typed as the interface.
            return this.getService<TWS_AdminService.AdminServiceClient, TWS_AdminService.IAdminService>(ENDPOINT_ADMIN, guidDomain);
        }

        public TWS_MediaService.IMediaService Media(string guidDomain)
        {
            return this.getService<TWS_MediaService.MediaServiceClient, TWS_MediaService.IMediaService>(ENDPOINT_MEDIA, guidDomain);
        }

        public TWS_RulesService.IRulesService Rules(string guidDomain)
        {
            return this.getService<TWS_RulesService.RulesServiceClient, TWS_RulesService.IRulesService>(ENDPOINT_RULES, guidDomain);
        }

        public TWS_ToolkitService.IToolkitWebSvc Toolkit(string guidDomain)
        {
            return this.getService<TWS_ToolkitService.ToolkitWebSvcClient, TWS_ToolkitService.IToolkitWebSvc>(ENDPOINT_TOOLKIT, guidDomain);
        }

        public TWS_UserService.IUserService User(string guidDomain)
        {
            return this.getService<TWS_UserService.UserServiceClient, TWS_UserService.IUserService>(ENDPOINT_USER, guidDomain);
        }

        public TWS_MonitoringService.IMonitoringService Monitoring(string guidDomain)
        {
            return this.getService<TWS_MonitoringService.MonitoringServiceClient, TWS_MonitoringService.IMonitoringService>(ENDPOINT_MONITORING, guidDomain);
        }

        public TWS_DirectoryService.IDirectoryService Directory(string guidDomain)
        {
            return this.getService<TWS_DirectoryService.DirectoryServiceClient, TWS_DirectoryService.IDirectoryService>(ENDPOINT_DIRECTORY, guidDomain);
        }


        //fonctions privees
        //--------------------------------------------------------
        private T getService<T, U>(string endpoint, string guidDomainOrCompany) where T : class
        {
            // The lock is on a shared Type object, so all CServices instances serialise here,
            // including the database lookups below.
            lock (typeof(CServices))
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(guidDomainOrCompany))
                    {
                        // Null, empty and blank keys all map to the empty string, so they share
                        // one client per type.
                        guidDomainOrCompany = string.Empty;
                    }

                    Type serviceType = typeof(T);
                    Type serviceInterface = typeof(U);

                    if (!_servicesCache.ContainsKey(serviceType))
                    {
                        _servicesCache.Add(serviceType, new Dictionary<string, Object>());
                    }

                    if (_servicesCache[serviceType].ContainsKey(guidDomainOrCompany))
                    {
                        var cached = (ICommunicationObject)_servicesCache[serviceType][guidDomainOrCompany];
                        // Only the Faulted state triggers replacement; any other state returns the
                        // cached client.
                        if (cached.State != CommunicationState.Faulted)
                        {
                            return (T)cached;
                        }
                        // A faulted client can make no more calls: a new one takes its place.
                        cached.Abort();
                        _servicesCache[serviceType].Remove(guidDomainOrCompany);
                    }


                    var binding = buildBinding();
                    // For example, IAdminService gives the binding name
                    // BasicHttpBinding_IAdminService.
                    binding.Name = "BasicHttpBinding_" + serviceInterface.Name;


                    // determine server parameters
                    // ----------------------------------
                    var server = guidDomainOrCompany;

                    // find Domain -> Company
                    // ==================================

                    if (CHelps.IsGuid(server))
                    {
                        // A guid is first taken as a domain, and its company guid leads to the
                        // company's TwsServer; a key that is not a guid is used as the server name
                        // itself.
                        var guidCompany = CContext.Database.Queryable<CCloudDomain>().Where(d => d.Guid == guidDomainOrCompany).Select(d => d.CompanyGuid).FirstOrDefault();
                        if (guidCompany != null)
                        {
                            // find Server From Company
                            server = CContext.Database.Queryable<CCloudCompany>().Where(c => c.Guid == guidCompany).Select(c => c.TwsServer).FirstOrDefault();
                        }
                        else
                        {
                            // SAME AS FOLLOWING find Server From Company
                            // CONDITION: id given is a company id
                            server = CContext.Database.Queryable<CCloudCompany>().Where(c => c.Guid == guidDomainOrCompany).Select(c => c.TwsServer).FirstOrDefault();
                            // Neither a domain nor a company matched, so the guid is tried as a
                            // container id.
                            if (server == null)
                            {
                                // find Server with Container Directories
                                server = CContext.Database.Queryable<CCloudContainer>().Where(c => c.Guid == guidDomainOrCompany).Select(c => c.TwsServer).FirstOrDefault();
                            }
                        }

                    }

                    // Covers a record whose TwsServer is null or blank as well as no match at all.
                    if (string.IsNullOrWhiteSpace(server))
                    {
                        CLogger.Info("Unable to find TWS server for " + guidDomainOrCompany + ". Returning localhost");
                        server = "localhost";
                    }

                    var address = buildEndpoint(endpoint, server);

                    // The generated client is built through its constructor taking a Binding and
                    // an EndpointAddress, then stored under the normalised key.
                    var obj = (T)Activator.CreateInstance(serviceType, binding, address);
                    _servicesCache[serviceType].Add(guidDomainOrCompany, obj);

                    return obj;
                }
                catch (Exception e)
                {
                    CLogger.Error(e);
                    // Any failure in lookup or construction is logged and returns null without
                    // adding a client.
                    return null;
                }
            }
        }

        private Binding buildBinding()
        {
            var binding = new BasicHttpBinding();
            // Every size and reader quota is raised to int.MaxValue, so large messages, arrays and
            // strings are not rejected by the default limits.
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.ReaderQuotas = new XmlDictionaryReaderQuotas();
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            return binding;
        }

        private EndpointAddress buildEndpoint(string uri, string server)
        {
            // Replaces the host in the constant: a server named srv1 turns host localhost into
            // srv1, while the port and path stay as in the constant.
            return new EndpointAddress(uri.Replace("localhost", server));
        }
    }
}
