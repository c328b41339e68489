using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.WCF.User.ServiceObjects;
using Xunit;
using GeneratedReport = LANDETRO.DorneNix.Reporting.ReportGenerator.Report;
using MailedReport = LANDETRO.DorneNix.Reporting.Mailer.Report;

namespace Program.Tests
{
    /// <summary>
    /// Scheduled reports: 041 generates them from the root's reporting database, 039 mails them, and the
    /// report scheduler (034) in the running attendant does both when a scheduled report is due.
    /// </summary>
    public class ReportingTests : IClassFixture<InstalledAttendant>
    {
        private static string Root
        {
            get { return FMDirectory.GetRootDirectory().TrimEnd('\\'); }
        }

        [Theory]
        [InlineData(ReportType.DailyFaxUsage, ReportExportFormat.PDF, "%PDF")]
        [InlineData(ReportType.FaxLineUsage, ReportExportFormat.PDF, "%PDF")]
        [InlineData(ReportType.DetailedLineUsage, ReportExportFormat.PDF, "%PDF")]
        [InlineData(ReportType.GraphicalLineUsage, ReportExportFormat.PDF, "%PDF")]
        [InlineData(ReportType.FaxStatus, ReportExportFormat.XLS, "<?xml")]
        [InlineData(ReportType.SmsUsage, ReportExportFormat.XLS, "<?xml")]
        [InlineData(ReportType.FaxArchive, ReportExportFormat.CSV, "\uFEFFType,Direction")]
        [InlineData(ReportType.FaxSMSArchive, ReportExportFormat.CSV_COMPRESSED, "PK")]
        public void EachReportKindIsGeneratedFromTheReportingDatabase(ReportType type, ReportExportFormat format, string start)
        {
            ArchivingTests.OnOwnThread(() =>
            {
                var connection = FactoryDataConnection.GetArchiveStore(DorneNixConfiguration.GetReportingConnectionString());
                DateRange dates = Helper.GetScopeDateRange(new Scope { Type = ScopeType.Last12Months });

                byte[] report = new GeneratedReport(connection).Generate(Guid.NewGuid(), "Report", type, format, dates, new List<ReportFilter>(), 0);

                Assert.StartsWith(start, Encoding.UTF8.GetString(report));
            });
        }

        [Theory]
        [InlineData(ScopeType.Today, 0, 0)]
        [InlineData(ScopeType.Yesterday, -1, -1)]
        [InlineData(ScopeType.Last7Days, -7, 0)]
        [InlineData(ScopeType.Last30Days, -30, 0)]
        public void ScopeCoversWholeDaysBackFromToday(ScopeType scope, int fromDays, int toDays)
        {
            DateRange range = Helper.GetScopeDateRange(new Scope { Type = scope });
            DateTime today = DateTime.UtcNow.Date;

            Assert.Equal(today.AddDays(fromDays), range.DateFrom);
            Assert.Equal(today.AddDays(toDays + 1).AddTicks(-1), range.DateTo);
        }

        [Fact]
        public void MonthScopesAndACustomRangeKeepTheirBounds()
        {
            DateTime today = DateTime.UtcNow.Date;
            var custom = new DateRange { DateFrom = new DateTime(2026, 1, 1), DateTo = new DateTime(2026, 1, 31) };

            Assert.Equal(new DateTime(today.Year, today.Month, 1), Helper.GetScopeDateRange(new Scope { Type = ScopeType.ThisMonth }).DateFrom);
            Assert.Equal(today.AddMonths(-3), Helper.GetScopeDateRange(new Scope { Type = ScopeType.Last3Months }).DateFrom);
            Assert.Equal(custom.DateTo, Helper.GetScopeDateRange(new Scope { Type = ScopeType.Custom, DateRange = custom }).DateTo);
        }

        [Fact]
        public void FailedReportMailsTheUserAnError()
        {
            string pickup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(pickup);

            new MailedReport(Path.GetTempPath(), FMDirectory.TemplatesDirectory, pickup).SendEmailError("ann@example.test", ReportType.DailyFaxUsage);

            string mail = File.ReadAllText(Directory.GetFiles(pickup).Single());
            Assert.Contains("ann@example.test", mail);
            Assert.Contains("Report scheduler error", mail);
            Directory.Delete(pickup, true);
        }

        [Fact]
        public void ReportWithNoFrequencyAndAPastStartLeavesTheSchedulerAnswering()
        {
            var report = new ScheduledReport { UserID = Guid.NewGuid(), ReportType = ReportType.DailyFaxUsage, DisplayName = "None " + Guid.NewGuid().ToString("N"),
                Scope = new Scope { Type = ScopeType.Today }, Enabled = true, StartDate = DateTime.UtcNow.AddDays(-1), DateCreated = DateTime.Now };
            report.Action = new ScheduledReportEmailAction { EmailTo = "ann@example.test", DateCreated = DateTime.Now };
            var culture = new Culture { CultureID = 1033, UICultureID = 1033, UtcOffset = 0 };

            using (var client = new WCFClient<IUserReportOptions, WindowsClientMessageInspector>(Authentication.Windows))
            {
                Assert.True(client.Client.SaveScheduledReport(culture, report));
                Assert.Equal(report.DisplayName, client.Client.GetScheduledReportByID(culture, report.ID).DisplayName);
                Assert.True(client.Client.DeleteScheduledReport(report.ID));
            }
        }

        [Fact]
        public void DueScheduledReportArrivesAsAMailWithTheReport()
        {
            string name = "Daily " + Guid.NewGuid().ToString("N");
            var report = new ScheduledReport { UserID = Guid.NewGuid(), ReportType = ReportType.DailyFaxUsage, DisplayName = name, ExportFormat = ReportExportFormat.PDF,
                Scope = new Scope { Type = ScopeType.Today }, Enabled = true, Frequency = SchedulingFramework.ScheduleFrequency.Once,
                StartDate = DateTime.UtcNow.AddSeconds(10), DateCreated = DateTime.Now };
            report.Action = new ScheduledReportEmailAction { EmailTo = "ann@example.test", CultureID = 1033, UICultureID = 1033, DateCreated = DateTime.Now };
            var culture = new Culture { CultureID = 1033, UICultureID = 1033, UtcOffset = 0 };

            using (var client = new WCFClient<IUserReportOptions, WindowsClientMessageInspector>(Authentication.Windows))
            {
                Assert.True(client.Client.SaveScheduledReport(culture, report), "the scheduler is told of the new report");
            }

            string inbox = Path.Combine(Root, "in");
            Func<string> mail = () => Directory.GetFiles(inbox).Select(File.ReadAllText).FirstOrDefault(text => text.Contains(name));
            for (int i = 0; i < 120 && mail() == null; i++)
            {
                Thread.Sleep(500);
            }

            using (var client = new WCFClient<IUserReportOptions, WindowsClientMessageInspector>(Authentication.Windows))
            {
                client.Client.DeleteScheduledReport(report.ID);
            }
            Assert.Contains(name + ".pdf", mail());
            Assert.Contains("ann@example.test", mail());
        }
    }
}
