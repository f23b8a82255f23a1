using System;
using System.ServiceModel;
using System.Text;

namespace TWS_Models
{
	public class HttpBinding
	{
		#region CreateBasicHttpBinding
		/// <summary>
		/// Every call returns a new binding. It is set up the same way as the NTLM one below except
		/// for security, which is off here.
		/// </summary>
		public static BasicHttpBinding CreateBasicHttpBinding()
		{
			// Opening, closing and sending are each allowed one minute, and receiving is allowed
			// ten minutes.
			BasicHttpBinding lBasicHttpBinding = new BasicHttpBinding()
			{
				Name = "DataManageBinding",
				CloseTimeout = new TimeSpan( 0,1,0 ),
				OpenTimeout = new TimeSpan( 0,1,0 ),
				ReceiveTimeout = new TimeSpan( 0,10,0 ),
				SendTimeout = new TimeSpan( 0,1,0 ),
			};

			lBasicHttpBinding.AllowCookies = false;
			lBasicHttpBinding.BypassProxyOnLocal = false;
			lBasicHttpBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
			// 2147483647 is int.MaxValue, so all three size limits are equal. In Buffered transfer
			// mode the buffer size must equal the largest received message size, or the binding is
			// rejected when a channel is built from it.
			lBasicHttpBinding.MaxBufferSize = int.MaxValue;
			lBasicHttpBinding.MaxBufferPoolSize = 2147483647;
			lBasicHttpBinding.MaxReceivedMessageSize =2147483647;
			lBasicHttpBinding.MessageEncoding = WSMessageEncoding.Text;
			lBasicHttpBinding.TextEncoding = Encoding.UTF8;
			lBasicHttpBinding.TransferMode = TransferMode.Buffered;
			lBasicHttpBinding.UseDefaultWebProxy = true;

			// Depth is the only reader quota left bounded. Any reply with elements nested more
			// than 32 levels deep fails to read, while strings, arrays and name tables are
			// effectively unlimited.
			lBasicHttpBinding.ReaderQuotas.MaxDepth = 32;
			lBasicHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

			// With the mode set to None, the Message settings below take no effect. They only
			// apply in modes that use message credentials.
			lBasicHttpBinding.Security.Mode = BasicHttpSecurityMode.None;
			lBasicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
			lBasicHttpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
			lBasicHttpBinding.Security.Transport.Realm = "";

			lBasicHttpBinding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
			lBasicHttpBinding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;

			return lBasicHttpBinding;
		}
		#endregion

		#region CreateNtlmHttpBinding
		/// <summary>
		/// Builds a new binding each time with the same limits and timeouts as the one above, but
		/// it authenticates with NTLM over plain HTTP.
		/// </summary>
		public static BasicHttpBinding CreateNtlmHttpBinding()
		{
			BasicHttpBinding lBasicHttpBinding = new BasicHttpBinding()
			{
				Name = "DataManageBinding",
				CloseTimeout = new TimeSpan( 0,1,0 ),
				OpenTimeout = new TimeSpan( 0,1,0 ),
				ReceiveTimeout = new TimeSpan( 0,10,0 ),
				SendTimeout = new TimeSpan( 0,1,0 ),
			};

			lBasicHttpBinding.AllowCookies = false;
			lBasicHttpBinding.BypassProxyOnLocal = false;
			lBasicHttpBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
			lBasicHttpBinding.MaxBufferSize = int.MaxValue;
			lBasicHttpBinding.MaxBufferPoolSize = 2147483647;
			lBasicHttpBinding.MaxReceivedMessageSize = 2147483647;
			lBasicHttpBinding.MessageEncoding = WSMessageEncoding.Text;
			lBasicHttpBinding.TextEncoding = Encoding.UTF8;
			lBasicHttpBinding.TransferMode = TransferMode.Buffered;
			lBasicHttpBinding.UseDefaultWebProxy = true;

			lBasicHttpBinding.ReaderQuotas.MaxDepth = 32;
			lBasicHttpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
			lBasicHttpBinding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

			// TransportCredentialOnly sends NTLM authentication in the HTTP exchange but does not
			// encrypt the message body. The service endpoint has to expect NTLM too, or calls are
			// refused.
			lBasicHttpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
			lBasicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;
			// Proxies on the path are also answered with NTLM when the default web proxy is used.
			lBasicHttpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Ntlm;
			lBasicHttpBinding.Security.Transport.Realm = "";

			lBasicHttpBinding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
			lBasicHttpBinding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;

			return lBasicHttpBinding;
		}
		#endregion
	}
}
