// Stand-in for WPFLocalizeExtension.Extensions.LocExtension (WPFLocalizeExtension is not served by
// any registry): {lex:Loc Key} binds a property to the key's text in the dictionary that
// ResxLocalizationProvider names on the element or its ancestors, refreshed when the culture changes.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Extensions
{
	[MarkupExtensionReturnType(typeof(object))]
	public class Loc : MarkupExtension
	{
		public Loc()
		{
		}

		public Loc(string key)
		{
			Key = key;
		}

		[ConstructorArgument("key")]
		public string Key { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			IProvideValueTarget target = serviceProvider == null ? null : serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
			DependencyObject targetObject = target == null ? null : target.TargetObject as DependencyObject;
			// Inside a template the extension is applied again to each templated element.
			if (target != null && target.TargetObject != null && targetObject == null && !(target.TargetProperty is DependencyProperty) && target.TargetObject.GetType().FullName == "System.Windows.SharedDp")
				return this;
			if (targetObject == null || !(target.TargetProperty is DependencyProperty))
				return new CLocSource(null, Key).Value;

			Binding binding = new Binding("Value") { Source = new CLocSource(targetObject, Key), Mode = BindingMode.OneWay };
			return binding.ProvideValue(serviceProvider);
		}

		/// <summary>
		/// Binding source of one localized text: looked up again when the element is loaded (its
		/// inherited assembly and dictionary are known then) and when the culture changes.
		/// </summary>
		private class CLocSource : INotifyPropertyChanged
		{
			private readonly WeakReference _target;
			private readonly string _key;

			public CLocSource(DependencyObject target, string key)
			{
				_target = new WeakReference(target);
				_key = key;
				PropertyChangedEventManager.AddHandler(LocalizeDictionary.Instance, OnCultureChanged, "Culture");
				FrameworkElement element = target as FrameworkElement;
				if (element != null)
					element.Loaded += (s, e) => RaisePropertyChanged("Value");
			}

			public object Value
			{
				get
				{
					try
					{
						DependencyObject target = _target.Target as DependencyObject;
						string assembly = target == null ? null : ResxLocalizationProvider.GetDefaultAssembly(target);
						string dictionary = target == null ? null : ResxLocalizationProvider.GetDefaultDictionary(target);
						if (assembly == null || dictionary == null)
							return _key;
						return LocalizeDictionary.Instance.GetLocalizedObject<object>(assembly, dictionary, _key, LocalizeDictionary.Instance.Culture);
					}
					catch (Exception)
					{
						// A key that cannot be found shows the key itself.
						return _key;
					}
				}
			}

			private void OnCultureChanged(object sender, PropertyChangedEventArgs e)
			{
				RaisePropertyChanged("Value");
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void RaisePropertyChanged(string propertyName)
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
