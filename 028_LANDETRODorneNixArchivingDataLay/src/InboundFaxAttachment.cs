using System.Xml.Serialization;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Inbound fax attachment; all members come from the base class.
    /// </summary>
    public class InboundFaxAttachment : BaseFaxAttachment
    {

    }
}
