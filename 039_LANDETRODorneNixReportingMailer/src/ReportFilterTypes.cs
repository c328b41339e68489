using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Reporting.Mailer
{
    /// <summary>
    /// The filter types a report's filters are stored with (ReportFilter.FilterType). They are the
    /// archive's filter values, since the report generator casts them straight to FaxFilterType and
    /// SMSFilterType.
    /// </summary>
    public enum ReportFilterTypes
    {
        HostName = FaxFilterType.HostName,
        BillingCode = FaxFilterType.BillingCode,
        User = FaxFilterType.UserEmail,
        Status = FaxFilterType.StatusCode,
        Line = FaxFilterType.Line,
        Direction = FaxFilterType.Direction,
        SmsHostName = SMSFilterType.HostName,
        SmsStatus = SMSFilterType.StatusCode
    }
}
