/*
 * Exposes Exchange public contact folders to COM callers through IPublicContacts by wrapping an
 * AddressBook client. A caller must call Init first. Init sets up logging from the registry and
 * builds the exchange client that the folder and contact methods go through. Those methods catch
 * their exceptions, log them, store the text in lastError and return a sentinel value (null, false
 * or -1), so callers read GetLastError after a failed call. TestAutoDiscovery differs: it records
 * the error and then rethrows it.
 */
using System;
using System.DirectoryServices.AccountManagement;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.AddressBook;
using LANDETRO.DorneNix.AddressBook.Exchange;


namespace Exchange.COM
{
    /// <summary>
    /// The fixed GUID gives the class a stable COM identity across builds, so clients that create
    /// it by that id keep working only while it stays unchanged.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("CB2D9C11-C59F-4FA6-ADB4-5AABD773764C")]
    public class PublicContacts : IPublicContacts
    {

        /// <summary>
        /// Shared by every instance, so when Init replaces it the new logger applies to all
        /// instances in the process.
        /// </summary>
        protected static ILogger _log;
        /// <summary>
        /// Stays null until Init succeeds. The other members dereference it, so calling them first
        /// fails inside their try and returns their failure value.
        /// </summary>
        public AddressBook exchange = null;
        /// <summary>
        /// Runs once before the class is first used, so logging works even before Init. A null
        /// logger aborts type initialization.
        /// </summary>
        static PublicContacts()
        {
            string logName = "Exchange.COM";

            _log = LogManager.GetLogger(logName);
            if (_log == null)
            {
                throw new NullReferenceException(string.Format("Failed to initialize logger {0}", logName));
            }
        }


        /// <summary>
        /// Reads the email address of the account the process runs under from the directory via
        /// UserPrincipal.Current.
        /// </summary>
        private string GetLoggedOnUserEmail()
        {

            string userEmail = UserPrincipal.Current.EmailAddress;
            return userEmail;
        }




        /// <summary>
        /// Holds the full text of the most recently caught exception. Successful calls do not clear
        /// it.
        /// </summary>
        public string lastError = "";

        #region IPublicContacts Members

        public string GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// When auto is true, the client is built from userEmail alone; otherwise server and
        /// password are passed as given. Returns false and sets lastError if logging setup or
        /// client creation throws.
        /// </summary>
        public bool Init(bool auto, string userEmail, string server, string password)
        {
            _log.Info("Exchange.COM::Init: ");
            try
            {
                const string logName = "Exchange.COM";
                // Loads the logging configuration from this registry key before fetching the
                // logger again, which replaces the one created by the static constructor.
                LogManager.Initialize(@"HKEY_LOCAL_MACHINE\Software\LANDETRO Fax & Voice\DorneNix\Config");

                _log = LogManager.GetLogger(logName);
                if (_log == null)
                {
                    throw new NullReferenceException(string.Format("Failed to initialize logger {0}", logName));
                }
                if (auto)
                {
                    exchange = new AddressBook(ExchangeV.Exchange2010, userEmail);
                }
                else
                {
                    exchange = new AddressBook(server, ExchangeV.Exchange2010, userEmail, password);
                }
                
                if (exchange != null)
                {
                    _log.Info("Exchange.COM::Init:Successfully Initialised.");
                    return true;
                }

            }
            catch (Exception exp)
            {
                _log.Error("Exchange.COM::Init: " + exp);
                lastError = exp.ToString();
            }

            return false;
        }

        public string TestAutoDiscovery(string email)
        {
            try
            {

                // The returned URL string must be absolute, otherwise the Uri constructor throws
                // and the catch below handles it.
                Uri url = new Uri(AddressBook.TestAutoDiscovery(ExchangeV.Exchange2010, email));
                _log.Info("Exchange.COM::TestAutoDiscovery:Successfully Tested.");
                // Returns only the host name, dropping the scheme, port and path.
                return url.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped).ToString();
            }
            catch (Exception exp)
            {
                _log.Error("Exchange.COM::TestAutoDiscovery: " + exp);
                lastError = exp.ToString();
                // Unlike the other members, this one lets the error reach the COM caller after
                // recording it.
                throw;
            }
        }

