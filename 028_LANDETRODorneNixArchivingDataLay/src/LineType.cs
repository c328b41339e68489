namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Invalid is -1, so any real line type is zero or higher.
    /// </summary>
    public enum LineType
    {
        Invalid = -1,
        BRI = 0,
        PRI = 1,
        ANALOG = 2,
        GATEWAY = 3,
        COMMODEMS = 4,
        ETHERFAX = 5,
        VIRTFAXGROUP = 6,
        FMSRV2000GRP = 7,
        GFIOFS = 8
    }
}
