using System;
using System.Xml.Serialization;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    /// <summary>An attribute used to map the object with Data Store Field.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class DataStoreMap : Attribute
    {
        /// <summary>The name</summary>
        public string Name;
    }
    /// <summary>
    /// Fields shared by every archived fax and text message; each tagged property maps to the store
    /// field named in its DataStoreMap.
    /// </summary>
    public abstract class DataItem
    {
        [DataStoreMap(Name = "ID")]
        public System.Guid ID { get; set; }

        [DataStoreMap(Name = "PROCESS_DATE")]
        public DateTime ProcessedDate { get; set; }

        [DataStoreMap(Name = "ARCHIVE_TO")]
        public EnumDataStoreType ArchiveTo { get; set; }

        [DataStoreMap(Name = "SUBJECT")]
        public virtual String Subject { get; set; }

        [DataStoreMap(Name = "HOST_NAME")]
        public string HostName { get; set; }

        [DataStoreMap(Name = "WSAPI_JOBID")]     
        public long JobID { get; set; }

        /// <summary>
        /// Not mapped to a store field; subclasses override it with a fixed answer.
        /// </summary>
        public virtual bool HasData { get; set; }

        /// <summary>
        /// Carries an earlier identifier as an XML attribute and has no store field mapping.
        /// </summary>
        [XmlAttribute("old_id")]
        public double OldID { get; set; }
    }
}
