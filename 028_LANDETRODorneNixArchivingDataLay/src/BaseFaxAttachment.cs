using System;
using System.Xml.Serialization;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// One file attached to a fax, with its content held in Data.
    /// </summary>
    public abstract class BaseFaxAttachment
    {
        public System.Guid ID { get; set; }
        public double oldID { get; set; }
        public AttachmentType AttachmentType { get; set; }
        public string Filename { get; set; }
        public string FullPath { get; set; }
        public int Size { get; set; }
        public byte[] Data { get; set; }

        public void Clean()
        {
            if (Filename != null)
                Filename = Filename.Trim();
        }

        /// <summary>
        /// True only if there is a file name, the type is not Invalid, and Data holds at least one
        /// byte; Size and FullPath are not checked.
        /// </summary>
        public bool isValid()
        {
            if ((Filename != null) && (AttachmentType != AttachmentType.Invalid) && (Data != null) && (Data.Length > 0))
                return true;
            else
                return false;
        }
    }
}