        public IPublicFolder[] GetSubContactsFoldersOfPublicFolder(string folderid)
        {
            try
            {

                IPublicFolder[] retValue = exchange.GetSubFoldersOfPublicFolder(folderid);
                _log.Info("Exchange.COM::GetSubContactsFoldersOfPublicFolder:Successfully got sub folders.");
                return retValue;
            }
            catch (Exception exp)
            {
                _log.Error("Exchange.COM::GetSubContactsFoldersOfPublicFolder: " + exp);
                lastError = exp.ToString();
            }

            return null;
        }

        /// <summary>
        /// Maps the matching contact to a PersonalInfo and substitutes empty strings for missing
        /// text fields. Returns null if the lookup or the mapping throws, including when Init has
        /// not created a client.
        /// </summary>
        public IPersonalInfo GetContact(string folderName, string email)
        {
            try
            {
                IContact contact = exchange.GetContactFromPublicContactsFolder(folderName, email);
                IPersonalInfo personal = new PersonalInfo();
                if (String.IsNullOrEmpty(contact.FirstName))
                {
                    personal.displayname = "";
                }
                else
                {
                    personal.displayname = contact.FirstName;
                }
                if (String.IsNullOrEmpty(contact.FirstName))
                {
                    personal.firstname = "";
                }
                else
                {
                    personal.firstname = contact.FirstName;
                }
                if (String.IsNullOrEmpty(contact.LastName))
                {
                    personal.lastname = "";
                }
                else
                {
                    personal.lastname = contact.LastName;
                }
                if (String.IsNullOrEmpty(contact.Company))
                {
                    personal.company = "";
                }
                else
                {
                    personal.company = contact.Company;
                }
                if (String.IsNullOrEmpty(contact.Department))
                {
                    personal.department = "";
                }
                else
                {
                    personal.department = contact.Department;
                }
                // Only the first address is kept, and an empty list yields an empty string.
                if (contact.Email.Count == 0)
                {
                    personal.emailaddress = "";
                }
                else
                {
                    personal.emailaddress = contact.Email[0];
                }
                // Without a primary phone entry, voicenumber keeps whatever value PersonalInfo
                // starts with. The same holds for faxnumber when no fax type is present.
                if (contact.PhoneNumbers.ContainsKey(PhoneTypes.PrimaryPhone))
                {
                    personal.voicenumber = contact.PhoneNumbers[PhoneTypes.PrimaryPhone];
                }
                // Later checks overwrite earlier ones, so the priority is Home, then Business,
                // then Other.
                if (contact.FaxNumbers.ContainsKey(FaxTypes.OtherFax))
                {
                    personal.faxnumber = contact.FaxNumbers[FaxTypes.OtherFax];
                }
                if (contact.FaxNumbers.ContainsKey(FaxTypes.BusinessFax))
                {
                    personal.faxnumber = contact.FaxNumbers[FaxTypes.BusinessFax];
                }
                if (contact.FaxNumbers.ContainsKey(FaxTypes.HomeFax))
                {
                    personal.faxnumber = contact.FaxNumbers[FaxTypes.HomeFax];
                }
                _log.Info("Exchange.COM::GetContact:: Contact Found {0}", contact.Email);
                return personal;
            }
            catch (Exception exp)
            {
                _log.Error("Exchange.COM::GetContact: " + exp);
                lastError = exp.ToString();
            }

            return null;
        }

        /// <summary>
        /// Passes through the count from the folder test. A result of -1 signals failure, so
        /// callers can tell it apart from a count of 0.
        /// </summary>
        public int TestPublicContactFolder(string folderName)
        {
            try
            {
                int count = exchange.TestPublicContactFolder(folderName);
                _log.Info("Exchange.COM::TestPublicContactFolder");
                return count;
            }
            catch (Exception exp)
            {
                _log.Error("Exchange.COM::TestPublicContactFolder: " + exp);
                lastError = exp.ToString();
            }
            return -1;
        }


        #endregion
    }

}
