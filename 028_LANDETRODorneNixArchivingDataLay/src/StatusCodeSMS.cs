namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Success is 1 and is the stored ERROR_CODE for a successful message.
    /// </summary>
    public enum StatusCodeSMS
    {
        None = -1,
        Failure_Generic = 0,
        Success = 1
    }
}
