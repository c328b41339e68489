using System;
using System.Collections.Generic;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Reporting.Reports.Filters;

namespace LANDETRO.DorneNix.Reporting.Reports.DataSource
{
	/// <summary>
	///		Data source used to generate DorneNix's SMSUsageReport.
	/// </summary>
	[Serializable]
	public class SMSUsageReportDataSource : BaseSMSActivityReportDataSource
	{
		#region Properties

		/// <summary>
		/// Only one of the three activity lists is set by the single-list constructors; the other
		/// two stay null, so code reading these properties must check for null rather than empty.
		/// </summary>
		public IList<DailyTrafficActivity> DailySmsActivities { get; set; }
		/// <summary>
		/// Overload resolution picks the constructor by list element type, so passing a bare null
		/// to the single-list constructors is ambiguous and will not compile.
		/// </summary>
		public IList<WeeklyTrafficActivity> WeeklySmsActivities { get; set; }
		public IList<UserTrafficActivity> UserSmsActivities { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		///		Constructs a new SMS Usage data source.
		/// </summary>
		public SMSUsageReportDataSource(SMSActivityReportFilter filter, IList<DailyTrafficActivity> dailySmsActivities)
			: this(filter, dailySmsActivities, null, null)
		{
		}

		/// <summary>
		///		Constructs a new SMS Usage data source.
		/// </summary>
		public SMSUsageReportDataSource(SMSActivityReportFilter filter, IList<WeeklyTrafficActivity> weeklySmsActivities)
			: this(filter, null, weeklySmsActivities, null)
		{
		}

		/// <summary>
		///		Constructs a new SMS Usage data source.
		/// </summary>
		public SMSUsageReportDataSource(SMSActivityReportFilter filter, IList<UserTrafficActivity> userSmsActivities)
			: this(filter, null, null, userSmsActivities)
		{
		}

		/// <summary>
		///		Constructs a new SMS Usage data source.
		/// </summary>
		public SMSUsageReportDataSource(SMSActivityReportFilter filter,
									   IList<DailyTrafficActivity> dailySmsActivities,
									   IList<WeeklyTrafficActivity> weeklySmsActivities,
                                       IList<UserTrafficActivity> userSmsActivities)
			: base(filter)
		{
			// The lists are stored as given, not copied, so later changes by the caller show in
			// the report data; a null argument leaves its view null.
			this.DailySmsActivities = dailySmsActivities;
			this.WeeklySmsActivities = weeklySmsActivities;
			this.UserSmsActivities = userSmsActivities;
		}

		#endregion


	}
}
