using System;

namespace LANDETRO.DorneNix.Settings
{
    [System.Runtime.Serialization.DataContract]
    public class ReportFilter
    {
        [System.Runtime.Serialization.DataMember]
        public Guid ID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public Guid ReportID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int FilterType { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string FilterValue { get; set; }

        /// <summary>
        /// A new filter gets its own ID; ReportID must be set by the caller to tie it to a report.
        /// </summary>
        public ReportFilter()
        {
            ID = Guid.NewGuid();
        }
    }
}
