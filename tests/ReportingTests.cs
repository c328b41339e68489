using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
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
            // The root ends in a backslash; it is trimmed so Path.Combine adds a single separator.
            get { return FMDirectory.GetRootDirectory().TrimEnd('\\'); }
        }

        /// <summary>
        /// The report's lines: a PDF's, a spreadsheet's rows (cells joined by spaces), a CSV, or a zipped one.
        /// </summary>
        private static string Text(byte[] report, ReportExportFormat format)
        {
            if (format == ReportExportFormat.PDF)
            {
                // ISO-8859-1 maps every byte to one character, so the binary PDF decodes without
                // loss and the text operators stay findable.
                string pdf = Encoding.GetEncoding("iso-8859-1").GetString(report);
                // Only lines of the form "(text) Tj T*" are kept. Text only matches where these
                // operators appear as plain bytes in the file.
                return string.Join("\n", Regex.Matches(pdf, @"^\((.*)\) Tj T\*$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            }
            if (format == ReportExportFormat.XLS)
            {
                XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
                // Cells are joined by one space; patterns such as "{0} 4 1 5" rely on that.
                return string.Join("\n", XDocument.Load(new MemoryStream(report)).Descendants(ss + "Row").Select(row => string.Join(" ", row.Elements().Select(cell => cell.Value))));
            }
            Stream csv = new MemoryStream(report);
            if (format == ReportExportFormat.CSV_COMPRESSED)
            {
                var zip = new ZipInputStream(csv);
                // Only the first entry of the zip is read.
                zip.GetNextEntry();
                csv = zip;
            }
            // In .NET, $ in multiline mode matches only before \n, so \r is removed or every
            // line-end anchor would miss.
            return new StreamReader(csv).ReadToEnd().Replace("\r", "");
        }

        /// <summary>
        /// A day of its own, far back, where one user on line 7 sent faxes of 4, 5 and 6 pages (the last failed),
        /// got faxes of 2 and 3 pages and sent two SMS; the pattern ({0}: the user) is a line computed from them.
        /// </summary>
        [Theory]
        [InlineData(ReportType.DailyFaxUsage, ReportExportFormat.PDF, @"^TotalFaxPages +14$")]
        [InlineData(ReportType.FaxLineUsage, ReportExportFormat.PDF, @" 2 +3$")]
        [InlineData(ReportType.DetailedLineUsage, ReportExportFormat.PDF, @"^{0} +2 +3 +5$")]
        [InlineData(ReportType.GraphicalLineUsage, ReportExportFormat.PDF, @"^7 +2 +3 +5$")]
        [InlineData(ReportType.FaxStatus, ReportExportFormat.XLS, @"^{0} 4 1 5$")]
        [InlineData(ReportType.SmsUsage, ReportExportFormat.XLS, @"^{0} 0 2 2$")]
        [InlineData(ReportType.FaxArchive, ReportExportFormat.CSV, @"^Fax,Outbound,.*,{0},\+12025550143,,,7,6,6,6,.*,Failed,$")]
        [InlineData(ReportType.FaxSMSArchive, ReportExportFormat.CSV_COMPRESSED, @"^SMS,Outbound,.*,{0},\+4917000,.*,2,.*,Success,$")]
        public void EachReportKindShowsWhatTheReportingDatabaseHolds(ReportType type, ReportExportFormat format, string pattern)
        {
            ArchivingTests.OnOwnThread(() =>
            {
                var connection = FactoryDataConnection.GetArchiveStore(DorneNixConfiguration.GetReportingConnectionString());
                // A random day among about 7000 after 1980 (some 19 years). The reporting database
                // is shared between runs, so each run most likely has its day to itself.
                DateTime day = new DateTime(1980, 1, 1).AddDays(new Random().Next(7000));
                // A user unique to this run, so the patterns match only rows inserted here.
                string user = "rpt" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.test";
                // Only the 4- and 5-page faxes succeed. TotalFaxPages 14 is those 9 pages plus the
                // 5 received, FaxStatus counts 4 successes and 1 failure in 5, and the failed fax
                // is the 7,6,6,6 archive row.
                foreach (int pages in new[] { 4, 5, 6 })
                {
                    // An offset of a few hours keeps every record inside the chosen day.
                    connection.InsertFax(new OutboundFax { ID = Guid.NewGuid(), ProcessedDate = day.AddHours(pages), StatusCode = pages == 6 ? StatusCodeFax.Failure_Generic : StatusCodeFax.Success,
                        Line = 7, CallerEmail = user, CalledNumber = "+12025550143", TotalPages = pages, PagesTransferred = pages, FaxPages = pages });
                }
                foreach (int pages in new[] { 2, 3 })
                {
                    connection.InsertFax(new InboundFax { ID = Guid.NewGuid(), ProcessedDate = day.AddHours(pages), StatusCode = StatusCodeFax.Success, Line = 7, RoutedTo = user,
                        CallerFaxNumber = "+4930123456", PagesTransferred = pages });
                }
                // The second SMS has TotalMessages 2, the value the compressed archive row
                // expects.
                foreach (int messages in new[] { 1, 2 })
                {
                    connection.InsertSMS(new OutboundSMS { ID = Guid.NewGuid(), ProcessedDate = day.AddHours(messages), StatusCode = StatusCodeSMS.Success, Sender = user,
                        Recipient = "+4917000", MessageText = "Hi", TotalMessages = messages, TotalCharacters = 2 });
                }
                // DateTo is the day's last tick, so the range covers the whole day and nothing of
                // the next.
                var dates = new DateRange { DateFrom = day, DateTo = day.AddDays(1).AddTicks(-1) };

                byte[] report = new GeneratedReport(connection).Generate(Guid.NewGuid(), "Report", type, format, dates, new List<ReportFilter>(), 0);

                // The user is escaped because the dots in the address are regex metacharacters.
                Assert.Matches(new Regex(pattern.Replace("{0}", Regex.Escape(user)), RegexOptions.Multiline), Text(report, format));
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
            // The end is the last tick of its day; for Yesterday the range runs from today-1 at
            // 00:00 to today-1 at 23:59:59.9999999 UTC.
            Assert.Equal(today.AddDays(toDays + 1).AddTicks(-1), range.DateTo);
        }

        [Fact]
        public void MonthScopesAndACustomRangeKeepTheirBounds()
        {
            DateTime today = DateTime.UtcNow.Date;
            var custom = new DateRange { DateFrom = new DateTime(2026, 1, 1), DateTo = new DateTime(2026, 1, 31) };

            Assert.Equal(new DateTime(today.Year, today.Month, 1), Helper.GetScopeDateRange(new Scope { Type = ScopeType.ThisMonth }).DateFrom);
            // Last3Months keeps the day number: from 15 May it starts on 15 February.
            Assert.Equal(today.AddMonths(-3), Helper.GetScopeDateRange(new Scope { Type = ScopeType.Last3Months }).DateFrom);
            // A custom range passes through unchanged.
            Assert.Equal(custom.DateTo, Helper.GetScopeDateRange(new Scope { Type = ScopeType.Custom, DateRange = custom }).DateTo);
        }

        [Fact]
        public void FailedReportMailsTheUserAnError()
        {
            // A pickup directory of its own, so Single finds just this mail.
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
            // No Frequency and a start already past. Save, read back and delete must still answer.
            var report = new ScheduledReport { UserID = Guid.NewGuid(), ReportType = ReportType.DailyFaxUsage, DisplayName = "None " + Guid.NewGuid().ToString("N"),
                Scope = new Scope { Type = ScopeType.Today }, Enabled = true, StartDate = DateTime.UtcNow.AddDays(-1), DateCreated = DateTime.Now };
            report.Action = new ScheduledReportEmailAction { EmailTo = "ann@example.test", DateCreated = DateTime.Now };
            var culture = new Culture { CultureID = 1033, UICultureID = 1033, UtcOffset = 0 };

            using (var client = new WCFClient<IUserReportOptions, WindowsClientMessageInspector>(Authentication.Windows))
            {
                Assert.True(client.Client.SaveScheduledReport(culture, report));
                Assert.Equal(report.DisplayName, client.Client.GetScheduledReportByID(culture, report.ID).DisplayName);
                // Deleted again because the reporting database is shared with later runs.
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
            // Polls at most 120 times at 500 ms, so it waits up to 60 seconds for the mail.
            for (int i = 0; i < 120 && mail() == null; i++)
            {
                Thread.Sleep(500);
            }

            using (var client = new WCFClient<IUserReportOptions, WindowsClientMessageInspector>(Authentication.Windows))
            {
                // Deleted before the asserts, so a missing mail does not leave a due report
                // behind.
                client.Client.DeleteScheduledReport(report.ID);
            }
            // The attachment is named after DisplayName plus .pdf.
            Assert.Contains(name + ".pdf", mail());
            Assert.Contains("ann@example.test", mail());
        }
    }
}
