using System;

namespace LANDETRO.Common.Logging
{
  /// <summary>
  /// The logger every part writes through; LogManager.GetLogger hands one out per category.
  /// </summary>
  public interface ILogger
  {
    void Info(string format, params object[] args);
    void InfoForce(string format, params object[] args);
    void Warn(string format, params object[] args);
    void Debug(string format, params object[] args);
    void DebugFormat(string format, params object[] args);
    void InfoFormat(string format, params object[] args);
    void ErrorFormat(string format, params object[] args);
    void WarnFormat(string format, params object[] args);
    void Error(string format, params object[] args);
    void Error(string message, Exception ex);
    void Error(Exception ex);
    void Fatal(string message);
    void Fatal(string format, params object[] args);
    void Fatal(string message, Exception ex);
  }

  /// <summary>
  /// The smaller logger surface that LogManager.RegisterLoggerFactory adapts to ILogger.
  /// </summary>
  public interface ILoggerBase
  {
    void Info(string format, params object[] args);
    void InfoForce(string format, params object[] args);
    void Error(string format, params object[] args);
    void Warn(string format, params object[] args);
    void Debug(string format, params object[] args);
    void Fatal(string message);
    void Fatal(string format, params object[] args);
  }

  /// <summary>
  /// Logging calls that debug builds make on top of ILogger.
  /// </summary>
  public static class LoggerExtensions
  {
    /// <summary>
    /// Writes a debug message whatever the debug flag says, as InfoForce does.
    /// </summary>
    public static void DebugForce(this ILogger logger, string format, params object[] args)
    {
      logger.InfoForce(format, args);
    }
  }
}
