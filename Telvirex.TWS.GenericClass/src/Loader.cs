using System;
using System.Collections.Generic;
using System.Reflection;
using DorsaLix;
using TWS_Logger;

namespace Telvirex.TWS.GenericClass
{
  /// <summary>
  /// Loads one call-log export plug-in (a tws_exportcalllog*.dll of the GenericExportCallLog
  /// folder) and passes call histories to it. A plug-in is every public class of the assembly
  /// with a parameterless constructor and a public method Export(CCallHistory, object).
  /// Created through AppDomain.CreateInstanceAndUnwrap, so it is a MarshalByRefObject.
  /// </summary>
  public class Loader : MarshalByRefObject
  {
    private readonly List<KeyValuePair<object, MethodInfo>> _exports = new List<KeyValuePair<object, MethodInfo>>();

    public Loader()
    {
    }

    public void LoadAssembly(string path)
    {
      Assembly assembly = Assembly.LoadFrom(path);
      foreach (Type type in assembly.GetExportedTypes())
      {
        if (!type.IsClass || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
        {
          continue;
        }
        MethodInfo export = type.GetMethod("Export", BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, new Type[] { typeof(CCallHistory), typeof(object) }, null);
        if (export == null)
        {
          continue;
        }
        object instance = export.IsStatic ? null : Activator.CreateInstance(type);
        _exports.Add(new KeyValuePair<object, MethodInfo>(instance, export));
        CLogger.Info("Export CallLog : " + type.FullName + " found in " + path);
      }
    }

    /// <summary>
    /// Gives the call history to every plug-in class found; an exception of one stops the others.
    /// </summary>
    public void Export(CCallHistory callHistory, object genericElement)
    {
      foreach (KeyValuePair<object, MethodInfo> export in _exports)
      {
        export.Value.Invoke(export.Key, new object[] { callHistory, genericElement });
      }
    }
  }
}
