namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
  /// <summary>
  /// Selects which embedded SQL script ExecuteScript runs.
  /// </summary>
  public enum EnumScriptExecutionType
  {
    [AttributesProvider.EnumAttributes(ResourceName = "Create")]
    Create,
    [AttributesProvider.EnumAttributes(ResourceName = "Verify")]
    Verify
  }
}
