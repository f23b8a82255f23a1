using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;

namespace TWS.Tests.TWSModels
{
	/// <summary>
	/// The models look their texts up in the "resources" dictionary of assembly SOLRIREN (the
	/// program, which needs WPF). Once per process, a small SOLRIREN with the keys the tests read
	/// is written to a temporary folder and loaded.
	/// </summary>
	internal static class CSolrirenResources
	{
		private static readonly object locker = new object();
		private static bool loaded;

		public static void Ensure()
		{
			lock (locker)
			{
				if (loaded)
					return;
				string dir = Path.Combine(Path.GetTempPath(), "tws_solriren_" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(dir);
				AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("SOLRIREN"), AssemblyBuilderAccess.Save, dir);
				ModuleBuilder module = builder.DefineDynamicModule("SOLRIREN", "SOLRIREN.dll");
				IResourceWriter writer = module.DefineResource("SOLRIREN.resources.resources", "", ResourceAttributes.Public);
				writer.AddResource("Until", "Until");
				writer.AddResource("UpTo", "Up to");
				writer.AddResource("AllDay", "All day");
				writer.AddResource("At", "at");
				writer.AddResource("RDVPrivate", "Private appointment");
				writer.AddResource("badLogin", "Wrong login or password");
				writer.AddResource("All", "All");
				builder.Save("SOLRIREN.dll");
				Assembly.LoadFrom(Path.Combine(dir, "SOLRIREN.dll"));
				loaded = true;
			}
		}
	}
}
