namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Outbound fax attachment; all members come from the base class.
    /// </summary>
    public class OutboundFaxAttachment : BaseFaxAttachment
    {

    }
}
