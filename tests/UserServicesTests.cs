/*
 * Calls the user services through WCF clients of the attendant's published entries, each call
 * opening and disposing a client of its own through Call. The tests store and read back user
 * settings, custom and scheduled reports, personal and shared contacts and mailbox contacts,
 * keying everything with fresh guids so data left by other runs stays apart. The mailbox tests
 * first write mailbox and public folder files into a store folder on disk, which the mailbox calls
 * then read.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Exchange.COM;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.AddressBook;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.WCF.User.ServiceObjects;
using Xunit;
using IServiceAddressBook = LANDETRO.DorneNix.WCF.User.ServiceObjects.IAddressBook;

namespace Program.Tests
{
    /// <summary>
    /// The user's services (012) as their clients reach them: through WCF clients of the entries the
    /// running attendant publishes, over usrmng.fdb and the Exchange stand-in.
    /// </summary>
    public class UserServicesTests : IClassFixture<InstalledAttendant>
    {
        private static readonly Culture Culture = new Culture { CultureID = 1033, UICultureID = 1033, UtcOffset = 120 };

        /// <summary>
        /// Opens a Windows-authenticated client for contract T, makes one call on it, and disposes
        /// the client before returning the result.
        /// </summary>
        private static TResult Call<T, TResult>(Func<T, TResult> call) where T : class
        {
            using (var client = new WCFClient<T, WindowsClientMessageInspector>(Authentication.Windows))
            {
                return call(client.Client);
            }
        }

        private static Contact NewContact(string first)
        {
            // One business fax and one mail address, the latter made from the lowercased first
            // name.
            var contact = new Contact { FirstName = first, LastName = "Berg", Company = "ACME", MobileNumber = "+4917000" };
            contact.FaxNumbers[FaxTypes.BusinessFax] = "+49302222";
            contact.Email.Add(first.ToLowerInvariant() + "@acme.test");
            return contact;
        }

        [Fact]
        public void SavedUserSettingsComeBack()
        {
            // A fresh id, so nothing was saved for this user before.
            string user = Guid.NewGuid().ToString();
            var settings = new UserSettings { ObjectId = user, Language = "german", Resolution = FaxResolution.High, BillingCode = "B-7", UseCoverpage = true };

            Assert.True(Call((IUserSettings s) => s.SaveUserSettings(Culture, settings)));
            UserSettings back = Call((IUserSettings s) => s.GetUserSettings(Culture, user));

            // Four fields compared in one assert as object arrays.
            Assert.Equal(new object[] { "german", FaxResolution.High, "B-7", true }, new object[] { back.Language, back.Resolution, back.BillingCode, back.UseCoverpage });
        }

        [Fact]
        public void CustomReportsAreCreatedListedUpdatedCountedAndDeleted()
        {
            Guid user = Guid.NewGuid();
            // The filter is tied to the report's ID, which exists before the first save.
            var report = new CustomReport { UserID = user, ReportType = ReportType.FaxUsage, DisplayName = "Fax " + user, Scope = new Scope { Type = ScopeType.ThisMonth } };
            report.Filters.Add(new ReportFilter { ReportID = report.ID, FilterType = 2, FilterValue = "line1" });

            Assert.True(Call((IUserReportOptions r) => r.SaveCustomReport(report)));
            report.DisplayName += " renamed";
            // Saving the same ID again updates it; Single below proves there is one report, not
            // two.
            Assert.True(Call((IUserReportOptions r) => r.SaveCustomReport(report)));
            CustomReport listed = Call((IUserReportOptions r) => r.GetAllUserCustomReports(Culture, user)).Single();
            Assert.Equal(report.DisplayName, listed.DisplayName);
            Assert.Equal("line1", listed.Filters.Single().FilterValue);
            // Custom counts the user's custom reports: 1 now, 0 after deletion.
            Assert.Equal(1, Call((IUserReportOptions r) => r.GetReportsCount(user)).Custom);

            Assert.True(Call((IUserReportOptions r) => r.DeleteCustomReport(report.ID)));
            Assert.Equal(0, Call((IUserReportOptions r) => r.GetReportsCount(user)).Custom);
        }

        [Fact]
        public void ReportNameTakenByAnotherReportIsRefused()
        {
            // The name is made unique per run; the two reports differ in user and type, so the
            // name check spans both.
            string name = "Taken " + Guid.NewGuid();
            var first = new CustomReport { UserID = Guid.NewGuid(), ReportType = ReportType.FaxUsage, DisplayName = name, Scope = new Scope() };
            var second = new CustomReport { UserID = Guid.NewGuid(), ReportType = ReportType.SmsUsage, DisplayName = name, Scope = new Scope() };
            Assert.True(Call((IUserReportOptions r) => r.SaveCustomReport(first)));

            // The refusal arrives as a typed fault carrying DuplicateReportNameException.
            Assert.Throws<FaultException<DuplicateReportNameException>>(() => Call((IUserReportOptions r) => r.SaveCustomReport(second)));
            // Saving a report again under its own name is no duplicate.
            Assert.True(Call((IUserReportOptions r) => r.SaveCustomReport(first)));
            // Removes the report so its name is free again; the result is not checked.
            Call((IUserReportOptions r) => r.DeleteCustomReport(first.ID));
        }

        [Fact]
        public void ScheduledReportIsStoredWithItsMailAction()
        {
            Guid user = Guid.NewGuid();
            var report = new ScheduledReport { UserID = user, ReportType = ReportType.DailyFaxUsage, DisplayName = "Daily " + user, Scope = new Scope { Type = ScopeType.Yesterday },
                Enabled = true, Frequency = SchedulingFramework.ScheduleFrequency.Daily, StartDate = DateTime.UtcNow.AddDays(1), DateCreated = DateTime.Now };
            // Two addresses separated by ';' give two recipients.
            report.Action = new ScheduledReportEmailAction { EmailTo = "a@x.test;b@x.test", DateCreated = DateTime.Now };

            // The report scheduler is told of the new run.
            Assert.True(Call((IUserReportOptions r) => r.SaveScheduledReport(Culture, report)));
            ScheduledReport back = Call((IUserReportOptions r) => r.GetScheduledReportByID(Culture, report.ID));

            Assert.Equal(report.DisplayName, back.DisplayName);
            Assert.Equal(2, back.Action.TotalRecipients);
            Call((IUserReportOptions r) => r.DeleteScheduledReport(report.ID));
        }

        [Fact]
        public void PersonalContactsBelongToTheirUser()
        {
            string user = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            Assert.True(Call((IServiceAddressBook b) => b.AddPersonalAddressBookContact(user, NewContact("Joachim"))));

            Contact added = Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(user)).Single();
            // The other user sees none of this user's contacts.
            Assert.Empty(Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(other)));
            added.Company = "NewCo";
            Assert.True(Call((IServiceAddressBook b) => b.UpdatePersonalAddressBookContact(user, added)));
            Assert.Equal("NewCo", Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(user)).Single().Company);
            // Search is the address book's own (011), not the service's.
            string connection = DorneNixConfiguration.GetUserManagementConnection().ConnectionString;
            // A fragment of the first name finds the contact, whose FullName joins first and last
            // name with a space.
            Assert.Equal("Joachim Berg", FactoryAddressBook.GetPersonalAddressBook(connection, user).Search("oach").Single().FullName);

            // Another user's update and delete change nothing.
            added.Company = "OtherCo";
            // These results are not checked; the asserts after them show nothing changed.
            Call((IServiceAddressBook b) => b.UpdatePersonalAddressBookContact(other, added));
            Assert.Equal("NewCo", Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(user)).Single().Company);
            Call((IServiceAddressBook b) => b.DeletePersonalAddressBookContact(other, added.Id));
            Assert.Single(Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(user)));
            Assert.True(Call((IServiceAddressBook b) => b.DeletePersonalAddressBookContact(user, added.Id)));
            Assert.Empty(Call((IServiceAddressBook b) => b.GetPersonalAddressBookContacts(user)));
        }

        [Fact]
        public void SharedContactsAreSeenByEveryoneAndOwnedByTheirCreator()
        {
            string user = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            // A unique first name, since every user sees all shared contacts, including those from
            // other runs.
            string first = "Sara" + Guid.NewGuid().ToString("N");
            Assert.True(Call((IServiceAddressBook b) => b.AddSharedAddressBookContact(user, NewContact(first))));

            // The creator sees itself as owner; any other user does not.
            Assert.True(Call((IServiceAddressBook b) => b.GetSharedAddressBookContacts(user)).Single(c => c.FirstName == first).Owner);
            Contact seen = Call((IServiceAddressBook b) => b.GetSharedAddressBookContacts(other)).Single(c => c.FirstName == first);
            Assert.False(seen.Owner);

            Assert.True(Call((IServiceAddressBook b) => b.DeleteSharedAddressBookContact(user, seen.Id)));
            Assert.DoesNotContain(Call((IServiceAddressBook b) => b.GetSharedAddressBookContacts(other)), c => c.FirstName == first);
        }

        /// <summary>
        /// A mailbox of the Exchange stand-in's store (EWS_STANDIN_STORE, else ews-standin in the temp folder).
        /// </summary>
        private static string NewMailbox(XElement publicFolders = null)
        {
            // Each mailbox gets a new host name, so its folder holds nothing from other tests.
            string store = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE") ?? Path.Combine(Path.GetTempPath(), "ews-standin");
            string host = "mail" + Guid.NewGuid().ToString("N") + ".example.test";
            string address = "ann@" + host;
            Directory.CreateDirectory(Path.Combine(store, host));
            // The mailbox file is named after the address and holds the password that later calls
            // use.
            new XElement("Mailbox", new XAttribute("Password", "secret")).Save(Path.Combine(store, host, address + ".xml"));
            if (publicFolders != null)
            {
                // Public folders are stored per host, beside the mailbox file.
                publicFolders.Save(Path.Combine(store, host, "PublicFolders.xml"));
            }
            return address;
        }

        [Fact]
        public void ExchangeContactsAreAddedListedAndDeleted()
        {
            string mailbox = NewMailbox();
            Assert.True(Call((IServiceAddressBook b) => b.HasExchange("ann", "secret", mailbox)));
            Assert.True(Call((IServiceAddressBook b) => b.AddExchangeAddressBookContact("ann", "secret", mailbox, NewContact("Dora"))));

            Contact listed = Call((IServiceAddressBook b) => b.GetExchangeAddressBookContacts("ann", "secret", mailbox)).Single();
            Assert.Equal("+49302222", listed.FaxNumbers[FaxTypes.BusinessFax]);
            Assert.True(Call((IServiceAddressBook b) => b.DeleteExchangeAddressBookContact("ann", "secret", mailbox, listed.Id)));
            // A wrong password makes the call return false instead of throwing.
            Assert.False(Call((IServiceAddressBook b) => b.AddExchangeAddressBookContact("ann", "wrong", mailbox, NewContact("Eve"))));
        }

        [Fact]
        public void PublicFolderContactIsFoundForNativeCallers()
        {
            // A folder with a contact-class subfolder that holds one contact with a business fax
            // and a mail address.
            string mailbox = NewMailbox(new XElement("PublicFolders",
                new XElement("Folder", new XAttribute("DisplayName", "Sales"),
                    new XElement("Folder", new XAttribute("DisplayName", "Customers"), new XAttribute("FolderClass", "IPF.Contact"),
                        new XElement("Contact", new XAttribute("GivenName", "Bob"), new XAttribute("Surname", "Stone"),
                            new XElement("PhoneNumber", new XAttribute("Key", "BusinessFax"), "+4930555"),
                            new XElement("EmailAddress", new XAttribute("Key", "EmailAddress1"), "bob@stone.test"))))));
            var contacts = new PublicContacts();

            Assert.True(contacts.Init(false, mailbox, mailbox.Substring(4), "secret"), contacts.GetLastError());
            Assert.Equal(0, contacts.TestPublicContactFolder(@"Sales\Customers"));
            // The contact folder gives 0, a path that does not exist gives 3.
            Assert.Equal(3, contacts.TestPublicContactFolder(@"Sales\Nothing"));
            // The contact is looked up by folder path and mail address.
            IPersonalInfo bob = contacts.GetContact(@"Sales\Customers", "bob@stone.test");
            Assert.Equal("+4930555", bob.faxnumber);
        }
    }
}
