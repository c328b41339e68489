namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Numbering starts at 1, so TIF4 is 2, PDF is 3 and TXT is 4.
    /// </summary>
    public enum AttachmentType
    {
        Invalid = -1,
        TIF3 = 1,
        TIF4,
        PDF,
        TXT
    }
}
