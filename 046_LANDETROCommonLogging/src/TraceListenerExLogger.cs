using System;
using System.Diagnostics;

namespace LANDETRO.Common.Logging
{
  /// <summary>
  /// Same gating as TraceListenerLogger, but it writes through Trace.TraceInformation, TraceWarning
  /// and TraceError with the prefix in brackets; Debug and Verbose are gated by the flag here
  /// instead of being empty.
  /// </summary>
  public class TraceListenerExLogger : ILogger
  {
    readonly string _prefix;
     static bool _debugEnabled;

    static TraceListenerExLogger()
    {
      // Shares the same detection with TraceListenerLogger; whichever type is initialised first
      // installs the listener, and the second finds it in Trace.Listeners.
      _debugEnabled = LandetroTracing.DetectAndInstall();
    }

    public TraceListenerExLogger(string prefix)
    {
      _prefix = prefix;
    }

    public void Info(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.TraceInformation("[{0}] {1}", _prefix, str);
    }

    public void InfoForce(string fmt, params object[] args)
    {
      string str = string.Format(fmt, args);
      Trace.TraceInformation("[{0}] {1}", _prefix, str);
    }

    public void Error(string fmt, params object[] args)
    {
      string str = string.Format(fmt, args);
      Trace.TraceError("[{0}] {1}", _prefix, str);
    }

    public void Warn(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.TraceWarning("[{0}] {1}", _prefix, str);
    }

    public void Debug(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      // The DEBUG and VERBOSE markers go inside the bracket, so a listener sees these as ordinary
      // information events.
      Trace.TraceInformation("[DEBUG:{0}] {1}", _prefix, str);
    }

    public void Verbose(string fmt, params object[] args)
    {
      if (!_debugEnabled) return;
      string str = string.Format(fmt, args);
      Trace.TraceInformation("[VERBOSE:{0}] {1}", _prefix, str);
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

    public void Error(string str, Exception ex)
    {
      Error("{0} {1}", str, ex.ToString());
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
      // The text is passed as an argument and not as a format string, so braces in it need no
      // escaping.
      Trace.TraceError("[{0}] {1}", _prefix, fmt);
    }

    public void Fatal(string fmt, params object[] args)
    {
      Trace.TraceError("[{0}] {1}", _prefix, string.Format(fmt, args));
    }

    public void Fatal(string fmt, Exception ex)
    {
      Fatal(string.Format("{0} {1}", fmt, ex.ToString()));
    }
  }
}
