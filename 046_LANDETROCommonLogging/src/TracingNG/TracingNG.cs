using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Collections.Concurrent;
using System.Configuration;
using System.Web.Hosting;

namespace LANDETRO.Common.Logging.TracingNG
{
  /// <summary>
  /// Take care: This name must not change, because there are so users of this class.
  /// </summary>
  public class DirectoryListener : TraceListener
  {
    private readonly string _directory;
    private readonly int _processId;
    private bool _disposing;
    private readonly Func<string, TextWriter> _logWriterFactory;
    private readonly ConcurrentDictionary<string, TextWriter> _writers = new ConcurrentDictionary<string, TextWriter>();
    private readonly long _maxLength = 5 * 1024 * 1024;
    /// <summary>
    /// Values from the TraceMaxSize and TraceFileCount app settings override these defaults; a
    /// value that is not a number makes the constructor throw.
    /// </summary>
    private readonly int _maxCount = 1;

    public DirectoryListener(string dirName, string name)
      : base(name)
    {
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TraceMaxSize"]))
        _maxLength = long.Parse(ConfigurationManager.AppSettings["TraceMaxSize"]);
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TraceFileCount"]))
        _maxCount = int.Parse(ConfigurationManager.AppSettings["TraceFileCount"]);

      using (Process p = Process.GetCurrentProcess())
      {
        _processId = p.Id;
      }

      if (!string.IsNullOrEmpty(dirName))
      {
        // A relative path that does not exist is resolved against the web app root when running
        // under ASP.NET, otherwise against the current directory.
        if (!Directory.Exists(dirName) && HostingEnvironment.IsHosted)
        {
          dirName = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, dirName);
        }
        _directory = Path.GetFullPath(dirName);
      }
      else
      {
        FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.PathDiscovery, "");
        permission.Assert();
        _directory = Environment.CurrentDirectory;
      }

