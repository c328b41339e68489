using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using LANDETRO.Common.Logging;

namespace LANDETRO.DorneNix.AddressBook.Exchange
{
    public class AddressBook : IAddressBook
    {
        protected static ILogger _log = null;
        private readonly ExchangeService _service;
        private enum TestError
        {
            Succeed = 0,
            NetworkErr = 1,
            AuthenticationErr = 2,
            OthersErr = 3,
        };

        /// <summary>
        /// If the logger cannot be created, the type initializer throws. Every later use of
        /// AddressBook then fails with a TypeInitializationException.
        /// </summary>
        static AddressBook()
        {
            string loggerName = "AddressBook.Exchange";
            _log = LogManager.GetLogger(loggerName);
            if (_log == null)
            {
                throw new NullReferenceException(string.Format("Failed to initialize logger {0}", loggerName));
            }
        } // AddressBook

        public AddressBook(ExchangeV exchange, string email)
        {
            // This callback is assigned to a static property, so it applies to every HTTPS
            // connection made in the process, not just this service. Every constructor and
            // TestAutoDiscovery assign it again.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

            ExchangeVersion version;
            // ExchangeV is matched to ExchangeVersion by member name. If no member has that name,
            // _service stays null and every later call on this instance throws.
            if (Enum.TryParse(exchange.ToString(), out version))
            {
                var service = new ExchangeService(version) {UseDefaultCredentials = true};
                _service = service;

                // A non-empty EwsUrl app setting always wins over autodiscovery. When it is set,
                // the email argument is not used.
                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["EwsUrl"]))
                    _service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                else
                {
                    _service.Url = new Uri(ConfigurationManager.AppSettings["EwsUrl"]);
                }
            }
        } // AddressBook

        public AddressBook(string username, string password, string email)
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

            // This overload always targets Exchange2007_SP1, whatever version the server runs.
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials(username, password)
            };
            _service = service;

            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["EwsUrl"]))
                _service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
            else
            {
                _service.Url = new Uri(ConfigurationManager.AppSettings["EwsUrl"]);
            }
        } // AddressBook

        public AddressBook(ExchangeV exchange, string username, string password, string email)
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
            ExchangeVersion version;
            if (Enum.TryParse(exchange.ToString(), out version))
            {
                var service = new ExchangeService(version) {Credentials = new WebCredentials(username, password)};
                _service = service;

                if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["EwsUrl"]))
                    _service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                else
                {
                    _service.Url = new Uri(ConfigurationManager.AppSettings["EwsUrl"]);
                }
            }
        } // AddressBook

        /// <summary>
        /// This overload never uses autodiscovery or the EwsUrl setting. The endpoint is built only
        /// from the server argument.
        /// </summary>
        public AddressBook(string server, ExchangeV exchange, string username, string password)
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

            ExchangeVersion version;
            if (Enum.TryParse(exchange.ToString(), out version))
            {
                    var service = new ExchangeService(version)
                    {
                        Credentials = new WebCredentials(username, password)
                    };
                    _service = service;

                    string url = "https://" + server + "/EWS/Exchange.asmx";
                    _service.Url = new Uri(url);
            }
        } // AddressBook

        /// <summary>
        /// Returns the discovered EWS URL, or an empty string when the version name does not map.
        /// Failures are logged and then rethrown to the caller.
        /// </summary>
        public static string TestAutoDiscovery(ExchangeV exchange, string email)
        {
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
                ExchangeVersion version;
                if (Enum.TryParse(exchange.ToString(), out version))
                {
                    var service = new ExchangeService(version) { UseDefaultCredentials = true };
                    service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                    return service.Url.ToString();
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::TestAutoDiscovery: " + ex);
                throw ex;
            } // catch
        } // TestAutoDiscovery

        #region IAddressBook implementation

        /// <summary>
        /// Performs search for contacts that match a particular criteria.
        /// </summary>
        /// <param name="name">First name, last name, company or combination</param>
        /// <returns>List of contacts that match the criteria</returns>
        public IList<IContact> Search(string name)
        {
            var contacts = new List<IContact>();

            try
            {
                // Searches the directory first, then the user's contacts, and asks for full
                // contact details. Resolutions that carry no contact are skipped.
                var nameResolutions = _service.ResolveName(name, ResolveNameSearchLocation.DirectoryThenContacts, true);

                foreach (var nr in nameResolutions)
                {
                    if (nr.Contact != null)
                    {
                        contacts.Add(ExchangeToContact(nr.Contact));
                    } // if: if
                } // foreach
                return contacts;
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::Search: " + ex);
            }
            // A failed search returns null, while a search with no matches returns an empty list.
            // Callers must handle both.
            return null;
        } // Search

        /// <summary>
        /// Converts an EWS contact into the product's Contact. Fields that are absent stay at their
        /// defaults, and a missing company or department is not copied.
        /// </summary>
        private Contact ExchangeToContact(Microsoft.Exchange.WebServices.Data.Contact contact)
        {
            var curContact = new Contact { FirstName = contact.GivenName, LastName = contact.Surname };
            if (contact.Id != null)
                curContact.Id = contact.Id.UniqueId;
            else
            {
                // With no server id, a random id is generated. It differs on every conversion, so
                // it cannot be used later to find the item again.
                curContact.Id = Guid.NewGuid().ToString();
            }

            if (!string.IsNullOrEmpty(contact.CompanyName))
            {
                curContact.Company = contact.CompanyName;
            }
            if (!string.IsNullOrEmpty(contact.Department))
            {
                curContact.Department = contact.Department;
            }
            string strTemp;
            // The target dictionaries start empty for each new Contact, so each key is added at
            // most once here.
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out strTemp))
            {
                curContact.FaxNumbers.Add(FaxTypes.BusinessFax, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.HomeFax, out strTemp))
            {
                curContact.FaxNumbers.Add(FaxTypes.HomeFax, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.OtherFax, out strTemp))
            {
                curContact.FaxNumbers.Add(FaxTypes.OtherFax, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.AssistantPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.AssistantPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.BusinessPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessPhone2, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.BusinessPhone2, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.Callback, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.Callback, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.CarPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.CarPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.CompanyMainPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.CompanyMainPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.HomePhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.HomePhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.HomePhone2, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.HomePhone2, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.OtherTelephone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.OtherTelephone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.PrimaryPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.PrimaryPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.RadioPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.RadioPhone, strTemp);
            }
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.TtyTddPhone, out strTemp))
            {
                curContact.PhoneNumbers.Add(PhoneTypes.TtyTddPhone, strTemp);
            }
            // The mobile number is kept apart from PhoneNumbers, and ListAddressBook uses it to
            // decide which contacts to list.
            if (contact.PhoneNumbers.TryGetValue(PhoneNumberKey.MobilePhone, out strTemp))
            {
                curContact.MobileNumber = strTemp;
            }

            EmailAddress emailAddressTemp;
            if (contact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out emailAddressTemp) && emailAddressTemp != null)
            {
                // Email slots are added in order 1 to 3 and skip empty ones. The list index
                // therefore does not always match the Exchange slot number.
                curContact.Email.Add(RemoveSmptp(emailAddressTemp.Address));
            }
            if (contact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress2, out emailAddressTemp) && emailAddressTemp != null)
            {
                curContact.Email.Add(RemoveSmptp(emailAddressTemp.Address));
            }
            if (contact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress3, out emailAddressTemp) && emailAddressTemp != null)
            {
                curContact.Email.Add(RemoveSmptp(emailAddressTemp.Address));
            }
            return curContact;
        }

        /// <summary>
        /// Every contact is owned by user
        /// </summary>
        /// <returns>List of assigned contacts to the user who is logged in</returns>
        public IList<IContact> ListAddressBook()
        {
            try
            {
                ContactsFolder inbox = Microsoft.Exchange.WebServices.Data.ContactsFolder.Bind(_service, WellKnownFolderName.Contacts);
                int iitemCount = (inbox.TotalCount < int.MaxValue) ? inbox.TotalCount : int.MaxValue;
                if (iitemCount > 0)
                {
                    var view = new ItemView(iitemCount) {PropertySet = null};
                    FindItemsResults<Item> findResults = _service.FindItems(WellKnownFolderName.Contacts, view);

                    var contactsList = new List<IContact>();

                    foreach (Item item in findResults)
                    {
                        if (item is Microsoft.Exchange.WebServices.Data.Contact)
                        {
                            var curContact = item as Microsoft.Exchange.WebServices.Data.Contact;
                            Contact currentContact = ExchangeToContact(curContact);
                            // Only contacts with at least one fax number or a mobile number are
                            // returned. Each returned contact is marked as owned by the current
                            // user.
                            if ((currentContact.FaxNumbers != null && currentContact.FaxNumbers.Count > 0) ||
                                (!string.IsNullOrEmpty(currentContact.MobileNumber)))
                            {
                                currentContact.Owner = true;
                                contactsList.Add(currentContact);
                            } // if: if
                        } // if
                    } // foreach item
                    return contactsList;
                } // if
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::ListPersonalAddressBook: " + ex);
            }
            // Returns null both on error and when the contacts folder is empty, never an empty
            // list in those cases.
            return null;
        } // ListAddressBook

        /// <summary>
        /// Adds the contact received as parameter to the Exchange contacts folder
        /// </summary>
        /// <param name="contact"></param>
        public bool Add(IContact contact)
        {
            try
            {
                var curContact = new Microsoft.Exchange.WebServices.Data.Contact(_service)
                {
                    GivenName = contact.FirstName,
                    Surname = contact.LastName,
                    CompanyName = contact.Company,
                    Department = contact.Department
                };

                if (!string.IsNullOrEmpty(contact.MobileNumber))
                {
                    curContact.PhoneNumbers[PhoneNumberKey.MobilePhone] = contact.MobileNumber;
                }

                // Phone and fax keys are mapped by enum member name. A key whose name has no
                // PhoneNumberKey member with the same name is dropped silently.
                PhoneNumberKey tempKeyPair;
                foreach (var kv in contact.PhoneNumbers)
                {
                    if (Enum.TryParse(kv.Key.ToString(), out tempKeyPair))
                    {
                        curContact.PhoneNumbers[tempKeyPair] = kv.Value;
                    }
                }

                // Faxes are written after phones into the same PhoneNumbers collection, so a fax
                // whose key names the same slot replaces the phone value.
                foreach (var kv in contact.FaxNumbers)
                {
                    if (Enum.TryParse(kv.Key.ToString(), out tempKeyPair))
                    {
                        curContact.PhoneNumbers[tempKeyPair] = kv.Value;
                    }
                }

                // Only the first three addresses are stored, because Exchange has three email
                // slots. Any further addresses are ignored.
                if (contact.Email.Count > 0)
                {
                    curContact.EmailAddresses[EmailAddressKey.EmailAddress1] = new EmailAddress(contact.Email[0]);
                    if (contact.Email.Count > 1)
                    {
                        curContact.EmailAddresses[EmailAddressKey.EmailAddress2] = new EmailAddress(contact.Email[1]);
                        if (contact.Email.Count > 2)
                        {
                            curContact.EmailAddresses[EmailAddressKey.EmailAddress3] = new EmailAddress(contact.Email[2]);
                        }
                    }
                }

                // The contact is saved in the default Contacts folder of the mailbox the service
                // authenticates as.
                curContact.Save(WellKnownFolderName.Contacts);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::Add: " + ex);
                // Any failure, including a null contact or a rejected save, is logged and reported
                // as false, never thrown.
                return false;
            }
        }

        /// <summary>
        /// Deletes contact received as parameter from Exchange
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns>True - successful</returns>
        public bool Delete(string itemId)
        {
            var itemIdList = new List<ItemId> {new ItemId(itemId)};
            // HardDelete removes the item without moving it to Deleted Items. Exceptions from this
            // call are not caught here and reach the caller.
            var deleteResults = _service.DeleteItems(itemIdList, DeleteMode.HardDelete, null, null);
            return (deleteResults.OverallResult == ServiceResult.Success);
        }

        /// <summary>
        /// Scans the whole Contacts folder for an exact UniqueId match. Returns null when nothing
        /// matches.
        /// </summary>
        private  Microsoft.Exchange.WebServices.Data.Contact FindById(string id)
        {
            ContactsFolder inbox = Microsoft.Exchange.WebServices.Data.ContactsFolder.Bind(_service, WellKnownFolderName.Contacts);
            int iitemCount = (inbox.TotalCount < int.MaxValue) ? inbox.TotalCount : int.MaxValue;

            var view = new ItemView(iitemCount) {PropertySet = null};
            FindItemsResults<Item> findResults = _service.FindItems(WellKnownFolderName.Contacts, view);

             foreach (Item item in findResults)
                if (item is Microsoft.Exchange.WebServices.Data.Contact)
                {
                    var curContact = item as Microsoft.Exchange.WebServices.Data.Contact;
                    if (curContact.Id.UniqueId == id)
                    {
                        return curContact;
                    }
                } // if

            return null;
        }

        /// <summary>
        /// Method to update a contact
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public bool Update(IContact contact)
        {
            try
            {
                // When FindById returns null, the assignments below throw, and the catch reports
                // the failure as false.
                Microsoft.Exchange.WebServices.Data.Contact curContact = FindById(contact.Id);

                curContact.GivenName = contact.FirstName;
                curContact.Surname = contact.LastName;
                curContact.CompanyName = contact.Company;
                curContact.Department = contact.Department;

                // An empty mobile number leaves the stored mobile unchanged; it does not clear it.
                if (!string.IsNullOrEmpty(contact.MobileNumber))
                {
                    curContact.PhoneNumbers[PhoneNumberKey.MobilePhone] = contact.MobileNumber;
                }

                // Update phones
                 PhoneNumberKey tempKeyPhonePair;
                foreach (var kv in contact.PhoneNumbers)
                {
                    if (Enum.TryParse(kv.Key.ToString(), out tempKeyPhonePair))
                    {
                        curContact.PhoneNumbers[tempKeyPhonePair] = kv.Value;
                    }
                }

                 PhoneNumberKey tempKeyFaxPair;
                foreach (var kv in contact.FaxNumbers)
                {
                    if (Enum.TryParse(kv.Key.ToString(), out tempKeyFaxPair))
                    {
                        curContact.PhoneNumbers[tempKeyFaxPair] = kv.Value;
                    }
                }

                // Email addresses are replaced only when the stored contact already has an address
                // in slot 1. Otherwise the incoming emails are ignored.
                EmailAddress storedEmail;
                if (contact.Email.Count > 0 && curContact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out storedEmail)
                    && storedEmail != null && storedEmail.Address != null)
                {
                    curContact.EmailAddresses[EmailAddressKey.EmailAddress1] = new EmailAddress(contact.Email[0]);
                    if (contact.Email.Count > 1)
                    {
                        curContact.EmailAddresses[EmailAddressKey.EmailAddress2] = new EmailAddress(contact.Email[1]);
                        if (contact.Email.Count > 2)
                        {
                        curContact.EmailAddresses[EmailAddressKey.EmailAddress3] = new EmailAddress(contact.Email[2]);
                        }
                    }
                }

                // AutoResolve lets the server settle conflicts with changes made since the item
                // was loaded, instead of failing the update.
                curContact.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::Update: " + ex);
                return false;
            }
        }

        private string RemoveSmptp(string email)
        {
            if (string.IsNullOrEmpty(email))
                return string.Empty;
            
            if (!email.ToLowerInvariant().StartsWith("smtp:"))
                return email.Trim();
            
             return email.Substring(5).Trim();
        } // RemoveSmptp

        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            var redirectionUri = new Uri(redirectionUrl);
            // Only redirections whose scheme is exactly "https" are followed during autodiscovery.
            // Any other scheme makes autodiscovery reject the redirect.
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            } // if
            return result;
        } // RedirectionUrlValidationCallback


        private static bool CertificateValidationCallBack(object sender,
                                                          X509Certificate certificate,
                                                          X509Chain chain,
                                                          SslPolicyErrors sslPolicyErrors)
        {
            // A server certificate is accepted only when the platform reports no policy errors at
            // all. A name mismatch or an untrusted chain fails the connection.
            return sslPolicyErrors == SslPolicyErrors.None;
        } // CertificateValidationCallBack

        public bool DeleteByUser(string objectId)
        {
            return true;
        } // DeleteByUser

        #endregion

        public IPublicFolder[] GetSubFoldersOfPublicFolder(string folderID)
        {
            List<IPublicFolder> publicFolders = new List<IPublicFolder>();
            try
            {
                Folder parentFolder;
                // An empty id or a single backslash selects the public folders root. Any other
                // value is treated as an EWS folder id.
                if (string.IsNullOrEmpty(folderID) || folderID == "\\")
                {
                    parentFolder = Folder.Bind(_service, WellKnownFolderName.PublicFoldersRoot);
                }
                else
                {
                    parentFolder = Folder.Bind(_service, folderID);
                }

                parentFolder.Load();
                int subfolderCount = parentFolder.ChildFolderCount;
                if (subfolderCount > 0)
                {
                    // The view is sized to the parent's child count, so all direct subfolders come
                    // back in one request. Only one level is listed.
                    var view = new FolderView(subfolderCount) { PropertySet = null };
                    FindFoldersResults subfoldersResults = parentFolder.FindFolders(view);

                    foreach (Folder subfolder in subfoldersResults)
                    {
                        var publicFolder = new PublicFolder();
                        publicFolder.Id = subfolder.Id.ToString();
                        publicFolder.DisplayName = subfolder.DisplayName;
                        publicFolder.ChildrenCount = subfolder.ChildFolderCount;
                        if (!(subfolder is ContactsFolder))
                        {
                            publicFolder.IsContactFolder = false;
                        }
                        else publicFolder.IsContactFolder = true;
                        publicFolders.Add(publicFolder);
                    }
                }
                return publicFolders.ToArray();
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::ListPublicContactsFolder: " + ex);
            }
            // On error the folders gathered so far are returned, which may be an empty array; null
            // is never returned.
            return publicFolders.ToArray();
        } // GetSubFoldersOfPublicFolder

        /// <summary>
        /// Returns a TestError value as an int. Only the bind is tested; contents and permissions
        /// beyond binding are not.
        /// </summary>
        public int TestPublicContactFolder(string folderFullPath)
        {
            try
            {
                if (string.IsNullOrEmpty(folderFullPath) || folderFullPath == "\\")
                {
                    Folder.Bind(_service, WellKnownFolderName.PublicFoldersRoot);
                }
                else
                {
                    // GetFolderID returns an empty string when the path cannot be resolved, so the
                    // bind then fails and is reported through the catches below.
                    string folderId = GetFolderID(folderFullPath);
                    Folder.Bind(_service, folderId);
                }

                return (int)TestError.Succeed;
            }
            catch (ServiceRequestException ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::TestPublicContactFolder: " + ex);
                // A 401 is detected by searching the exception text. Any other request failure is
                // reported as a network error.
                if (ex.ToString().Contains("401"))
                {
                    return (int)TestError.AuthenticationErr;
                }
                else
                {
                    return (int)TestError.NetworkErr;
                }
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::TestPublicContactFolder: " + ex);
            }
            // Errors that are not ServiceRequestException end up here and map to OthersErr.
            return (int)TestError.OthersErr;
        } // TestPublicContactFolder

        public IContact GetContactFromPublicContactsFolder(string folderFullPath, string emailToFind)
        {
            try
            {
                Folder curFolder;
                // An empty path searches the public folders root. Unlike the other methods, a lone
                // backslash is passed to GetFolderID as a path.
                if (string.IsNullOrEmpty(folderFullPath))
                {
                    curFolder = Folder.Bind(_service, WellKnownFolderName.PublicFoldersRoot);
                }
                else
                {
                    string testFolderId = GetFolderID(folderFullPath);
                    curFolder = Folder.Bind(_service, testFolderId);
                }

                // Get the contacts from public folder list
                curFolder.Load();
                int iitemCount = (curFolder.TotalCount < int.MaxValue) ? curFolder.TotalCount : int.MaxValue;
                if (iitemCount > 0)
                {
                    var view = new ItemView(iitemCount) {PropertySet = null};
                    FindItemsResults<Item> findResults = curFolder.FindItems(view);

                    string currentValue;
                    bool email = true;
                    string toFind = emailToFind;
                    // Without "@", the value is treated as a name, and only the text before the
                    // first dot is compared. For example, "Ann.Lee" is matched against a Subject
                    // of exactly "Ann".
                    if (!emailToFind.Contains("@"))
                    {
                        toFind = emailToFind.Split('.')[0];
                        email = false;
                    }
                    foreach (var item in findResults)
                    {
                        var curContact = item as Microsoft.Exchange.WebServices.Data.Contact;
                        if (curContact != null)
                        {
                            if (email)
                            {
                                EmailAddress emailAddress;
                                // In email mode only slot 1 is checked. Contacts with no address
                                // there are skipped.
                                if (curContact.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out emailAddress) && emailAddress != null)
                                    currentValue = emailAddress.Address;
                                else continue;
                            }
                            else
                            {
                                 currentValue = curContact.Subject;
                            }
                            // Comparison is ordinal and case-sensitive. The first matching contact
                            // wins.
                            if (toFind == currentValue)
                            {
                                Contact theContact = ExchangeToContact(curContact);
                                return theContact;
                            }
                        }
                    }
                    // Returns null when nothing matches, when the folder is empty, or on error.
                    return null;
                } // if
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::GetContactFromPublicContactsFolder: " + ex);
            }
            return null; 
        } // GetContactFromPublicContactsFolder

        private string GetFolderID(string folderFullPath)
        {
            string parentFolderId = "";
            // Paths are backslash-separated display names below the public folders root. For
            // example, "Sales\Contacts" resolves "Sales" and then "Contacts" inside it.
            string[] splitFolders = folderFullPath.Split('\\');

            try
            {
                Folder parentFolder = Folder.Bind(_service, WellKnownFolderName.PublicFoldersRoot);
                parentFolder.Load();
                int subfolderCount = parentFolder.ChildFolderCount;
                if (subfolderCount > 0)
                {
                    parentFolderId = GetSubFolderID(parentFolder.Id.ToString(), splitFolders, 0, splitFolders.Length - 1);
                }
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::GetFolderID: " +ex);
            } // catch
            return parentFolderId;
        } // GetFolderID

        /// <summary>
        /// Walks one path segment per recursion level, from startingSplit to endSplit. The id is
        /// returned only when the last segment is reached.
        /// </summary>
        private string GetSubFolderID(string folderID, string[] splitFolders, int startingSplit, int endSplit)
        {
            string folderId = "";
            try
            {
                var parentFolder = Folder.Bind(_service, folderID);
                parentFolder.Load();

                int subfolderCount = parentFolder.ChildFolderCount;
                if (subfolderCount > 0)
                {
                    var view = new FolderView(subfolderCount) { PropertySet = null };
                    FindFoldersResults subfoldersResults = parentFolder.FindFolders(view);

                    foreach (Folder subfolder in subfoldersResults)
                    {
                        // Only the first subfolder whose display name matches the segment exactly
                        // is followed. If no name matches, the result is an empty string.
                        if (subfolder.DisplayName == splitFolders[startingSplit]
                            && startingSplit == endSplit)
                        {
                            folderId = subfolder.Id.ToString();
                            break;
                        }
                        if (subfolder.DisplayName == splitFolders[startingSplit]
                            && startingSplit < endSplit)
                        {
                            // The index is advanced before the recursive call, so the child level
                            // compares the next segment.
                            startingSplit++;
                            folderId = GetSubFolderID(subfolder.Id.ToString(), splitFolders, startingSplit, endSplit);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("LANDETRO.DorneNix.AddressBook.Exchange.AddressBook::GetSubFolderID: " +ex);
            }
            return folderId;
        } // GetSubFolderID
    } // AddressBook
}
