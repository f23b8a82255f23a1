using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using TWS_Logger;

namespace TWS_Models
{
	/// <summary>
	/// Copy, conversion and (de)serialization helpers of the console (also called CTools).
	/// </summary>
	public static class CUtils
	{
		#region Copy

		/// <summary>
		/// A new TOut holding the fields of source that TOut has (it shares them through a common
		/// base class), so a base object can be copied into its view model and back. Fields of TOut
		/// that source lacks keep their initial values; event subscribers are not copied.
		/// </summary>
		public static TOut CopyObject<TOut, TIn>(TIn source)
		{
			TOut target = Activator.CreateInstance<TOut>();
			if (source == null)
				return target;

			for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
			{
				if (!type.IsAssignableFrom(typeof(TOut)))
					continue;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
						continue;
					field.SetValue(target, field.GetValue(source));
				}
			}
			return target;
		}

		/// <summary>
		/// CopyObject of each element, in order.
		/// </summary>
		public static IEnumerable<TOut> CopyCollection<TOut, TIn>(TIn[] source)
		{
			return source.Select(CopyObject<TOut, TIn>).ToList();
		}

		#endregion

		#region Conversion

		/// <summary>
		/// Color of a WPF colour text ("#AARRGGBB", "#RRGGBB" or a name); throws on any other text.
		/// </summary>
		public static Color ConvertStringToColor(this string color)
		{
			return (Color)ColorConverter.ConvertFromString(color);
		}

		/// <summary>
		/// The number in value, or 0 when it holds none.
		/// </summary>
		public static int ConvertStringToInt(string value)
		{
			int result;
			int.TryParse(value, out result);
			return result;
		}

		/// <summary>
		/// Splits a command line into its arguments: spaces separate them except inside double
		/// quotes, and \" is a literal quote.
		/// </summary>
		public static string[] CommandLineToArgs(string commandLine)
		{
			List<string> args = new List<string>();
			StringBuilder current = new StringBuilder();
			bool inQuotes = false;
			bool hasArg = false;

			for (int i = 0; i < commandLine.Length; i++)
			{
				char c = commandLine[i];
				if (c == '\\' && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
				{
					current.Append('"');
					hasArg = true;
					i++;
				}
				else if (c == '"')
				{
					inQuotes = !inQuotes;
					hasArg = true;
				}
				else if (char.IsWhiteSpace(c) && !inQuotes)
				{
					if (hasArg)
						args.Add(current.ToString());
					current.Clear();
					hasArg = false;
				}
				else
				{
					current.Append(c);
					hasArg = true;
				}
			}
			if (hasArg)
				args.Add(current.ToString());
			return args.ToArray();
		}

		/// <summary>
		/// The text without the characters that XML forbids.
		/// </summary>
		public static string ReplaceValidXmlCharacters(string text)
		{
			return new string(text.Where(XmlConvert.IsXmlChar).ToArray());
		}

		#endregion

		#region Serialization

		public static string JsonSerialize(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		/// <summary>
		/// A parameter value stored as JSON, read back as T.
		/// </summary>
		public static T ParameterDeserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value);
		}

		/// <summary>
		/// Writes value as XML to the file at path, making its folder first.
		/// </summary>
		internal static void XmlSave(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (StreamWriter writer = new StreamWriter(path))
			{
				new XmlSerializer(value.GetType()).Serialize(writer, value);
			}
		}

		/// <summary>
		/// The XML text read as T, or default(T) when it is not a T.
		/// </summary>
		public static T XmlDeserialize<T>(string xml)
		{
			try
			{
				using (StringReader reader = new StringReader(xml))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
			}
			catch (Exception ex)
			{
				CLogger.Error(ex);
				return default(T);
			}
		}

		#endregion

		#region Visual tree

		/// <summary>
		/// The first descendant of obj of type T, depth first, or null.
		/// </summary>
		public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				T found = child as T ?? FindVisualChild<T>(child);
				if (found != null)
					return found;
			}
			return null;
		}

		#endregion
	}
}
