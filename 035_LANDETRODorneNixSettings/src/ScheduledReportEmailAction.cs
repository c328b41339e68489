using System;

namespace LANDETRO.DorneNix.Settings
{
    [System.Runtime.Serialization.DataContract]
    public class ScheduledReportEmailAction
    {
        [System.Runtime.Serialization.DataMember]
        public Guid ID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public Guid ScheduledReportID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string EmailTo { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int CultureID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int UICultureID { get; set; }
        [System.Runtime.Serialization.DataMember]
        public int UtcOffset { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime DateCreated { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// Counts recipients by splitting on semicolons, so "a;b;" gives 3 because the trailing
        /// empty entry is counted. The empty setter only lets the value be serialized out; incoming
        /// values are dropped.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int TotalRecipients
        {
            get
            {
                if (EmailTo != null)
                {
                    return EmailTo.Split(';').Length;
                }

                return 0;
            }

            private set { }
        }
        /// <summary>
        /// A fresh ID per action; ScheduledReportID is filled in when the action is attached to a
        /// report.
        /// </summary>
        public ScheduledReportEmailAction()
        {
            ID = Guid.NewGuid();
        }
    }
}
