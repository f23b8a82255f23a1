// Stand-in for WPFLocalizeExtension.Providers.ResxLocalizationProvider (WPFLocalizeExtension is not
// served by any registry): the inherited attached properties that name the assembly and the
// dictionary of the lex:Loc texts below an element.
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
	public class ResxLocalizationProvider
	{
		#region DefaultAssembly

		public static readonly DependencyProperty DefaultAssemblyProperty =
			DependencyProperty.RegisterAttached("DefaultAssembly", typeof(string), typeof(ResxLocalizationProvider),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static string GetDefaultAssembly(DependencyObject obj)
		{
			return (string)obj.GetValue(DefaultAssemblyProperty);
		}

		public static void SetDefaultAssembly(DependencyObject obj, string value)
		{
			obj.SetValue(DefaultAssemblyProperty, value);
		}

		#endregion

		#region DefaultDictionary

		public static readonly DependencyProperty DefaultDictionaryProperty =
			DependencyProperty.RegisterAttached("DefaultDictionary", typeof(string), typeof(ResxLocalizationProvider),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static string GetDefaultDictionary(DependencyObject obj)
		{
			return (string)obj.GetValue(DefaultDictionaryProperty);
		}

		public static void SetDefaultDictionary(DependencyObject obj, string value)
		{
			obj.SetValue(DefaultDictionaryProperty, value);
		}

		#endregion
	}
}
