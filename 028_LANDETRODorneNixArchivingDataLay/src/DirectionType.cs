namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// None is -1, set apart from the two real directions.
    /// </summary>
    public enum DirectionType
    {
        None = -1,
        Inbound = 0,
        Outbound = 1,
    }
}
