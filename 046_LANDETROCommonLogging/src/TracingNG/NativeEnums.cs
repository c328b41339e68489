using System;

namespace LANDETRO.Common.Logging.TracingNG
{
  /// <summary>
  /// Win32 CreateFile access rights.
  /// </summary>
  [Flags]
  public enum EFileAccess : uint
  {
    FILE_APPEND_DATA = 0x0004,
    GenericWrite = 0x40000000
  }

  /// <summary>
  /// Win32 CreateFile share modes.
  /// </summary>
  [Flags]
  public enum EFileShare : uint
  {
    Read = 0x00000001,
    Write = 0x00000002
  }

  /// <summary>
  /// Win32 CreateFile creation dispositions.
  /// </summary>
  public enum ECreationDisposition : uint
  {
    OpenAlways = 4,
    TruncateExisting = 5
  }

  /// <summary>
  /// Win32 file attributes.
  /// </summary>
  [Flags]
  public enum EFileAttributes : uint
  {
    Normal = 0x00000080
  }
}
