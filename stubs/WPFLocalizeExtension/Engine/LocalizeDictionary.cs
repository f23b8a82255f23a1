// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary (WPFLocalizeExtension is not served by
// any registry): the current culture and lookups in an assembly's resx resources, nothing more.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
	/// <summary>
	/// Process-wide localization state: the culture used by the lookups and the resource managers
	/// of the resx dictionaries already opened.
	/// </summary>
	public class LocalizeDictionary : INotifyPropertyChanged
	{
		#region Private & Static

		private static readonly LocalizeDictionary _instance = new LocalizeDictionary();
		private readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>();
		private readonly object _locker = new object();
		private CultureInfo _culture = Thread.CurrentThread.CurrentUICulture;

		#endregion

		#region Setters & Getters

		public static LocalizeDictionary Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Culture of the lookups; a change notifies the localized xaml texts.
		/// </summary>
		public CultureInfo Culture
		{
			get { return _culture; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");
				_culture = value;
				RaisePropertyChanged("Culture");
			}
		}

		#endregion

		#region GetLocalizedObject

		/// <summary>
		/// Value of key in dictionary of the named assembly for culture. The resx is the manifest
		/// resource "&lt;assembly&gt;.Properties.&lt;dictionary&gt;" or "&lt;assembly&gt;.&lt;dictionary&gt;".
		/// A missing assembly, dictionary or key throws.
		/// </summary>
		public T GetLocalizedObject<T>(string assembly, string dictionary, string key, CultureInfo culture)
		{
			object value = GetResourceManager(assembly, dictionary).GetObject(key, culture ?? _culture);
			if (value == null)
				throw new ArgumentException("No resource key " + key + " in dictionary " + dictionary + " of assembly " + assembly);
			return (T)value;
		}

		private ResourceManager GetResourceManager(string assemblyName, string dictionary)
		{
			string id = assemblyName + "|" + dictionary;
			lock (_locker)
			{
				ResourceManager manager;
				if (_resourceManagers.TryGetValue(id, out manager))
					return manager;

				Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == assemblyName)
									?? Assembly.Load(new AssemblyName(assemblyName));
				string[] names = assembly.GetManifestResourceNames();
				string baseName = new[] { assemblyName + ".Properties." + dictionary, assemblyName + "." + dictionary }
					.FirstOrDefault(n => names.Contains(n + ".resources"));
				if (baseName == null)
					throw new ArgumentException("Dictionary " + dictionary + " not found in assembly " + assemblyName);

				manager = new ResourceManager(baseName, assembly);
				_resourceManagers[id] = manager;
				return manager;
			}
		}

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
