using System;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.ResourceFiles;

namespace LANDETRO.DorneNix.Reporting.Reports.Filters
{
    [Serializable]
    public class FaxActivityReportFilter : BaseActivityReportFilter
    {
        //
        // Properties
        //
        public string HostName { get; private set; }
        public string BillingCode { get; private set; }
        public string UserEmail { get; private set; }
        public string FaxLine { get; private set; }

        public StatusCodeFax StatusValue { get; private set; }
        public string Status { get; private set; }

        public DirectionType DirectionValue { get; private set; }
        public string Direction { get; private set; }

        public FaxActivityReportFilter(DateTime startDate, DateTime endDate,
                                       int utcOffset, string hostName,
                                       string billingCode, string userEmail,
                                       string faxLine, StatusCodeFax status,
                                       DirectionType direction)
            : base(startDate, endDate, utcOffset)
        {
            HostName = !string.IsNullOrEmpty(hostName) ? hostName : Strings.NotSelected;
            // Billing code depends on direction, so direction must be known before this line.
            BillingCode = GetBillingCode(billingCode, direction);
            UserEmail = !string.IsNullOrEmpty(userEmail) ? userEmail : Strings.NotSelected;
            FaxLine = !string.IsNullOrEmpty(faxLine) ? faxLine : Strings.NotSelected;
 
            StatusValue = status;
            // A status cast to -1 means no status chosen and shows the "not selected" label;
            // otherwise the resource key is built from the enum name, e.g. "_FaxStatusSuccess", so
            // renaming an enum member needs a matching resource entry.
            Status = ((int)status != -1) ? Helper.GetResourceString("_FaxStatus" + status.ToString()) : Strings.NotSelected;
            
            DirectionValue = direction;
            // Same rule for direction, e.g. "_DirectionInbound".
            Direction = ((int)direction != -1) ? Helper.GetResourceString("_Direction" + direction.ToString()) : Strings.NotSelected;
        }

        private string GetBillingCode(string billingCode, DirectionType direction)
        {
            // Inbound faxes carry no billing code, so any value passed in is ignored.
            if (direction == DirectionType.Inbound)
            {
                return Strings.NotApplicable;
            }
            else if (!string.IsNullOrEmpty(billingCode))
            {
                return billingCode;
            }

            // Reached when the billing code is null or empty.
            return Strings.NotSelected;
        }
    }
}
