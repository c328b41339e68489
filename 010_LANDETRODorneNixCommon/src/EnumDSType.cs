namespace LANDETRO.DorneNix.Common
{
    /// <summary>
    /// Values as used by FMDirectory.DSType, which differ from the registry UserMode numbers.
    /// </summary>
    public enum EnumDSType
    {
        Unknown = 0,
        AD = 1,
        SMTPDB = 2,
        TALNOVO = 3,
    }
}
