using System;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Reporting.Reports.Filters
{
    [Serializable]
    public class SMSActivityReportFilter : BaseActivityReportFilter
    {
        public String HostName { get; private set; }
        public StatusCodeSMS StatusValue { get; private set; }
        public String Status { get; private set; }

        public SMSActivityReportFilter(DateTime startDate, DateTime endDate, int utcOffset,
            string hostName, StatusCodeSMS status)
            : base(startDate, endDate, utcOffset)
        {
            // A null or empty host is replaced with the localized "not selected" text, so HostName
            // is never empty.
            HostName = String.IsNullOrEmpty(hostName) ? ResourceFiles.Strings.NotSelected : hostName;
            StatusValue = status;
            // The status text comes from the resource key "_SMSStatus" plus the enum member name,
            // so renaming a member needs a matching resource entry.
            Status = status != StatusCodeSMS.None ? 
                Helper.GetResourceString("_SMSStatus" + status.ToString()) 
                : ResourceFiles.Strings.NotSelected;
        }
    }
}
