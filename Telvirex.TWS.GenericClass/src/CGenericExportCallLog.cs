/*
 * Forwards call histories to every exporter DLL found in the configuration folder. On each Export
 * the single instance rescans the GenericExportCallLog folder under the config path. It creates a
 * Loader once for each new file, keeps it by path in a static dictionary, and hands the history to
 * each loader found in that scan. Failures are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DorsaLix;
using TWS_Context;
using System.IO;
using TWS_Logger;

namespace Telvirex.TWS.GenericClass
{
  public class CGenericExportCallLog
  {
    private static readonly object _locker = new object();
    private static CGenericExportCallLog _instance;
    private static Dictionary<string, Loader> _loaders = new Dictionary<string, Loader>();

    public static CGenericExportCallLog Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (_locker)
          {
            if (_instance == null)
            {
              _instance = new CGenericExportCallLog();              
            }
          }
        }

        return _instance;
      }
    }

    private CGenericExportCallLog()
    { }

    public void Export(CCallHistory callHistory, object genericElement = null)
    {
      try
      {
        // Exports run one at a time under the same lock as instance creation, and the loader
        // dictionary is only touched inside it.
        lock (_locker)
        {
          CLogger.Info("Try Export CallLog");
          foreach (string item in this.getAllExport())
          {
            // A path is loaded once for the process; a loader whose file no longer turns up in the
            // scan is kept but not called.
            if (!_loaders.ContainsKey(item))
            {
              CLogger.Info("Export CallLog : Loading " + item);
              Loader loader = (Loader) AppDomain.CurrentDomain.CreateInstanceAndUnwrap(typeof (Loader).Assembly.FullName, typeof (Loader).FullName);
              loader.LoadAssembly(item);
              _loaders.Add(item, loader);
              CLogger.Info("Export CallLog : " + item + " loaded");
            }
            
            // The catch is outside the loop, so an exception from one exporter skips the rest for
            // this call.
            _loaders[item].Export(callHistory, genericElement);
          }
        }
      }
      catch (Exception e)
      {
        CLogger.Error(e);
      }
    }      

    private string[] getAllExport()
    {
      List<string> lResult = new List<string>();
      try
      {
        string toFind = Path.Combine(CContext.ConfigPath, "GenericExportCallLog");
        CLogger.Info("find library in " + toFind + " to export calllog");
        // Creates the folder when it is missing, so the first call can find no exporters.
        if (!Directory.Exists(toFind))
        {
          Directory.CreateDirectory(toFind);
        }

        foreach (string item in Directory.GetFiles(toFind, "tws_exportcalllog*.dll"))
        {
          if (!String.IsNullOrWhiteSpace(item))
          {
            CLogger.Info(item + " founded for export");
            lResult.Add(item);
          }
        }

        
      }
      catch (Exception e)
      {
        // On an error, the paths gathered so far are still returned.
        CLogger.Error(e);
      }
      CLogger.Info(lResult.Count + " founded");

      return lResult.ToArray();
    }
  }
}
