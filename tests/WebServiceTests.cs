/*
 * Integration tests that drive the fax and SMS web services of an installed, running attendant and
 * check what lands on disk and in the database. Each test gets a fresh user and a raw WCF channel
 * from the constructor; some calls go through the wrapper clients, others straight through the
 * channel. Inbound work is simulated by writing XML message files into queue folders under the
 * root, and the tests then poll the services or the file system until the attendant has processed
 * them. Job files, notices and temporary folders are removed by the tests themselves, so every
 * wait and lookup is keyed to the per-test user or a random number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.COM;
using LANDETRO.DorneNix.WebServiceWrapper;
using LANDETRO.DorneNix.WebServiceWrapper.Models;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Notifications;
using LANDETRO.FM.ML.WSAPI.RetentionManager;
using Xunit;
using WsUser = LANDETRO.FM.ML.WSAPI.FMDataContract.FMUser;

namespace Program.Tests
{
    /// <summary>
    /// The fax and SMS web services of the WSAPI plug-in and its MiddleMan consumers, in the running attendant of
    /// the installed root: the services through 015's client library and a plain channel, the queues through
    /// message files in the MiddleMan stand-in's queue folders.
    /// </summary>
    public class WebServiceTests : IClassFixture<InstalledAttendant>
    {
        private const string FaxUrl = "http://localhost:8301/FMSendReceive";
        private const string SmsUrl = "http://localhost:8302/FMSMSSendReceive";
        private const string Password = "Secret123";
        /// <summary>
        /// Backslashes become forward slashes because the root is joined by plain concatenation
        /// into the Firebird connection string as well as into Path.Combine calls.
        /// </summary>
        private static readonly string Root = FMDirectory.GetRootDirectory().Replace('\\', '/');
        private readonly string mail;
        private readonly WsUser user;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own channel as well as
        /// its own user; the raised receive size lets fax images come back through GetNextFax
        /// without hitting the binding's default limit.
        /// </summary>
        private readonly IFMSendReceive service = new ChannelFactory<IFMSendReceive>(new BasicHttpBinding { MaxReceivedMessageSize = 67108864 }, FaxUrl).CreateChannel();

        /// <summary>
        /// A new user with the web-service permission set, for each test.
        /// </summary>
        public WebServiceTests()
        {
            // The mail address is kept separately because the wrapper clients take mail and
            // password, while the raw channel takes the credential object.
            user = NewUser(out mail);
        }

        private static WsUser NewUser(out string mail)
        {
            // A unique name per call keeps each test's faxes, notices and job files apart, since
            // every lookup below filters by this user's mail.
            string name = "w" + Guid.NewGuid().ToString("N").Substring(0, 12);
            mail = name + "@example.test";
            // The user must exist with the web-service permission set before any call, otherwise
            // the services answer with a user-not-valid result.
            new FMUserManagement().CreateFMUser(new FMUserEx { UserName = name, EmailAddress = mail, DisplayName = "User " + name, Password = Password }, FMPermissionSet.WSAPI);
            // The returned credential is what every raw channel call below passes; its password
            // must match the one the account was created with.
            return new WsUser { Email = mail, Password = Password, ApplicationID = "{a4b545b9-1ca3-4929-add0-072a9912bb10}" };
        }

        [Fact]
        public void FaxToTwoRecipientsBecomesOneJobFileEachAndBadRequestsGetTheirErrors()
        {
            // The wrapper client maps service results onto its own result type, which is why the
            // wrong-password case is checked against an ErrorCode instead of an FMResult.
            Fax fax = new Fax(FaxUrl, LogManager.GetLogger("WebServiceTests"));
            List<UserDetails> recipients = new List<UserDetails> { new UserDetails { FaxNumber = "5550101" }, new UserDetails { FaxNumber = "5550102" } };
            List<FileData> files = new List<FileData> { new FileData { Filename = "a.txt", Data = new byte[] { 65, 66 } } };
            CoverPageDetailsModel cover = new CoverPageDetailsModel { Subject = "Subject", Content = "Cover text" };

            // Only the first request is expected to succeed; the other three each break one rule
            // so that the matching error comes back.
            FaxResult result = fax.SendFax(mail, Password, recipients, files, cover, FaxPriority.Normal, FaxResolution.High, FaxSchedule.Immediate, null);
            FaxResult wrongPassword = fax.SendFax(mail, "Wrong123", recipients, files, cover, FaxPriority.Normal, FaxResolution.High, FaxSchedule.Immediate, null);
            FaxJobID[] ids;
            // An empty recipient list is refused before any job is written, so out ids is not
            // inspected.
            FMResult noRecipients = service.SendFax(user, new UserDetails { Email = mail }, new List<UserDetails>(), new MessageDetails { Attachments = files }, out ids);
            // Here a recipient is present but has no fax number, which yields a different result
            // from the empty list above.
            FMResult noNumber = service.SendFax(user, new UserDetails { Email = mail }, new List<UserDetails> { new UserDetails() }, new MessageDetails { Attachments = files }, out ids);

            Assert.True(result.Success, result.ErrorString);
            // One job ID per recipient, in the order the recipients were given.
            Assert.Equal(new[] { "5550101", "5550102" }, result.FaxJobIds.Select(j => j.Recipient));
            foreach (FaxJobID id in result.FaxJobIds)
            {
                // Each accepted recipient produces its own job file, named after that job's
                // FaxUID, in the outgoing folder.
                string job = Path.Combine(Root, "wsapi/out", id.FaxUID + ".wsxml");
                XElement data = XElement.Load(job);
                // The file is deleted right after loading and before the asserts, so a failing
                // assertion still leaves no job behind for later tests.
                File.Delete(job);
                Assert.Equal(mail, (string)data.Element("sender").Element("emailaddress"));
                Assert.Equal(id.FaxUID.ToString(), (string)data.Element("fields").Element("uid"));
                // The fax number is matched as text anywhere in the job, so its exact position
                // within the XML is not checked.
                Assert.Contains("<faxnumber>" + id.Recipient + "</faxnumber>", data.ToString());
            }
            Assert.Equal(ErrorCode.UserNotValid, wrongPassword.Error);
            Assert.Equal(FMResult.NoRecipients, noRecipients);
            Assert.Equal(FMResult.NoFaxNumber, noNumber);
        }

        [Fact]
        public void SmsBecomesAJobFileWithItsTextAndAnEmptyOneIsRefused()
        {
            SMS sms = new SMS(SmsUrl, LogManager.GetLogger("WebServiceTests"));
            // A random seven-digit suffix, for example 5551234567, makes the number unique, so the
            // job file can be picked out from any other files in the shared folder.
            string number = "555" + new Random().Next(1000000, 9999999);

            Result result = sms.SendSMS(mail, Password, new[] { number }, "Hello there");
            Result empty = sms.SendSMS(mail, Password, new[] { number }, "");

            Assert.True(result.Success, result.ErrorString);
            // Single fails if no job file or more than one carries this number, which proves
            // exactly one job was written for the SMS.
            string job = Directory.GetFiles(Path.Combine(Root, "wsapi/out"), "*.wsxml").Single(f => File.ReadAllText(f).Contains("<smsnumber>" + number + "<"));
            XElement data = XElement.Load(job);
            File.Delete(job);
            Assert.Equal(mail, (string)data.Element("sender").Element("emailaddress"));
            // The job does not carry the text inline; the bodyfile element holds the path of a
            // separate file that contains it.
            Assert.Equal("Hello there", File.ReadAllText((string)data.Element("fields").Element("bodyfile")));
            Assert.Equal(ErrorCode.NoSMSBody, empty.Error);
        }

        [Fact]
        public void SmsGetsANewJobFileBesideTheJobFilesOfAnEarlierRun()
        {
            // Only names 0 to 99 that are not already taken are filled, so existing files are
            // never overwritten and only files made here are deleted afterwards.
            string[] earlier = Enumerable.Range(0, 100).Select(i => Path.Combine(Root, "wsapi/out", i + ".wsxml")).Where(f => !File.Exists(f)).ToArray();
            foreach (string file in earlier)
            {
                // Minimal placeholder jobs occupy those names, so the service has to pick a file
                // name that avoids all of them for the new job.
                File.WriteAllText(file, "<dornenixdata/>");
            }

            string number = "555" + new Random().Next(1000000, 9999999);
            Result result = new SMS(SmsUrl, LogManager.GetLogger("WebServiceTests")).SendSMS(mail, Password, new[] { number }, "After a restart");

            // The placeholders are removed before the assert, so they are cleaned up even when the
            // send failed.
            foreach (string file in earlier)
            {
                File.Delete(file);
            }
            Assert.True(result.Success, result.ErrorString);
            File.Delete(Directory.GetFiles(Path.Combine(Root, "wsapi/out"), "*.wsxml").Single(f => File.ReadAllText(f).Contains("<smsnumber>" + number + "<")));
        }

        [Fact]
        public void StatusOfTheMonitorQueueIsTheSendingStatusOfTheJob()
        {
            FaxJobID[] ids;
            Assert.Equal(FMResult.Success, service.SendFax(user, new UserDetails { Email = mail }, new List<UserDetails> { new UserDetails { FaxNumber = "5550103" } },
                new MessageDetails { Attachments = new List<FileData> { new FileData { Filename = "a.txt", Data = new byte[] { 65 } } } }, out ids));
            // Only the job ID is needed; the job file is removed at once so it does not linger in
            // the outgoing folder.
            File.Delete(Path.Combine(Root, "wsapi/out", ids[0].FaxUID + ".wsxml"));

            // The status message is keyed by the job's UID, so the service can tie it back to the
            // fax sent above.
            Enqueue("fmwsapimom0", "uid", ids[0].FaxUID.ToString(), "status", 8, "pages", 3, "currentpage", 2, "remoteid", "+15550199");

            FaxSendingStatus status = null;
            // Polling is needed because the queue is read asynchronously; the condition also
            // requires status to be set before its Status is read.
            WaitFor(() => service.GetSendingFaxStatusUpdates(user, ids[0].FaxUID, out status) == FMResult.Success && status.Status == SendingStatus.Sending);
            Assert.Equal(new[] { 2, 3 }, new[] { status.CurrentTransmissionPage, status.TotalPages });
            Assert.Equal("+15550199", status.RemoteID);
            // Another user does not see the job.
            FaxSendingStatus seen;
            // A second, freshly created user asks for the same UID; the service answers with
            // DBError and leaves the out status null.
            Assert.Equal(FMResult.DBError, service.GetSendingFaxStatusUpdates(NewUser(out _), ids[0].FaxUID, out seen));
            Assert.Null(seen);
        }

        [Fact]
        public void ReceivedFaxIsListedFetchedByCriteriaAndDeleted()
        {
            byte[] image;
            EnqueueFax(DateTime.Now, out image);

            ReceivedFaxDetails[] faxes = null;
            // Waiting for exactly one unread fax works because the user is new and only this fax
            // was queued for them.
            WaitFor(() => service.CheckForUnreadFaxes(user, out faxes) == FMResult.Success && faxes.Length == 1);
            ReceivedFaxDetails byOtherDtmf, byDtmf, next;
            FileData otherData, byDtmfData, nextData;
            // Criteria that no fax matches give NoFaxFound and a null out detail rather than an
            // error.
            Assert.Equal(FMResult.NoFaxFound, service.GetNextFaxByCriteria(user, SearchCriteria.DTMF, "999", out byOtherDtmf, out otherData));
            Assert.Equal(FMResult.Success, service.GetNextFaxByCriteria(user, SearchCriteria.DTMF, "201", out byDtmf, out byDtmfData));
            // The fax returned by the DTMF lookup is still returned by GetNextFax, which the UID
            // check below confirms.
            Assert.Equal(FMResult.Success, service.GetNextFax(user, out next, out nextData));
            Assert.Equal(FMResult.Success, service.DeleteFax(user, next.FaxUID));

            Assert.Equal(new object[] { 2, "+15550100", "201", FaxResolution.High }, new object[] { faxes[0].NosPages, faxes[0].RemoteID, faxes[0].DTMF_DID, faxes[0].Resolution });
            Assert.Null(byOtherDtmf);
            Assert.Equal(faxes[0].FaxUID, byDtmf.FaxUID);
            Assert.Equal(image, byDtmfData.Data);
            Assert.Equal(faxes[0].FaxUID, next.FaxUID);
            Assert.Equal(image, nextData.Data);
            // After DeleteFax nothing is left for this user, so the same call now reports
            // NoFaxFound.
            Assert.Equal(FMResult.NoFaxFound, service.GetNextFax(user, out next, out nextData));
            // A wrong password is rejected with UserNotValid before any fax lookup takes place.
            Assert.Equal(FMResult.UserNotValid, service.CheckForUnreadFaxes(new WsUser { Email = mail, Password = "Wrong123" }, out faxes));
        }

        [Fact]
        public void AddedUserIsStoredAndDeletingItMovesItsFaxesToRetention()
        {
            // A command message with ID 1 naming the user's mail; the wait then expects the user's
            // row to appear in WSAPI_USERS.
            Enqueue("fmwsapimm1", "commandid", 1, "recipients", mail);
            WaitFor(() => UserStored(mail));
            byte[] image;
            string file = EnqueueFax(DateTime.Now, out image);
            ReceivedFaxDetails[] faxes = null;
            // The fax must be stored for the user before the second command runs, or there would
            // be nothing to move.
            WaitFor(() => service.CheckForUnreadFaxes(user, out faxes) == FMResult.Success && faxes.Length == 1);

            Enqueue("fmwsapimm2", "commandid", 2, "recipients", mail);

            // The moved image keeps its file name, and a metadata .xml with the same base name is
            // expected beside it.
            string kept = Path.Combine(Root, "WSAPI/Retention/DeletedUser", Path.GetFileName(file));
            WaitFor(() => File.Exists(kept) && File.Exists(Path.ChangeExtension(kept, ".xml")));
            Assert.False(UserStored(mail));
            Assert.Equal(image, File.ReadAllBytes(kept));
            // The image is moved, not copied, since the original temp file is gone.
            Assert.False(File.Exists(file));
            File.Delete(kept);
            File.Delete(Path.ChangeExtension(kept, ".xml"));
        }

        [Fact]
        public void FaxMessageThatCannotBeStoredGoesToTheRecoveryQueue()
        {
            // The fax file path points to a temp file that is never created, so storing the fax
            // cannot succeed.
            string id = Enqueue("fmwsapimm3", "commandid", 0, "faxfilename", Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid() + ".tif"),
                "receivedtime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "recipients", mail, "pages", 1);

            // A failed message reappears in the recovery folder under its own message name, which
            // is why Enqueue returns that name.
            string recovered = Path.Combine(Root, "wsapi/fmwsapimm_recovery", id + ".xml");
            WaitFor(() => File.Exists(recovered));
            File.Delete(recovered);
            ReceivedFaxDetails[] faxes;
            Assert.Equal(FMResult.Success, service.CheckForUnreadFaxes(user, out faxes));
            // Nothing was stored for the user, so the unread list is empty, not an error.
            Assert.Empty(faxes);
        }

        [Fact]
        public void FaxMessageWithoutACommandIsStoredAsAFax()
        {
            string file = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid() + ".tif");
            File.WriteAllBytes(file, new byte[] { 1, 2 });
            // The message has no commandid element at all, and the consumer still treats it as a
            // received fax.
            Enqueue("fmwsapimm4", "faxfilename", file, "receivedtime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "recipients", mail, "pages", 1);

            ReceivedFaxDetails[] faxes = null;
            WaitFor(() => service.CheckForUnreadFaxes(user, out faxes) == FMResult.Success && faxes.Length == 1);
            // The delete also cleans up, so the stored fax does not outlive the test.
            Assert.Equal(FMResult.Success, service.DeleteFax(user, faxes[0].FaxUID));
        }

        [Fact]
        public void RetentionKeepsAFaxThatItCannotCopyAway()
        {
            byte[] image;
            // Received 40 days ago, which is past the 30-day retention period that StartRetention
            // sets.
            string file = EnqueueFax(DateTime.Now.AddDays(-40), out image);
            ReceivedFaxDetails[] faxes = null;
            WaitFor(() => service.CheckForUnreadFaxes(user, out faxes) == FMResult.Success && faxes.Length == 1);
            string notices = Path.Combine(Root, "out/administration");
            string[] before = Directory.GetFiles(notices);
            string folder = Path.Combine(Path.GetTempPath(), "retention-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            // A file with the same name already sits in the target folder, so the fax cannot be
            // placed there.
            File.WriteAllText(Path.Combine(folder, Path.GetFileName(file)), "another fax");

            Retention retention = StartRetention(folder);
            // Only notices created after the snapshot that mention this user's mail count; the
            // mail is matched in lower case, as the notices are expected to contain it.
            Func<string[]> mine = () => Directory.GetFiles(notices).Except(before).Where(f => File.ReadAllText(f).Contains(mail.ToLowerInvariant())).ToArray();
            try
            {
                // The warning, then the run that tries to move the fax away.
                WaitFor(() => mine().Length >= 2);
            }
            finally
            {
                // Stopping in finally keeps the one-second timer from running on into other tests
                // even when the wait fails.
                retention.Stop();
            }

            Array.ForEach(mine(), File.Delete);
            // The file that was already there is left untouched.
            Assert.Equal("another fax", File.ReadAllText(Path.Combine(folder, Path.GetFileName(file))));
            Assert.Equal(FMResult.Success, service.CheckForUnreadFaxes(user, out faxes));
            // The fax that could not be moved is still stored for the user.
            Assert.Single(faxes);
            service.DeleteFax(user, faxes[0].FaxUID);
        }

        [Fact]
        public void RetentionWarnsOfAnExpiringFaxAndThenMovesItAway()
        {
            byte[] image;
            string file = EnqueueFax(DateTime.Now.AddDays(-40), out image);
            ReceivedFaxDetails[] faxes = null;
            WaitFor(() => service.CheckForUnreadFaxes(user, out faxes) == FMResult.Success && faxes.Length == 1);
            string notices = Path.Combine(Root, "out/administration");
            string[] before = Directory.GetFiles(notices);
            string folder = Path.Combine(Path.GetTempPath(), "retention-" + Guid.NewGuid());

            Retention retention = StartRetention(folder);
            try
            {
                // The moved image appearing in the target folder is the sign that the retention
                // run has finished.
                WaitFor(() => File.Exists(Path.Combine(folder, Path.GetFileName(file))));
            }
            finally
            {
                retention.Stop();
            }

            string[] mine = Directory.GetFiles(notices).Except(before).Where(f => File.ReadAllText(f).Contains(mail.ToLowerInvariant())).ToArray();
            string[] written = mine.Select(File.ReadAllText).ToArray();
            Array.ForEach(mine, File.Delete);
            // Exactly two new notices for this user are expected, the warning and the notice of
            // the move.
            Assert.Equal(2, written.Length);
            // At least one notice mentions 30, the retention period in days that StartRetention
            // passes in.
            Assert.Contains(written, t => t.Contains("30"));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(file))));
            // The fax's metadata is written beside the image as an .xml with the same base name.
            Assert.True(File.Exists(Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + ".xml")));
            Assert.Equal(FMResult.Success, service.CheckForUnreadFaxes(user, out faxes));
            // Once moved, the fax no longer shows up as unread for the user.
            Assert.Empty(faxes);
        }

        /// <summary>
        /// Starts the plug-in's retention (30 days, warned 5 days before) with its daily timer at a second.
        /// </summary>
        private static Retention StartRetention(string folder)
        {
            NotificationEngine notifications = new NotificationEngine();
            // The notification engine must be initialised before the retention that sends notices
            // through it.
            Assert.True(notifications.Init());
            RetentionEverySecond retention = new RetentionEverySecond(notifications, folder);
            // One Firebird engine instance is passed for both engine parameters of Init.
            LANDETRO.FM.ML.WSAPI.DBEngine.FB.DBEngine engine = new LANDETRO.FM.ML.WSAPI.DBEngine.FB.DBEngine();
            // Arguments are the retention period of 30 days and the warning lead time of 5 days.
            Assert.True(retention.Init(engine, engine, new TimeSpan(30, 0, 0, 0), new TimeSpan(5, 0, 0, 0)));
            Assert.True(retention.Start());
            return retention;
        }

        /// <summary>
        /// 001's retention, its timer firing every second instead of every day.
        /// </summary>
        private class RetentionEverySecond : Retention
        {
            public RetentionEverySecond(NotificationEngine notifications, string folder) : base(notifications, folder)
            {
                // Set in the constructor, after the base constructor has run and before Init and
                // Start are called.
                PERIODICTIMERELAPSE = TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// Puts a fax for the test's user (2 pages, high resolution, DTMF 201) into the first receive queue, its
        /// image a new file of random bytes; returns the image's path.
        /// </summary>
        private string EnqueueFax(DateTime received, out byte[] image)
        {
            // Sixteen bytes from a new GUID give each fax a distinct image, so the image returned
            // later can be told apart from any other.
            image = Guid.NewGuid().ToByteArray();
            string file = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid() + ".tif");
            File.WriteAllBytes(file, image);
            // Int values such as pages 2 and highres 1 are marked as ints by Enqueue; the date
            // uses the same text format as the other tests.
            Enqueue("fmwsapimm0", "commandid", 0, "faxfilename", file, "receivedtime", received.ToString("yyyy-MM-dd HH:mm:ss"), "recipients", mail,
                "pages", 2, "highres", 1, "remoteid", "+15550100", "dtmf", "201");
            return file;
        }

        /// <summary>
        /// Writes a message (name/value pairs; int values typed) as the fax server puts one into a queue folder:
        /// under another name first, then renamed to its .xml name. Returns the message's name.
        /// </summary>
        private static string Enqueue(string queue, params object[] properties)
        {
            XElement message = new XElement("message");
            for (int i = 0; i < properties.Length; i += 2)
            {
                // Pairs are read two at a time, so an odd count would fail on the index i + 1; for
                // example, ("pages", 2) becomes a pages element with type="int" and the text 2,
                // while for non-int values the null attribute is simply ignored by XElement.
                message.Add(new XElement((string)properties[i], properties[i + 1] is int ? new XAttribute("type", "int") : null, properties[i + 1]));
            }
            string name = Guid.NewGuid().ToString("N");
            string file = Path.Combine(Root, "wsapi", queue, name);
            // The .xml name appears only through the rename, after the content has been fully
            // written, so anything watching for .xml files never reads a partial message.
            message.Save(file + ".tmp");
            File.Move(file + ".tmp", file + ".xml");
            return name;
        }

        /// <summary>
        /// Whether WSAPI_USERS holds the user (not pooled, so the test process keeps no attachment open).
        /// </summary>
        private static bool UserStored(string name)
        {
            // ServerType=1 selects Firebird's embedded server, loaded from the client library in
            // the root.
            using (FbConnection connection = new FbConnection("User=SYSDBA;Database=" + Root + "WSAPI/WSAPI.fdb;ServerType=1;ClientLibrary=" + Root + "fbembed.dll;Pooling=false;Enlist=false"))
            using (FbCommand command = new FbCommand("SELECT COUNT(*) FROM WSAPI_USERS WHERE USERNAME = @name", connection))
            {
                connection.Open();
                // The name is compared in lower case, so the check only matches if usernames are
                // stored in lower case.
                command.Parameters.AddWithValue("@name", name.ToLowerInvariant());
                // The check requires exactly one row, so a duplicate row would also count as not
                // stored.
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // The polling itself is done by the shared helper with a fixed limit; a condition that
            // never becomes true fails the test here.
            Assert.True(AttendantTests.WaitFor(condition, 300));
        }
    }
}
