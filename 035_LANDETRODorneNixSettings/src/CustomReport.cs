using System;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Settings
{
    [System.Runtime.Serialization.DataContract]
    public class CustomReport : DefaultReport
    {
        [System.Runtime.Serialization.DataMember]
        public Guid UserID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public IList<ReportFilter> Filters { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime DateCreated { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// Filters starts as an empty list so callers can add without a null check, though
        /// deserialization bypasses this constructor and may leave it null.
        /// </summary>
        public CustomReport()
        {
            Filters = new List<ReportFilter>();
        }
    }
}
