using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANDETRO.DorneNix.ArchiveViewer;
using LANDETRO.DorneNix.ArchiveViewer.DBConnection;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Common;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The archive viewer (008 over 031) on the root's Firebird archive, as its forms call it.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// The names given here are the column names read back from the tables, e.g. "Date" in
        /// SubjectAndDateFiltersNarrowTheList.
        /// </summary>
        private static readonly Dictionary<FMArchiveColumnHeaders, string> Headers = new Dictionary<FMArchiveColumnHeaders, string>
        {
            { FMArchiveColumnHeaders.ID, "Id" }, { FMArchiveColumnHeaders.Date, "Date" }, { FMArchiveColumnHeaders.SenderName, "Sender Name" },
            { FMArchiveColumnHeaders.RecipientName, "Routed To" }, { FMArchiveColumnHeaders.Subject, "Subject" }, { FMArchiveColumnHeaders.TotalPages, "Pages" },
            { FMArchiveColumnHeaders.Result, "Result" }, { FMArchiveColumnHeaders.Direction, "Direction" }, { FMArchiveColumnHeaders.Info, "Information" },
        };

        /// <summary>
        /// Two outbound faxes archived as the archiver plug-in does (archive and reporting database), in March
        /// and June; the first with its PDF.
        /// </summary>
        private static Guid[] Archive(string subject)
        {
            // Each id serves both a fax and its attachment.
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            Exception error;
            // The error out parameter is never checked, here or after InsertFax.
            using (var store = FactoryDataConnection.GetFBDuelConnector(DorneNixConfiguration.GetFirebirdMetaConnection(),
                DorneNixConfiguration.GetArchiveConnections().Single(), out error))
            {
                for (int i = 0; i < 2; i++)
                {
                    // The month is 3 + 3 * i, so i = 0 gives March 10 and i = 1 gives June 10.
                    var fax = new OutboundFax { ID = ids[i], ProcessedDate = new DateTime(2026, 3 + 3 * i, 10), Subject = subject, StatusCode = StatusCodeFax.Success,
                        CallerEmail = "bob@example.test", CalledNumber = "+12025550143", CalledName = "Carol" };
                    var pdf = new OutboundFaxAttachment { ID = ids[i], Filename = "invoice.pdf", AttachmentType = AttachmentType.PDF, Data = new byte[] { 0x25, 0x50, 0x44, 0x46 } };
                    store.InsertFax(fax, new List<BaseFaxAttachment> { pdf }, out error);
                }
            }
            return ids;
        }

        [Fact]
        public void SubjectAndDateFiltersNarrowTheList()
        {
            ArchivingTests.OnOwnThread(() =>
            {
                string subject = "Invoice " + Guid.NewGuid().ToString("N");
                Archive(subject);
                IArchiveConnection archive = FMConfigurationManager.GetArchiveConnection();

                // The subject is passed lower-cased and both faxes are still found, so the subject
                // filter ignores case.
                DataTable bySubject = archive.GetOutboundRecords(Headers, new Dictionary<FilterType, object> { { FilterType.Subject, subject.ToLowerInvariant() } });
                // DateTo at noon on June 1 keeps the March 10 fax and drops the June 10 one.
                DataTable byDate = archive.GetOutboundRecords(Headers, new Dictionary<FilterType, object>
                {
                    { FilterType.Subject, subject }, { FilterType.DateTo, new DateTime(2026, 6, 1, 12, 0, 0) }
                });

                Assert.Equal(2, bySubject.Rows.Count);
                Assert.Equal(new DateTime(2026, 3, 10), (DateTime)byDate.Rows.Cast<DataRow>().Single()["Date"]);
                // Both faxes are outbound, so the inbound list for the same subject must be empty.
                Assert.Empty(archive.GetInboundRecords(Headers, new Dictionary<FilterType, object> { { FilterType.Subject, subject } }).Rows);
            });
        }

        [Fact]
        public void ResentFaxLeavesAJobForTheWebService()
        {
            ArchivingTests.OnOwnThread(() =>
            {
                string subject = "Resend " + Guid.NewGuid().ToString("N");
                Guid id = Archive(subject)[0];
                IArchiveConnection archive = FMConfigurationManager.GetArchiveConnection();
                string image;
                Assert.True(archive.GetFaxImage(id.ToString(), FaxDirection.Out, out image));
                OutboundFaxDetails fax = archive.GetOutboundRecord(id.ToString());
                string pickup = FMConfigurationManager.GetResendPickupFilder();
                // Taking the files before the resend makes the new job the only added file; Single
                // fails if the resend writes none or more than one.
                string[] before = Directory.GetFiles(pickup, "*.wsxml");

                // DetailsForm.ResendFax hands the fax and its image to FaxPreview.
                MethodInfo resend = typeof(MainForm).Assembly.GetType("LANDETRO.DorneNix.ArchiveViewer.FaxPreview").GetMethod("ResendFax");
                Assert.True((bool)resend.Invoke(null, new object[] { fax, image, pickup }));

                string job = Directory.GetFiles(pickup, "*.wsxml").Except(before).Single();
                string text = File.ReadAllText(job);
                // The job is deleted before the asserts, so it does not stay in the pickup folder
                // when an assert fails.
                File.Delete(job);
                Assert.Contains(subject, text);
                Assert.Contains("+12025550143", text);
            });
        }

        [Fact]
        public void MainWindowListsTheArchivedFaxes()
        {
            ArchivingTests.OnOwnThread(() =>
            {
                string subject = "Window " + Guid.NewGuid().ToString("N");
                Archive(subject);
                using (var form = new MainForm())
                {
                    form.Show();
                    // A private field is read by name, which breaks at run time if the designer
                    // renames the grid.
                    var grid = (DataGridView)typeof(MainForm).GetField("dataGridViewMain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Func<bool> listed = () => grid.Rows.Cast<DataGridViewRow>().Any(row => row.Cells.Cast<DataGridViewCell>().Any(cell => subject.Equals(cell.Value)));
                    // The list is read in the background and bound on the window's thread.
                    for (int i = 0; i < 200 && !listed(); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }

                    Assert.True(listed());
                }
            });
        }
    }
}
