/*
 * Checks how CDataUtils.Token is obtained. Each test hosts two in-process WCF services on free
 * loopback ports and points the shared User and UserAuth clients at them. Reading Token asks the
 * User service first and falls back to UserAuth when User answers without a token. A transport
 * failure ends the attempt with no fallback. The services count calls and keep the API key they
 * were sent, and the constructor and Dispose reset the static token and manager between tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using DorsaLix;
using TWS_Models;
using TWS_Models.WebManager;
using TWS_Models.WebManager.WebServices;
using Xunit;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// The login token flow of CDataUtils.Token against a User and a UserAuth service hosted here,
	/// on loopback ports of their own.
	/// </summary>
	public class CDataUtilsTokenTests : IDisposable
	{
		/// <summary>
		/// The token operation of the server's user service, as the console's contract names it.
		/// </summary>
		[ServiceContract(Namespace = "http://telvirex.fr", Name = "IUserService")]
		public interface ITokenService
		{
			[OperationContract]
			CResult<CToken> TWS_GetMyToken2(string apiKey, string userName, string password);
		}

		/// <summary>
		/// Single instance mode makes WCF route every call to the object passed to ServiceHost, so
		/// the test's own counters and Reply delegate are the ones used.
		/// </summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
		public class CTokenService : ITokenService
		{
			/// <summary>
			/// Receives the user name and password joined by a slash, for example "x/y" for user x
			/// and password y. By default it answers with a result that carries neither a token nor
			/// an error.
			/// </summary>
			public Func<string, CResult<CToken>> Reply = user => new CResult<CToken>();
			public int Calls;
			public string LastApiKey;

			public CResult<CToken> TWS_GetMyToken2(string apiKey, string userName, string password)
			{
				Calls++;
				LastApiKey = apiKey;
				return Reply(userName + "/" + password);
			}
		}

		private readonly CTokenService _user = new CTokenService();
		private readonly CTokenService _userAuth = new CTokenService();
		private readonly ServiceHost _userHost;
		private readonly ServiceHost _userAuthHost;

		public CDataUtilsTokenTests()
		{
			CSolrirenResources.Ensure();
			int userPort;
			int userAuthPort;
			_userHost = host(_user, "TWS_UserWebSvc/TWS_UserWebSvc.svc", out userPort);
			_userAuthHost = host(_userAuth, "TWS_UserAuthWebSvc/TWS_UserAuthWebSvc.svc", out userAuthPort);
			CWebServicesManager.Instance.User = new CUserWebSvc(WEBSERVICES_CONNECTION_TYPE.WC_HTTP, "localhost", userPort);
			CWebServicesManager.Instance.UserAuth = new CUserAuthWebSvc(WEBSERVICES_CONNECTION_TYPE.WC_HTTP, "localhost", userAuthPort);
			CDataUtils.UserName = "anna";
			CDataUtils.Password = "secret";
			// Cleared so the first read in each test fetches a token instead of reusing one cached
			// by an earlier test.
			CDataUtils.Token = string.Empty;
		}

		public void Dispose()
		{
			_userHost.Close();
			_userAuthHost.Close();
			CDataUtils.Token = string.Empty;
			// Dropping the shared manager keeps later tests from inheriting clients that point at
			// the ports just closed.
			CWebServicesManager.Instance = null;
		}

		private static int freePort()
		{
			// Port 0 lets the system choose a free port. The listener is stopped at once so the
			// service host can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static ServiceHost host(CTokenService service, string path, out int port)
		{
			port = freePort();
			ServiceHost serviceHost = new ServiceHost(service, new Uri("http://localhost:" + port + "/tws/"));
			serviceHost.AddServiceEndpoint(typeof(ITokenService), HttpBinding.CreateBasicHttpBinding(), path);
			serviceHost.Open();
			return serviceHost;
		}

		private static CResult<CToken> token(string guid)
		{
			return new CResult<CToken> { Result = new CToken { Guid = guid } };
		}

		[Fact]
		public void Token_IsTheUserServiceToken()
		{
			_user.Reply = credentials => credentials == "anna/secret" ? token("T1") : new CResult<CToken> { ErrorMessage = "badLogin" };

			Assert.Equal("T1", CDataUtils.Token);
			Assert.Equal(0, _userAuth.Calls);
			Assert.False(string.IsNullOrEmpty(_user.LastApiKey));
			// Kept: a second read asks nobody.
			Assert.Equal("T1", CDataUtils.Token);
			Assert.Equal(1, _user.Calls);
		}

		[Fact]
		public void Token_WithoutTokenFromUser_AsksUserAuth()
		{
			_user.Reply = credentials => new CResult<CToken> { ErrorMessage = "unknownUser" };
			// UserAuth is asked only because the User reply carried an error and no token. The
			// test counts exactly one call on each service.
			_userAuth.Reply = credentials => credentials == "anna/secret" ? token("T2") : null;

			Assert.Equal("T2", CDataUtils.Token);
			Assert.Equal(1, _user.Calls);
			Assert.Equal(1, _userAuth.Calls);
		}

		[Fact]
		public void Token_RefusedByBoth_KeepsTheServerMessage()
		{
			_user.Reply = credentials => new CResult<CToken> { ErrorMessage = "unknownUser" };
			_userAuth.Reply = credentials => new CResult<CToken> { ErrorMessage = "Account locked since 10:00" };

			Assert.Equal(string.Empty, CDataUtils.Token);
			Assert.Equal("Account locked since 10:00", CDataUtils.TokenError);

			// A message whose first word is a resource key is shown translated.
			_userAuth.Reply = credentials => new CResult<CToken> { ErrorMessage = "badLogin for anna" };
			// Reading again after a refusal calls the services again, so a failed attempt is not
			// cached. The translated text comes from the badLogin entry that CSolrirenResources
			// writes.
			Assert.Equal(string.Empty, CDataUtils.Token);
			Assert.Equal("Wrong login or password", CDataUtils.TokenError);
		}

		[Fact]
		public void Token_ServerUnreachable_GivesServerException()
		{
			// A port freed right away has no listener, so the User call fails at transport level.
			// The test expects serverException and no fallback to UserAuth.
			CWebServicesManager.Instance.User = new CUserWebSvc(WEBSERVICES_CONNECTION_TYPE.WC_HTTP, "localhost", freePort());

			Assert.Equal(string.Empty, CDataUtils.Token);
			Assert.Equal("serverException", CDataUtils.TokenError);
			Assert.Equal(0, _userAuth.Calls);
		}
	}
}
