using TWS_Models;
using TWS_Models.WebManager;
using Xunit;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// The shared CWebServicesManager, made from CDataUtils.ServerName. It is process-wide state,
	/// so these cases run with the controllers' tests, one at a time.
	/// </summary>
	[Collection("TWS_Controllers")]
	public class CWebServicesManagerTests
	{
		[Fact]
		public void Instance_MadeWithoutServerName_IsMadeAgainOnceTheNameIsGiven()
		{
			string serverName = CDataUtils.ServerName;
			try
			{
				// No server name: no service address can be made, so the clients are missing.
				CDataUtils.ServerName = string.Empty;
				CWebServicesManager.Instance = null;
				Assert.Null(CWebServicesManager.Instance.User);

				CDataUtils.ServerName = "tws.example";
				Assert.NotNull(CWebServicesManager.Instance.User);
				Assert.NotNull(CWebServicesManager.Instance.Rules);
			}
			finally
			{
				CDataUtils.ServerName = serverName;
				CWebServicesManager.Instance = null;
			}
		}
	}
}
