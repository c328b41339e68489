namespace LANDETRO.Common.Logging.Tracing
{
  /// <summary>
  /// The earlier directory listener; it writes as the TracingNG listener does.
  /// </summary>
  public class DirectoryListener : TracingNG.DirectoryListener
  {
    public DirectoryListener(string dirName)
      : base(dirName)
    {
    }
  }
}
