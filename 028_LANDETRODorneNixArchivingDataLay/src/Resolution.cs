namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Invalid is -1, below the real resolutions.
    /// </summary>
    public enum Resolution
    {
        Invalid = -1,
        Normal = 0,
        Fine = 1
    }
}
