using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace LANDETRO.Common.Logging
{
  /// <summary>
  /// Reads the product registry settings and makes sure exactly one directory listener sits in
  /// Trace.Listeners.
  /// </summary>
  static class LandetroTracing
  {
    /// <summary>
    /// This goes through LogManager, so with the default factory these Info calls create
    /// TraceListenerLogger and can re-enter its static constructor during detection.
    /// </summary>
    private static readonly ILogger Log = LogManager.GetLogger("LANDETROTracingInit");

    private static string productRegistryKey = @"Software\LANDETRO Fax & Voice\DorneNix\Config";

    static RegistryKey GetRegKey()
    {
      // Uses the 32-bit registry view, so on a 64-bit machine the key is read from the WOW6432Node
      // branch.
      return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
    }

    public static bool DetectAndInstall()
    {
      bool debugEnabled = false;
      string logDirectory = string.Empty;

      #region read registry
      using (RegistryKey productKey = GetRegKey().OpenSubKey(productRegistryKey))
      {
        if (productKey != null)
        {
          // debugenablerd?
          int debugEnabled_num = System.Convert.ToInt32(productKey.GetValue("Debug", 1));
          if (debugEnabled_num != 0)
          {
            debugEnabled = true;
          }

          // log file directory configured?
          try
          {
            string log_directory = System.Convert.ToString(productKey.GetValue("LOGDIR", string.Empty));
            // A trailing separator is added, so a value of C:\logs becomes C:\logs\.
            if (!string.IsNullOrEmpty(log_directory))
            {
              if (!log_directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
              {
                log_directory = log_directory + Path.DirectorySeparatorChar;
              }
              logDirectory = log_directory;
            }
          }
          catch
          { }
        }
      }
      #endregion

      Assembly asm = Assembly.GetExecutingAssembly();
      Log.Info("LandetroTracing::DetectAndInstall({0}) >>", asm);

      bool installListener = true;
      // Lock Trace.Listeners so that two concurrent initialisations cannot both see no listener
      // and both add one.
      lock (Trace.Listeners)
      {
        Log.Info("LandetroTracing::DetectAndInstall() > Trace listeners [Count: {0}]", Trace.Listeners.Count);
        foreach (object obj in Trace.Listeners)
        {
          string type_name = obj.GetType().FullName.ToLowerInvariant();
          Log.Info("LandetroTracing::DetectAndInstall() > Trace listener [{0}]", type_name);
          // The check compares lowercase type names so that listeners from other assemblies, which
          // this code cannot reference as types, are still recognised.
          if (type_name.Equals("landetro.common.directorylistener"))
          {
            Log.Info("Found (landetro.common.directorylistener)");
            installListener = false;
            break;
          }

          if (obj is Tracing.DirectoryListener)
          {
            Log.Info("Found (Tracing.DirectoryListener)");
            installListener = false;
            break;
          }

          if (obj is TracingNG.DirectoryListener)
          {
            Log.Info("Found (DirectoryListener)");
            installListener = false;
            break;
          }

          if (type_name.StartsWith("fm.logger"))
          {
            Log.Info("Found ({0})", type_name);
            installListener = false;
            break;
          }
        }

        #region installing a default FileListener...
        if (installListener)
        {
          Log.Info("LandetroTracing::DetectAndInstall() > Adding default trace listener");

          if (string.IsNullOrEmpty(logDirectory))
          {
            string home = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Trace.Listeners.Add(new TracingNG.DirectoryListener(Path.Combine(home ?? Path.GetTempPath(), "logs")));
          }
          else
          {
            Trace.Listeners.Add(new TracingNG.DirectoryListener(logDirectory));
          }
        }
        #endregion
      }

      Log.Info("LandetroTracing::DetectAndInstall() <<");
      return debugEnabled;
    }
  }
}
