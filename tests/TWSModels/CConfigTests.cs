/*
 * Saves CConfig to disk and loads it back as a new singleton, and checks that a corrupt file loads
 * as defaults. Each case gets its own XDG_DATA_HOME folder and clears the cached instance before
 * and after the test. As a result, Instance always reads from disk in that folder.
 */
using System;
using System.IO;
using System.Reflection;
using TWS_Models.Launch;
using Xunit;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// CConfig keeps the console's settings in the user's local application data, which Mono
	/// places under XDG_DATA_HOME: each case points it at a folder of its own.
	/// </summary>
	public class CConfigTests : IDisposable
	{
		/// <summary>
		/// A new folder per case, since xUnit creates the class anew for each test.
		/// </summary>
		private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "tws_config_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Kept so that Dispose can restore the variable as it was, which may be null.
		/// </summary>
		private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

		public CConfigTests()
		{
			Directory.CreateDirectory(_dataHome);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
			// Clears any instance cached by an earlier case, which would otherwise come from
			// another folder.
			forget();
		}

		public void Dispose()
		{
			forget();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
			Directory.Delete(_dataHome, true);
		}

		/// <summary>
		/// The next Instance is loaded again, as at the program's next start.
		/// </summary>
		private static void forget()
		{
			// Nulls the private static field that holds the cached instance.
			typeof(CConfig).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		[Fact]
		public void Saved_IsLoadedAtNextStart()
		{
			CConfig config = CConfig.Instance;
			config.ServerName = "tws.example";
			config.Login = "anna";
			config.Password = "secret";
			config.IsRememberUsername = true;
			config.Scale = 1.2;
			config.ScreenNumber = "1";
			config.AlerterParameter.AlerterScreenPosition = 1;
			config.AlerterParameter.DisplayAlerterForCallQueues = false;
			config.ForwardNumberOnDisconnect.Add("0612345678");
			config.Save();
			forget();

			CConfig loaded = CConfig.Instance;
			// A different object proves that the values came from the file and not from the cache.
			Assert.NotSame(config, loaded);
			Assert.Equal("tws.example", loaded.ServerName);
			Assert.True(loaded.isComplete());
			Assert.True(loaded.IsRememberUsername);
			// IsAutoConnect and DisplayAlerter are never set above, so their asserted values come
			// from the load alone.
			Assert.False(loaded.IsAutoConnect);
			Assert.Equal(1.2, loaded.Scale);
			Assert.Equal("1", loaded.ScreenNumber);
			Assert.Equal(1, loaded.AlerterParameter.AlerterScreenPosition);
			Assert.False(loaded.AlerterParameter.DisplayAlerterForCallQueues);
			Assert.True(loaded.AlerterParameter.DisplayAlerter);
			Assert.Equal(new[] { "0612345678" }, loaded.ForwardNumberOnDisconnect);
		}

		[Fact]
		public void UnreadableFile_GivesDefaults()
		{
			string folder = Path.Combine(_dataHome, "SOLRIREN");
			Directory.CreateDirectory(folder);
			// Writes truncated XML at the path from which the settings file is expected to be
			// read.
			File.WriteAllText(Path.Combine(folder, "CConfig.xml"), "<CConfig><Scale>");

			CConfig config = CConfig.Instance;
			// Defaults come back instead of an exception.
			Assert.Equal("localhost", config.ServerName);
			Assert.Equal(1, config.Scale);
			Assert.False(config.isComplete());
		}
	}
}
