using System;
using LANDETRO.DorneNix.Common;
using System.Xml.Serialization;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>
    /// Common fields of inbound and outbound faxes, including line, speed, pages and call duration.
    /// </summary>
    public abstract class BaseFax : DataItem
    {
        [DataStoreMap(Name = "STATUS_CODE")]
        public StatusCodeFax StatusCode { get; set; }

        [DataStoreMap(Name = "LINE_TYPE")]
        public LineType LineType { get; set; }

        [DataStoreMap(Name = "RESOLUTION")]
        public Resolution Resolution { get; set; }

        [DataStoreMap(Name = "INFO")]
        public string Information { get; set; }

        [DataStoreMap(Name = "FAX_NAME")]
        public string FaxName { get; set; }

        [DataStoreMap(Name = "SPEED")]
        public int Speed { get; set; }

        [DataStoreMap(Name = "LINE")]
        public int Line { get; set; }

        [DataStoreMap(Name = "PAGES_TRANSFERRED")]
        public int PagesTransferred { get; set; }

        [DataStoreMap(Name = "ATTACH_COUNT")]
        public int AttachmentsCount { get; set; }

        [DataStoreMap(Name = "CALL_DURATION")]
        public int CallDuration { get; set; }



        /// <summary>
        /// Derived from StatusCode, so it cannot be set; Success stores 1 and Failure_Generic
        /// stores 0.
        /// </summary>
        [DataStoreMap(Name = "ERROR_CODE")]
        public int ErrorCode { get { return (int)StatusCode; } }

        /// <summary>
        /// Any status other than Success, including None, is reported as "Generic Error".
        /// </summary>
        [DataStoreMap(Name = "ERROR_DESCRIPTION")]
        public string ErrorDescription
        {
            get
            {
                if (StatusCode == StatusCodeFax.Success)
                    return "Success";
                return "Generic Error";
            }
        }

        /// <summary>
        /// Faxes always report true here, unlike text messages.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Trims surrounding white space from the shared text fields; null fields are left null.
        /// Subclasses call this before trimming their own fields.
        /// </summary>
        public virtual void Clean()
        {
            if (HostName != null)
                HostName = HostName.Trim();
            if (FaxName != null)
                FaxName = FaxName.Trim();
            if (Subject != null)
                Subject = Subject.Trim();
            if (Information != null)
                Information = Information.Trim();

        }
    }
}
