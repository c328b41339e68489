using System;

namespace LANDETRO.DorneNix.Settings
{
    /// <summary>
    /// Either bound may be null; Helper fills both for every non-custom scope.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class DateRange
    {
        [System.Runtime.Serialization.DataMember]
        public DateTime? DateFrom { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? DateTo { get; set; }

        public DateRange()
        { }
    }
}