      _logWriterFactory = _logWriterFactory ?? (c => new LogWriter(_directory, c, _maxLength, _maxCount));
    }

    public DirectoryListener(string dirName)
    {
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TraceMaxSize"]))
        _maxLength = long.Parse(ConfigurationManager.AppSettings["TraceMaxSize"]);
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["TraceFileCount"]))
        _maxCount = int.Parse(ConfigurationManager.AppSettings["TraceFileCount"]);

      using (Process p = Process.GetCurrentProcess())
      {
        _processId = p.Id;
      }

      if (!string.IsNullOrEmpty(dirName))
      {
        dirName = Environment.ExpandEnvironmentVariables(dirName);
        // Unlike the other constructor, this one expands environment variables and creates a
        // rooted directory that does not exist yet; a relative one is not created.
        if (!Directory.Exists(dirName))
        {
          if (Path.IsPathRooted(dirName))
          {
            Directory.CreateDirectory(dirName);
          }
          else if (HostingEnvironment.IsHosted)
          {
            dirName = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, dirName);
          }
        }
        _directory = Path.GetFullPath(dirName);
      }
      else
      {
        FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.PathDiscovery, "");
        permission.Assert();
        _directory = Environment.CurrentDirectory;
      }

      _logWriterFactory = _logWriterFactory ?? (c => new LogWriter(_directory, c, _maxLength, _maxCount));
    }

    private TextWriter GetWriter(string category)
    {
      if (_writers == null || _disposing)
      {
        return null;
      }

      if (string.IsNullOrEmpty(category))
      {
        // An empty category takes the name of the calling assembly; the Write overloads without a
        // category reach this with "".
        category = Assembly.GetCallingAssembly().GetName().Name;
      }
      // GetOrAdd can run the factory twice under a race and keep only one result; the unused
      // LogWriter holds an unopened mutex and no file handle.
      TextWriter writer = _writers.GetOrAdd(category, _logWriterFactory);
      return writer;
    }

    private static readonly TraceSwitch GlobalTraceListenerSwitch = new TraceSwitch("Global", "All purpose switch");

    /// <param name="message"></param>
    /// <param name="category">Leave empty to use the name of the calling assembly.</param>
    private void WriteImpl(string message, string category = "")
    {
      if (string.IsNullOrEmpty(message)) return;

      // A null category writes nothing, unlike an empty one.
      if(category == null) return;

      try
      {
        FileIOPermission permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, _directory);
        permission.Assert();

        TextWriter writer = GetWriter(category);
        if (writer != null)
        {
          // With the Global switch at Verbose, a stack-walk caller signature is appended to each
          // line; this is costly per message.
          writer.Write(GlobalTraceListenerSwitch.TraceVerbose ? GetPrefixMessage(message + "; " + GetPostfixMessage(), category) : GetPrefixMessage(message, category));
        }
      }
      catch
      {
      }
    }

    private void WriteLineImpl(string message, string category = "")
    {
      if (string.IsNullOrEmpty(message)) return;

      if (category == null) return;

      try
      {
        var permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, _directory);
        permission.Assert();

        TextWriter writer = GetWriter(category);
        if (writer != null)
        {
          writer.WriteLine(GlobalTraceListenerSwitch.TraceVerbose ? GetPrefixMessage(message + "; "  + GetPostfixMessage(), category) : GetPrefixMessage(message, category));
        }
      }
      catch
      {
      }
    }

    public override void Write(string message)
    {
      WriteImpl(message);
    }

    public override void WriteLine(string message)
    {
      WriteLineImpl(message);
    }

    public override void Write(string message, string category)
    {
      WriteImpl(message, category);
    }

    public override void WriteLine(string message, string category)
    {
      WriteLineImpl(message, category);
    }

    public override void Close()
    {
      var permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, _directory);
      permission.Assert();

      lock (_writers)
      {
        foreach (TextWriter item in _writers.Values)
        {
          item.Close();
          item.Dispose();
        }
        _writers.Clear();
      }
    }

    public override void Flush()
    {
      if (_writers == null) return;

      var permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, _directory);
      permission.Assert();
      try
      {
        foreach (KeyValuePair<string, TextWriter> item in _writers)
        {
          item.Value.Flush();
        }
      }
      catch
      {
        // ignorieren
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Setting the flag first makes GetWriter return null, so writes that arrive during Close do
      // not create new writers.
      _disposing = true;
      Close();
      base.Dispose(disposing);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [SecurityPermissionAttribute(SecurityAction.Assert, UnmanagedCode = true)]
    private string GetPrefixMessage(string strMessage, string strCategory)
    {
      // Produces a CSV row that matches LogWriter's header: date,time,ms,level,pid,thread,event
      // type,source,text.
      StringBuilder strSb = new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd,HH:mm:ss,fff"));
      // Date, Time, Milliseconds
      strSb.Append(",1"); // LogLevel as Integer

      strSb.AppendFormat(",\"#{0:X8}\"", _processId); // ProcessId
      // This is the managed thread hash code, not the OS thread id.
      strSb.AppendFormat(",\"#{0:X8}\"", Thread.CurrentThread.GetHashCode()); // ThreadId

      // Log-Level..
      if (strMessage.StartsWith("error", StringComparison.InvariantCultureIgnoreCase))
      {
        strSb.AppendFormat(",\"{0,-7}\"", "error");
      }
      else if (strMessage.StartsWith("warning", StringComparison.InvariantCultureIgnoreCase))
      {
        strSb.AppendFormat(",\"{0,-7}\"", "warning");
      }
      else if (strMessage.StartsWith("fatal", StringComparison.InvariantCultureIgnoreCase))
      {
        strSb.AppendFormat(",\"{0,-7}\"", "fatal");
      }
      else
      {
        strSb.AppendFormat(",\"{0,-7}\"", "info");
      }

      // Source Category                        
      strSb.AppendFormat(",\"{0}\"", strCategory);

      // Messagetext                                     
      strSb.AppendFormat(",\"{0}\"", strMessage.Replace('"', '\'').Replace('\n', ';'));

      return strSb.ToString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetPostfixMessage()
    {
      StringBuilder sb = new StringBuilder();

      StackTrace st = new StackTrace();
      MethodBase method;
      int i = 0;
      string type;
      // Starts at frame 1 and skips System.* and *FileListener frames to find the caller.
      do
      {
        i++;
        StackFrame sf = st.GetFrame(i);
        method = sf.GetMethod();
        type = method.ReflectedType.FullName;
      } while (type.StartsWith("System") || type.EndsWith("FileListener"));

      sb.Append(type);
      sb.Append(".");
      sb.Append(method.Name);
      sb.Append("( ");
      ParameterInfo[] info = method.GetParameters();
      int p = 0;
      while (p < info.Length)
      {
        sb.Append(info[p].ParameterType.Name);
        sb.Append(" ");
        sb.Append(info[p].Name);
        p++;
        if (p != info.Length)
        {
          sb.Append(", ");
        }
      }
      sb.Append(" ): ");

      return sb.ToString();
    }
  }

  /// <summary>
  /// Writes UTF-8 text straight to a per-category file through Win32 handles; a named mutex shared
  /// across processes guards opening and truncation.
  /// </summary>
  public class LogWriter : TextWriter
  {
    private readonly string _directory;
    private readonly long _maxBackupCount;
    private readonly string _name;
    private const string LogFileHeader = "Date,Time,Milliseconds,Log Level,Process ID,Thread ID,Event Type,Source,Description\r\n";
    private readonly Encoding _encoding;
    private SafeFileHandle _logHandle;
    private readonly Mutex _lock;
    private readonly long _maxFileSize = 5 * 1024 * 1024;

    private SafeFileHandle GetLogHandle()
    {
      long handleFileSize;
      // The size check outside the mutex avoids taking the lock on every write once the handle is
      // open.
      if (_logHandle == null || (NativeMethods.GetFileSizeEx(_logHandle, out handleFileSize) && handleFileSize > _maxFileSize))
      {
        _lock.WaitOne();
        // The mutex is released even when a native call throws.
        try
        {
          if (_logHandle == null)
          {
            string logName = Path.Combine(_directory, _name + ".log");
            bool logFileIsNew = !File.Exists(logName);
            // Opened for append only and shared for read and write, so several processes can append
            // to the same file.
            _logHandle = NativeMethods.CreateFile(logName, EFileAccess.FILE_APPEND_DATA, EFileShare.Read | EFileShare.Write, IntPtr.Zero, ECreationDisposition.OpenAlways, EFileAttributes.Normal, IntPtr.Zero);
            if (logFileIsNew)
            {
              WriteLineImpl(_logHandle, LogFileHeader);
            }
          }

          // Rollover copies the .log file to a single .bak and truncates the .log in place; the
          // append handle stays valid and goes on writing at the new end.
          if (NativeMethods.GetFileSizeEx(_logHandle, out handleFileSize) && handleFileSize > _maxFileSize)
          {
            string bakName = Path.Combine(_directory, _name + ".bak");
            string logName = Path.Combine(_directory, _name + ".log");
            if (File.Exists(bakName))
            {
              File.Delete(bakName);
            }
            File.Copy(logName, bakName);
            SafeFileHandle logHandle = NativeMethods.CreateFile(logName, EFileAccess.GenericWrite, EFileShare.Read | EFileShare.Write, IntPtr.Zero, ECreationDisposition.TruncateExisting, EFileAttributes.Normal, IntPtr.Zero);
            using (var sw = new StreamWriter(new FileStream(logHandle, FileAccess.ReadWrite)))
            {
              sw.WriteLine("Date,Time,Milliseconds,Log Level,Process ID,Thread ID,Event Type,Source,Description");
              sw.Flush();
            }
          }
        }
        finally
        {
          _lock.ReleaseMutex();
        }
      }

      return _logHandle;
    }

    public LogWriter(string directory, string name, long maxFileSize, long maxBackupCount)
    {
      _directory = directory;
      _maxFileSize = maxFileSize;
      _maxBackupCount = maxBackupCount;
      _name = name.Replace(" ", "");
      // The mutex name comes from the directory and category, so every process logging the same
      // file uses the same mutex; backslashes and colons are replaced because they are not allowed
      // in the name.
      _lock = new Mutex(false, directory.Replace('\\', '_').Replace(':', '_') + _name);
      _encoding = Encoding.UTF8;
    }

    public override Encoding Encoding
    {
      get { return _encoding; }
    }

    public override void Write(string value)
    {
      SafeFileHandle safeHandle = GetLogHandle();
      WriteImpl(safeHandle, value);
    }

    private void WriteImpl(SafeFileHandle handle, string value)
    {
      byte[] bWrite = _encoding.GetBytes(value);
      uint remaining = (uint)bWrite.Length;
      // Loops until the whole byte count is written, and stops on a failed or zero-byte write so
      // it cannot spin.
      while (remaining > 0)
      {
        uint bytesWritten = 0;
        if (!NativeMethods.WriteFile(handle, bWrite, (uint)bWrite.Length, out bytesWritten, IntPtr.Zero) || bytesWritten == 0)
        {
          break;
        }
        remaining -= bytesWritten;
      }
    }

    private void WriteLineImpl(SafeFileHandle handle, string value)
    {
      WriteImpl(handle, value + "\r\n");
    }

    public override void WriteLine(string value)
    {
      SafeFileHandle safeHandle = GetLogHandle();
      WriteLineImpl(safeHandle, value);
    }
  }

  internal class NativeMethods
  {
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    internal static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

    [DllImport("kernel32.dll")]
    internal static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, [In] IntPtr lpOverlapped);

    [DllImport("kernel32.dll")]
    internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

    [DllImport("kernel32.dll")]
    internal static extern bool GetFileSizeEx(SafeFileHandle hFile, out Int64 lpFileSize);
  }
}
