using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Serialization;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.DorneNix.Archiving.ArchiveDB;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.AS.Plugins.Archiver.DataDefination;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Archiving (004, 025, 024): the archiver plug-in of the running attendant takes the envelopes the fax
    /// server drops into archive\DBCache into the archive and reporting databases of the configuration store.
    /// </summary>
    public class ArchivingTests : IClassFixture<InstalledAttendant>
    {
        /// <summary>
        /// The root may end in a backslash; it is trimmed so that Path.Combine does not leave it
        /// inside the joined paths.
        /// </summary>
        private static string Root
        {
            get { return FMDirectory.GetRootDirectory().TrimEnd('\\'); }
        }

        /// <summary>
        /// Opens a fresh connection to the given database file for each query and binds the values
        /// in order to the '?' placeholders. Returns the first column of the first row, or null
        /// when no row matches.
        /// </summary>
        private static object Scalar(string database, string sql, params object[] values)
        {
            using (var connection = new FbConnection(new FireBirdConnectionString("LANDETRO", database, "").ConnectionString))
            using (var command = new FbCommand(sql, connection))
            {
                connection.Open();
                foreach (object value in values)
                {
                    command.Parameters.Add(new FbParameter { Value = value });
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Several items may be concatenated inside the one cached_data root, as the unreadable
        /// envelope below does.
        /// </summary>
        private static string Envelope(string item)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><cached_data>" + item + "</cached_data>";
        }

        [Fact]
        public void DroppedEnvelopesEndUpInTheArchiveAndReportingDatabases()
        {
            string cache = Path.Combine(Root, "archive", "DBCache");
            string archive = Path.Combine(Root, "archive", "FM_ARCHIVING.FDB"), reporting = Path.Combine(Root, "archive", "FM_REPORTING.FDB");
            Guid inFax = Guid.NewGuid(), outFax = Guid.NewGuid(), inSms = Guid.NewGuid(), outSms = Guid.NewGuid();
            // The attachment file is named after inFax in its "N" form, so the wait loop also
            // waits for it to leave the cache. The envelope refers to it by a path relative to the
            // cache folder.
            string tiff = inFax.ToString("N") + ".tif4", bad = Path.Combine(cache, Guid.NewGuid() + ".xml"), unreadable = Path.Combine(cache, Guid.NewGuid() + ".xml");
            // Its length of eight bytes is the ATTACHMENT_SIZE asserted for the archive database
            // below.
            File.WriteAllBytes(Path.Combine(cache, tiff), new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 });
            var envelopes = new Dictionary<string, string>
            {
                { "in_fax", "<fax type=\"fax\" direction=\"in\" version=\"1\"><id>" + inFax + "</id><process_date>14/12/2026 09:15:00</process_date>"
                    + "<status_code>1</status_code><line>2</line><caller_fax_number>0049301234567</caller_fax_number><routed_to>ann@example.test</routed_to>"
                    + "<attachments><x><name>order.tif</name><path>" + tiff + "</path></x></attachments><archive_state/></fax>" },
                { "out_fax", "<fax type=\"fax\" direction=\"out\" version=\"1\"><id>" + outFax + "</id><process_date>14/12/2026 09:20:00</process_date>"
                    + "<status_code>0</status_code><called_number>+12025550143</called_number><caller_email>bob@example.test</caller_email><archive_state/></fax>" },
                { "in_sms", "<sms type=\"sms\" direction=\"in\" version=\"1\"><id>" + inSms + "</id><process_date>14/12/2026 09:25:00</process_date>"
                    + "<status_code>1</status_code><sender>+33612345678</sender><message_text>Hello</message_text><archive_state/></sms>" },
                { "out_sms", "<sms type=\"sms\" direction=\"out\" version=\"1\"><id>" + outSms + "</id><process_date>14/12/2026 09:30:00</process_date>"
                    + "<status_code>1</status_code><recipients>+4930987654</recipients><message_text>Reply</message_text><archive_state/></sms>" },
            };
            foreach (var envelope in envelopes)
            {
                // Every envelope file name carries inFax, so the wait loop and the DoesNotContain
                // check cover all four envelopes, not only the inbound fax.
                File.WriteAllText(Path.Combine(cache, envelope.Key + inFax + ".xml"), Envelope(envelope.Value));
            }
            // Truncated XML; the file must stay in the cache with ".failed" appended to its name.
            File.WriteAllText(bad, "<cached_data><fax type=\"fax\"");
            string sms = "<sms type=\"sms\" direction=\"in\" version=\"1\"><id>{0}</id><process_date>14/12/2026 09:35:00</process_date>"
                + "<status_code>1</status_code><sender>+33612345678</sender><message_text>Kept</message_text><archive_state>{1}</archive_state></sms>";
            // One file holding two sms items: the first has an empty archive_state, the second a
            // section the archiver cannot read. The file as a whole is expected to be kept as
            // failed.
            File.WriteAllText(unreadable, Envelope(string.Format(sms, Guid.NewGuid(), "") + string.Format(sms, Guid.NewGuid(), "<Nowhere metadata=\"true\" data=\"true\"/>")));

            // Polls for up to 300 × 100 ms = 30 s until neither the dashed nor the "N" form of
            // inFax appears in the cache. If time runs out, the assert that follows fails.
            for (int i = 0; i < 300 && Directory.GetFiles(cache).Any(f => f.Contains(inFax.ToString()) || f.Contains(inFax.ToString("N"))); i++)
            {
                Thread.Sleep(100);
            }

            Assert.DoesNotContain(Directory.GetFiles(cache), f => f.Contains(inFax.ToString()) || f.Contains(inFax.ToString("N")));
            Assert.True(File.Exists(bad + ".failed"), "the malformed envelope is kept as failed");
            // The unreadable envelope gets a wait of its own, up to 300 tenths = 30 s, because it
            // can still be pending after the others are gone.
            Assert.True(AttendantTests.WaitFor(() => File.Exists(unreadable + ".failed"), 300), "an envelope with a section it cannot read is kept as failed");
            foreach (string database in new[] { archive, reporting })
            {
                // The values come from the numbers in the envelopes: 0049301234567 gives country
                // 49 and area 30; +12025550143 gives US; +33612345678 gives FR; +4930987654 gives
                // country 49. The expected int is compared with the boxed column value, so the
                // column must come back as Int32.
                Assert.Equal(49, Scalar(database, "SELECT CALLER_COUNTRY_CODE FROM FM_FAXIN WHERE ID = ?", inFax.ToString()));
                Assert.Equal(30, Scalar(database, "SELECT CALLER_AREA_CODE FROM FM_FAXIN WHERE ID = ?", inFax.ToString()));
                Assert.Equal("US", Scalar(database, "SELECT CALLED_REGION_CODE FROM FM_FAXOUT WHERE ID = ?", outFax.ToString()));
                Assert.Equal("FR", Scalar(database, "SELECT SENDER_REGION_CODE FROM FM_SMSIN WHERE ID = ?", inSms.ToString()));
                Assert.Equal(49, Scalar(database, "SELECT RECIPIENT_COUNTRY_CODE FROM FM_SMSOUT WHERE ID = ?", outSms.ToString()));
            }
            // The reporting database keeps the metadata only.
            Assert.Equal(8, Scalar(archive, "SELECT ATTACHMENT_SIZE FROM FM_FAXIN_ATT WHERE FAX_ID = ?", inFax.ToString()));
            // COUNT(*) is compared as a long; a plain 0 would not equal the boxed 64-bit value.
            Assert.Equal(0L, Scalar(reporting, "SELECT COUNT(*) FROM FM_FAXIN_ATT WHERE FAX_ID = ?", inFax.ToString()));
            File.Delete(bad + ".failed");
            File.Delete(unreadable + ".failed");
        }

        /// <summary>
        /// Runs the code on a thread of its own: under Mono an earlier test's WCF call leaves a completed
        /// TransactionScope on its thread, and the stores' Firebird connections enlist when they open.
        /// </summary>
        internal static void OnOwnThread(Action code)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Exceptions are caught here because an unhandled exception on a plain thread
                    // ends the process instead of failing the test.
                    code();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrows on the calling thread with the original stack trace, so xUnit reports
                // the real failure.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        [Fact]
        public void NewFirebirdStoreIsTestedCreatedAndChecked()
        {
            OnOwnThread(() =>
            {
                string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fdb");
                int firebird = (int)EnumDataStoreType.FireBird;
                var setup = new ArchiveDB();

                // The file does not exist yet, so the test fails until CreateDatabase has run.
                Assert.False(setup.TestDatabase(firebird, database, "LANDETRO", "", ""));
                Assert.True(setup.CreateDatabase(firebird, database, "LANDETRO", "", ""));
                Assert.True(setup.TestDatabase(firebird, database, "LANDETRO", "", ""));
                // CheckSchema works on the database this instance last tested; GetLastError
                // supplies the failure message.
                Assert.True(setup.CheckSchema(), setup.GetLastError());
                // A new ArchiveDB that was given no database reports false.
                Assert.False(new ArchiveDB().CheckSchema());
            });
        }

        private static IArchiveConnection NewStore()
        {
            // Each store is a fresh database file, so size checks start from an empty database.
            var connection = new FireBirdConnectionString("LANDETRO", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".fdb"), "");
            Assert.True(FactoryDataConnection.CreateStore(EnumDataStoreType.FireBird, connection.ConnectionString));
            return FactoryDataConnection.GetArchiveStore(connection);
        }

        [Fact]
        public void StoreOverItsSizeLimitCallsBackAndRefusesFaxes()
        {
            OnOwnThread(() =>
            {
                IArchiveConnection store = NewStore();
                var warnings = new List<int[]>();
                var exceeded = new List<int[]>();

                // With a limit of 1, any database is over it. The warning callback fires once on
                // registration, but LimitExceeded only turns true after the exceed callback is
                // registered. Callbacks receive (size, limit).
                store.EnableSizeWarningCallback((size, limit) => warnings.Add(new[] { size, limit }), 1);
                Assert.False(store.LimitExceeded);
                store.EnableSizeExceedCallback((size, limit) => exceeded.Add(new[] { size, limit }), 1);

                Assert.True(store.LimitExceeded);
                Assert.Equal(1, warnings.Single()[1]);
                Assert.Equal(1, exceeded.Single()[1]);
                Assert.True(exceeded.Single()[0] > 1);
                Exception attachmentError;
                // Once the limit is exceeded, InsertFax throws rather than returning false.
                Assert.Throws<DataStoreLimitException>(() => store.InsertFax(new InboundFax { ID = Guid.NewGuid() }, new List<BaseFaxAttachment>(), out attachmentError));
                store.Dispose();
            });
        }

        [Fact]
        public void EnvelopeWrittenByTheXmlStoreIsReadBackByTheArchiver()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var fax = new OutboundFax { ID = Guid.NewGuid(), ProcessedDate = new DateTime(2026, 12, 14, 9, 20, 0), StatusCode = StatusCodeFax.Success,
                CalledNumber = "+12025550143", Line = 3, JobID = 42 };
            var attachment = new OutboundFaxAttachment { Filename = "quote.pdf", AttachmentType = AttachmentType.PDF, Data = new byte[] { 1, 2, 3 } };
            Exception attachmentError;
            using (IDataDestination store = FactoryDataConnection.GetDataDestination(new XMLConnectionString(folder)))
            {
                Assert.True(store.InsertFax(fax, new List<BaseFaxAttachment> { attachment }, out attachmentError));
            }

            // The XML store writes exactly one envelope per fax. The attachment lies beside it
            // under FullPath, relative to the folder.
            string file = Directory.GetFiles(folder, "*.xml").Single();
            Envelope envelope;
            using (var stream = File.OpenRead(file))
            {
                envelope = (Envelope)new XmlSerializer(typeof(Envelope)).Deserialize(stream);
            }

            var back = (OutboundFax)envelope.Sections.Single().Data;
            // Object arrays compare boxed values, so the element types must match: Line as int,
            // JobID as long.
            Assert.Equal(new object[] { fax.ID, fax.ProcessedDate, StatusCodeFax.Success, "+12025550143", 3, 42L },
                new object[] { back.ID, back.ProcessedDate, back.StatusCode, back.CalledNumber, back.Line, back.JobID });
            BaseFaxAttachment listed = envelope.Sections.Single().ReferencedItems.Single();
            Assert.Equal("quote.pdf", listed.Filename);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, listed.FullPath)));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Starts the archiver service stand-in on port 8310 with the account fax/pw, once it listens.
        /// </summary>
        private static Process StartArchiverService(string store)
        {
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MArc.StandIn.Host.exe");
            var info = new ProcessStartInfo("mono", "\"" + host + "\" http://localhost:8310/archiver \"" + store + "\" fax pw")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            Process service = Process.Start(info);
            // It prints its address once it listens.
            Assert.StartsWith("Listening", service.StandardOutput.ReadLine());
            return service;
        }

        [Fact]
        public void FaxIsUploadedToTheArchiverServiceAndRefusedOnceTheServiceRestarted()
        {
            string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var fax = new InboundFax { ID = Guid.NewGuid(), ProcessedDate = DateTime.Now, CallerFaxNumber = "+4930123456", RoutedTo = "ann@example.test" };
            var attachment = new InboundFaxAttachment { Filename = "order.tif", AttachmentType = AttachmentType.TIF4, Data = new byte[] { 0x49, 0x49, 0x2A, 0 } };
            Exception attachmentError;
            // Declared outside the first using block so that the same connection, with its token,
            // is reused against the restarted service.
            IDataDestination archiver;
            using (Process service = StartArchiverService(store))
            {
                try
                {
                    archiver = FactoryDataConnection.GetDataDestination(new LANDETROArchiverConnectionString("fax", "pw", "http://localhost:8310/archiver"));
                    Assert.True(archiver.InsertFax(fax, new List<BaseFaxAttachment> { attachment }, out attachmentError));

                    Assert.Null(attachmentError);
                    // The service stores each upload as one .eml file in the store folder.
                    Assert.Contains("order.tif", File.ReadAllText(Directory.GetFiles(store, "*.eml").Single()));
                    // Credentials are checked when the connection is created, so a wrong password
                    // throws at GetDataDestination.
                    Assert.ThrowsAny<System.ServiceModel.FaultException>(() => FactoryDataConnection.GetDataDestination(new LANDETROArchiverConnectionString("fax", "wrong", "http://localhost:8310/archiver")));
                }
                finally
                {
                    service.Kill();
                    // Waits for the exit so the second instance does not start while this one may
                    // still hold port 8310.
                    service.WaitForExit();
                }
            }

            // The restarted service no longer knows the token it handed out.
            using (Process service = StartArchiverService(store))
            {
                try
                {
                    Assert.Throws<ArchiverUploadException>(() => archiver.InsertFax(fax));
                    // The refused upload writes nothing; the file from the first upload is the
                    // only one.
                    Assert.Single(Directory.GetFiles(store, "*.eml"));
                }
                finally
                {
                    service.Kill();
                }
            }
        }
    }
}
