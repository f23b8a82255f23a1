using System;
using Newtonsoft.Json;
using TWS_Constants;
using TWS_Context;

namespace TWS_Security
{
	/// <summary>
	/// Makes the API key that the console sends with its token requests.
	/// </summary>
	public class CApiKeysManager
	{
		/// <summary>
		/// The key for serverName and scope: the server, the scope and the time it was made,
		/// encrypted by CCryptingManager so that the server can read it back.
		/// </summary>
		public static string Create(string serverName, EApiKeyScope scope)
		{
			string apiKey = JsonConvert.SerializeObject(new { ServerName = serverName, Scope = scope.ToString(), TimeReference = DateTime.UtcNow });
			return new CCryptingManager().CryptAes(apiKey);
		}
	}
}
