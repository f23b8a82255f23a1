using System;
using System.Collections.Generic;
using System.IO;
using TWS_Logger;

namespace TWS_Models.Launch
{
	/// <summary>
	/// Local settings of the console (login, server, window and alerter choices). Loaded once from
	/// an XML file in the user's local application data, written back by Save.
	/// </summary>
	public class CConfig
	{
		#region Private & Static

		private static CConfig _instance = null;
		private static readonly object locker = new object();

		/// <summary>
		/// Folder of the console's local files.
		/// </summary>
		internal static string Folder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SOLRIREN"); }
		}

		private static string FilePath
		{
			get { return Path.Combine(Folder, "CConfig.xml"); }
		}

		#endregion

		#region Setters & Getters

		public static CConfig Instance
		{
			get
			{
				lock (locker)
				{
					if (_instance == null)
						_instance = load();
					return _instance;
				}
			}
		}

		public string ServerName { get; set; } = "localhost";
		public string Login { get; set; } = string.Empty;
		public string Password { get; set; } = string.Empty;
		public bool IsAutoConnect { get; set; }
		public bool IsRememberUsername { get; set; }
		public bool IsRestart { get; set; }
		public string ScreenNumber { get; set; } = "0";
		public double Scale { get; set; } = 1;
		public CAlerterParameter AlerterParameter { get; set; } = new CAlerterParameter();
		public List<string> ForwardNumberOnDisconnect { get; set; } = new List<string>();

		#endregion

		/// <summary>
		/// True when server, login and password are all known, so an automatic login can be tried.
		/// </summary>
		public bool isComplete()
		{
			return !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password);
		}

		public void Save()
		{
			try
			{
				CUtils.XmlSave(FilePath, this);
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
		}

		/// <summary>
		/// The saved settings, or the defaults when there is no file or it cannot be read.
		/// </summary>
		private static CConfig load()
		{
			try
			{
				if (File.Exists(FilePath))
					return CUtils.XmlDeserialize<CConfig>(File.ReadAllText(FilePath)) ?? new CConfig();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return new CConfig();
		}
	}

	/// <summary>
	/// Alerter choices: where the toasts show and for which calls.
	/// </summary>
	public class CAlerterParameter
	{
		public int AlerterScreenDisplay { get; set; }
		public int AlerterScreenPosition { get; set; }
		public bool DisplayAlerter { get; set; } = true;
		public bool DisplayAlerterForCallQueues { get; set; } = true;
		public bool PlaySoundAlertOnIncomingCallInCallQueue { get; set; } = true;
		public bool ShowAlerterForCallQueuesWhenInactivePO { get; set; }
	}
}
