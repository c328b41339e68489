namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Success is 1, which is the ERROR_CODE value stored for a successful fax.
    /// </summary>
    public enum StatusCodeFax
    {
        None = -1,
        Failure_Generic = 0,
        Success = 1
    }
}
