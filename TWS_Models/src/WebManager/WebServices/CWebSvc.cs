using System.ServiceModel;

namespace TWS_Models.WebManager.WebServices
{
	/// <summary>
	/// How the console reaches the TWS server's web services.
	/// </summary>
	public enum WEBSERVICES_CONNECTION_TYPE
	{
		WC_HTTP
	}

	/// <summary>
	/// Client of one TWS server web service: Client is a channel of its contract, over the
	/// BasicHttpBinding of HttpBinding, at http://server:port/tws/path. The channel is made on
	/// first use (a contract the console calls nothing of cannot make one).
	/// </summary>
	public abstract class CWebSvc<TContract>
	{
		private readonly ChannelFactory<TContract> _factory;
		private TContract _client;

		public TContract Client
		{
			get
			{
				lock (_factory)
				{
					if (_client == null)
						_client = _factory.CreateChannel();
					return _client;
				}
			}
		}

		protected CWebSvc(WEBSERVICES_CONNECTION_TYPE connectionType, string serverName, int port, string path)
		{
			EndpointAddress address = new EndpointAddress("http://" + serverName + ":" + port + "/tws/" + path);
			_factory = new ChannelFactory<TContract>(HttpBinding.CreateBasicHttpBinding(), address);
		}
	}
}
