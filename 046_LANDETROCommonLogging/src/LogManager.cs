using System;

namespace LANDETRO.Common.Logging
{
  /// <summary>
  /// Hands out loggers whose target factory is resolved on every call, so a factory registered
  /// later also applies to loggers that already exist.
  /// </summary>
  public class LogManager
  {
    /// <summary>
    /// The default is used only while no factory has been registered.
    /// </summary>
    static readonly Func<string, ILogger> DefaultLoggerFactory = category => new TraceListenerLogger(category);
    private static Func<string, ILogger> _loggerFactory = null;

    ///<summary>
    /// Initialize the log configuration
    ///</summary>
    public static bool Initialize()
    {
      ILogger logger = GetLogger("");
      logger.Info("");
      return true;
    }

    /// <summary>
    /// The key argument is ignored; the registry path comes from the fixed key in LandetroTracing.
    /// </summary>
    public static bool Initialize(string productRegistryKey)
    {
      ILogger logger = GetLogger("");
      logger.Info("");
      return true;
    }

    public static ILogger GetLogger(string category)
    {
      // Each call returns a new proxy; nothing is cached per category.
      return new LogInvoker(category);
    }

    public static void RegisterLoggerFactory(Func<string, ILogger> factory)
    {
      // The last registration wins; passing null falls back to the default factory.
      _loggerFactory = factory;
    }

    public static void RegisterLoggerFactory(Func<string, ILoggerBase> factory)
    {
      // Adapts an ILoggerBase factory; the exception overloads are flattened to a single string
      // before they are forwarded.
      _loggerFactory = s => new LoggerWrapper(factory(s));
    }

    public static Func<string, ILogger> GetLoggerFactory()
    {
      return _loggerFactory == null ? DefaultLoggerFactory : _loggerFactory;
    }
    /// <summary>
    /// Maps the extra ILogger overloads onto the smaller ILoggerBase surface.
    /// </summary>
    class LoggerWrapper : ILogger
    {
      readonly ILoggerBase _logger;

      public LoggerWrapper(ILoggerBase logger)
      {
        _logger = logger;
      }

      #region ILogger Members

      public void Info(string fmt, params object[] args)
      {
        _logger.Info(fmt, args);
      }

      public void Error(string fmt, params object[] args)
      {
        _logger.Error(fmt, args);
      }

      public void Error(string str, Exception ex)
      {
        // The message and the exception text are joined with one space as format arguments, so
        // braces in them are written as given.
        _logger.Error("{0} {1}", str, ex.ToString());
      }

      public void Warn(string fmt, params object[] args)
      {
        _logger.Warn(fmt, args);
      }

      public void Debug(string fmt, params object[] args)
      {
        _logger.Debug(fmt, args);
      }

      public void DebugFormat(string fmt, params object[] args)
      {
        _logger.Debug(fmt, args);
      }

      public void InfoFormat(string fmt, params object[] args)
      {
        _logger.Info(fmt, args);
      }

      public void ErrorFormat(string fmt, params object[] args)
      {
        _logger.Error(fmt, args);
      }

      public void WarnFormat(string fmt, params object[] args)
      {
        _logger.Warn(fmt, args);
      }

      public void Error(Exception ex)
      {
        _logger.Error("{0}", ex.ToString());
      }

      public void InfoForce(string fmt, params object[] args)
      {
        _logger.InfoForce(fmt, args);
      }

    #endregion
      #region ILogger Members


      public void Fatal(string fmt)
      {
        _logger.Fatal(fmt);
      }

      public void Fatal(string fmt, params object[] args)
      {
        _logger.Fatal(fmt, args);
      }

      public void Fatal(string fmt, Exception ex)
      {
        _logger.Fatal(string.Format("{0} {1}", fmt, ex.ToString()));
      }

      #endregion
    }

    /// <summary>
    /// Calls the current factory for each message, so a new target logger is built every time;
    /// factories should be cheap.
    /// </summary>
    class LogInvoker : ILogger
    {
      readonly string _category;

      public LogInvoker(string category)
      {
        _category = category;
      }

      public void InfoForce(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.InfoForce(fmt, args);
      }

      public void Info(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Info(fmt, args);
      }

      public void Error(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Error(fmt, args);
      }

      public void Warn(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Warn(fmt, args);
      }

      public void Debug(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Debug(fmt, args);
      }

      public void DebugFormat(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.DebugFormat(fmt, args);
      }

      public void InfoFormat(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.InfoFormat(fmt, args);
      }

      public void ErrorFormat(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.ErrorFormat(fmt, args);
      }

      public void Fatal(string fmt)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Fatal(fmt);
      }

      public void Fatal(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Fatal(fmt, args);
      }

      public void Fatal(string fmt, Exception ex)
      {
        // Goes through Fatal(string) on this proxy, which resolves the factory again.
        Fatal(string.Format("{0} {1}", fmt, ex.ToString()));
      }

      public void WarnFormat(string fmt, params object[] args)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.WarnFormat(fmt, args);
      }

      public void Error(Exception ex)
      {
        ILogger logger = GetLoggerFactory()(_category);
        logger.Error("{0}", ex.ToString());
      }

      public void Error(string str, Exception ex)
      {
        ILogger logger = GetLoggerFactory()(_category);
        // Joined here instead of calling Error(string, Exception), so the factory's logger gets one
        // line.
        logger.Error("{0} {1}", str, ex.ToString());
      }
    }
  }
}
