using System;

namespace LANDETRO.DorneNix.Settings
{
    [System.Runtime.Serialization.DataContract]
    public class DefaultReport
    {
        [System.Runtime.Serialization.DataMember]
        public Guid ID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public ReportType ReportType { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string DisplayName { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Description { get; set; }
        [System.Runtime.Serialization.DataMember]
        public Scope Scope { get; set; }
        [System.Runtime.Serialization.DataMember]
        public ReportExportFormat ExportFormat { get; set; }

        /// <summary>
        /// Each new report gets a fresh ID, so a copy deserialized from the wire keeps its stored
        /// ID rather than this one, because DataContract deserialization skips constructors.
        /// </summary>
        public DefaultReport()
        {
            ID = Guid.NewGuid();
        }
    }
}
