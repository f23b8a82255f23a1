using System;
using System.Collections.Generic;
using System.IO;
using TWS_Logger;
using TWS_Models.Launch;

namespace TWS_Models.Xml.PO
{
	/// <summary>
	/// Store of the relation calls, kept in an XML file beside the local settings: loaded on first
	/// use, written back when the process ends.
	/// </summary>
	public class CXmlDataFormat
	{
		#region Private & Static

		private static CXmlDataFormat _instance = null;
		private static readonly object locker = new object();

		private static string FilePath
		{
			get { return Path.Combine(CConfig.Folder, "RelationCalls.xml"); }
		}

		#endregion

		#region Setters & Getters

		public static CXmlDataFormat Instance
		{
			get
			{
				lock (locker)
				{
					if (_instance == null)
					{
						_instance = load();
						AppDomain.CurrentDomain.ProcessExit += (s, e) => _instance.save();
					}
					return _instance;
				}
			}
		}

		public List<CDataRelationCalls> ListRelationCalls { get; set; } = new List<CDataRelationCalls>();

		#endregion

		private static CXmlDataFormat load()
		{
			try
			{
				if (File.Exists(FilePath))
					return CUtils.XmlDeserialize<CXmlDataFormat>(File.ReadAllText(FilePath)) ?? new CXmlDataFormat();
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
			}
			return new CXmlDataFormat();
		}

		private void save()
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
	}
}
