using System;
using System.Diagnostics;

namespace LANDETRO.Common.Logging
{
  /// <summary>
  /// Logger that writes through Trace.WriteLine with the category as the trace category; Info and
  /// Warn are gated by the registry debug flag, while Error, Fatal and InfoForce always write.
  /// </summary>
  public class TraceListenerLogger : ILogger
  {
    readonly string _category;
     static bool _debugEnabled;

    static TraceListenerLogger()
    {
      // Runs once per process on first use of this type, so the registry flag is read once and a
      // default DirectoryListener is installed at most once from here.
      _debugEnabled = LandetroTracing.DetectAndInstall();
    }

    public TraceListenerLogger(string category)
    {
      _category = category;
    }

    public void Info(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.WriteLine(str, _category);
    }

    public void InfoForce(string fmt, params object[] args)
    {
      string str = string.Format(fmt, args);
      Trace.WriteLine(str, _category);
    }

    public void Error(string fmt, params object[] args)
    {
      string str = string.Format(fmt, args);
      // The "Error: " prefix is what DirectoryListener matches on to set the event type column to
      // error.
      Trace.WriteLine("Error: " + str, _category);
    }

    public void Warn(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.WriteLine("Warning: " + str, _category);
    }

    /// <summary>
    /// Both Debug and Verbose are empty, so DebugFormat writes nothing from this logger.
    /// </summary>
    public void Debug(string fmt, params object[] args)
    {
    }

    /// <summary>
    /// Has no callers shown and is dropped from release builds by the Conditional attribute.
    /// </summary>
    [Conditional("DEBUG")]
    void InternalDebugLogging(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.WriteLine("Dbg: " + str, _category);
    }

    public void Verbose(string fmt, params object[] args)
    {
    }

    [Conditional("DEBUG")]
    void InternalVerboseLogging(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.WriteLine("Verbose: " + str, _category);
    }

    public void DebugFormat(string fmt, params object[] args)
    {
      Debug(fmt, args);
    }

    public void InfoFormat(string fmt, params object[] args)
    {
      Info(fmt, args);
    }

    public void ErrorFormat(string fmt, params object[] args)
    {
      Error(fmt, args);
    }

    public void WarnFormat(string fmt, params object[] args)
    {
      Warn(fmt, args);
    }

    public void Error(Exception ex)
    {
      Error("{0}", ex.ToString());
    }

    public void Fatal(string fmt)
    {
      // Fatal is not gated by the debug flag, and its text is not passed to string.Format, so
      // braces in it are written as given.
      Trace.WriteLine("Fatal: " + fmt, _category);
    }

    public void Fatal(string fmt, params object[] args)
    {
      Fatal(string.Format(fmt, args));
    }

    public void Fatal(string fmt, Exception ex)
    {
      Fatal(string.Format("{0} {1}", fmt, ex.ToString()));
    }

    public void Error(string str, Exception ex)
    {
      Error("{0} {1}", str, ex.ToString());
    }
  }
}
