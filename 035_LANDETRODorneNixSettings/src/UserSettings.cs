using System;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.Settings
{
    /// <summary>
    /// NotSet is zero, so an unset resolution serializes as NotSet.
    /// </summary>
    [DataContract]
    public enum FaxResolution
    {
        [EnumMember]
        NotSet = 0,
        [EnumMember]
        High = 1,
        [EnumMember]
        Normal = 2
    }

    /// <summary>
    /// None is zero and is treated as PDF when building file names.
    /// </summary>
    [DataContract]
    public enum ReportExportFormat
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        PDF = 1,
        [EnumMember]
        XLS = 2,
        [EnumMember]
        CSV = 3,
        [EnumMember]
        CSV_COMPRESSED = 4
    }

    /// <summary>
    /// Values after FaxUsage are numbered implicitly, so inserting a member shifts every later
    /// value and breaks stored numeric types.
    /// </summary>
    [DataContract]
    public enum ReportType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        FaxUsage = 1,
        [EnumMember]
        DailyFaxUsage,
        [EnumMember]
        WeeklyFaxUsage,
        [EnumMember]
        UserFaxUsage,
        [EnumMember]
        FaxLineUsage,
        [EnumMember]
        SmsUsage,
        [EnumMember]
        UserSmsUsage,
        [EnumMember]
        DailySmsUsage,
        [EnumMember]
        WeeklySmsUsage,
        [EnumMember]
        FaxArchive,
        [EnumMember]
        SMSArchive,
        [EnumMember]
        FaxSMSArchive,
        [EnumMember]
        FaxStatus,
        [EnumMember]
        FaxStatusGroupByLine,
        [EnumMember]
        FaxStatusGroupByUser,
        [EnumMember]
        FaxStatusGroupByDay,
        [EnumMember]
        FaxStatusGroupByWeek,
        [EnumMember]
        DetailedLineUsage,
        [EnumMember]
        DetailedLineUsageGroupByUser,
        [EnumMember]
        DetailedLineUsageGroupByDay,
        [EnumMember]
        DetailedLineUsageGroupByWeek,
        [EnumMember]
        DetailedLineUsageGroupByStatus,
        [EnumMember]
        GraphicalLineUsage
    }

    /// <summary>
    /// Implicit numbering after Today means new scopes must be appended at the end to keep stored
    /// values stable.
    /// </summary>
    [DataContract]
    public enum ScopeType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Today = 1,
        [EnumMember]
        Yesterday,
        [EnumMember]
        Last7Days,
        [EnumMember]
        ThisMonth,
        [EnumMember]
        Last3Months,
        [EnumMember]
        Last6Months,
        [EnumMember]
        Last12Months,
        [EnumMember]
        Last10Days,
        [EnumMember]
        Last20Days,
        [EnumMember]
        Last30Days,
        [EnumMember]
        Last60Days,
        [EnumMember]
        Custom
    }

    [DataContract]
    public enum GroupBy
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        All,
        [EnumMember]
        Day,
        [EnumMember]
        Week,
        [EnumMember]
        User,
        [EnumMember]
        Line,
        [EnumMember]
        Status
    }

    /// <summary>
    /// Per-user fax and report preferences; nullable UseCoverpage distinguishes an unset choice
    /// from false.
    /// </summary>
    [DataContract]
    public class UserSettings
    {
        [DataMember]
        public string ObjectId { get; set; }
        [DataMember]
        public string Language { get; set; }
        [DataMember]
        public string Coverpage { get; set; }
        [DataMember]
        public string Signature { get; set; }
        [DataMember]
        public FaxResolution Resolution { get; set; }
        [DataMember]
        public string BillingCode { get; set; }
        [DataMember]
        public Boolean? UseCoverpage { get; set; }
        [DataMember]
        public Scope ReportsScope { get; set; }
        [DataMember]
        public ReportExportFormat ReportsExport { get; set; }
        [DataMember]
        public GroupBy ReportsGroupBy { get; set; }
        [DataMember]
        public int MonitorPollingInSeconds { get; set; }

        public UserSettings()
        { }
    }
}
