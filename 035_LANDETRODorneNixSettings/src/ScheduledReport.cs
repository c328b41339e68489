using System;
using SchedulingFramework;

namespace LANDETRO.DorneNix.Settings
{
    [System.Runtime.Serialization.DataContract]
    [Serializable]
    public class ScheduledReport : CustomReport
    {
        private ScheduledReportEmailAction action;

        [System.Runtime.Serialization.DataMember]
        public bool Enabled { get; set; }
        [System.Runtime.Serialization.DataMember]
        public ScheduleFrequency Frequency { get; set; }
        [System.Runtime.Serialization.DataMember]
        public DateTime StartDate { get; set; }
        [System.Runtime.Serialization.DataMember]
        public ScheduledReportEmailAction Action
        {
            get
            {
                return action;
            }
            // Attaching an action stamps it with this report's ID, so the ID must be final before
            // the action is set; changing ID later leaves the action pointing at the old one.
            set
            {
                action = value;
                if (action != null)
                {
                    action.ScheduledReportID = ID;
                }
            }
        }

        public ScheduledReport()
        { }
    }
}
