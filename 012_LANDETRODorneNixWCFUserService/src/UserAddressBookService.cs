using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.AddressBook;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.DorneNix.WCF.User.Service
{
    /// <summary>
    /// Provide user address book services
    /// </summary>
    public class UserAddressBookService : WCFServiceBase, LANDETRO.DorneNix.WCF.User.ServiceObjects.IAddressBook, IServiceBaseCommon
    {
        /// <summary>
        /// Gets the current user contacts
        /// </summary>
        /// <param name="userId">Id of the user to get contacts</param>
        public IList<Contact> GetPersonalAddressBookContacts(string userId)
        {
            // Every operation in this service logs and swallows any exception, then returns an
            // empty list or false. A caller therefore cannot tell a failure from an empty book or
            // a refused change.
            try
            {
                Logger.Instance.Info("Method: GetPersonalAddressBookContacts");
                // When no user management connection is available the store is null. The call on
                // it below then throws inside this try, and the caller receives an empty list.
                IAddressBook addressBook = GetPersonalAddressBookStore(userId);
                // ToList runs the enumeration here, inside the try. An error raised while reading,
                // or an item that is not a Contact, is caught and gives an empty list rather than
                // a partial one.
                return addressBook.ListAddressBook().Cast<Contact>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // A new empty list, never null, so clients can enumerate the result without a
                // check.
                return new List<Contact>();
            }
        }

        /// <summary>
        /// Add contact to current user personal addres book
        /// </summary>
        /// <param name="userId">User Id to add the contact to his address book</param>
        /// <param name="contact">The contact to add</param>
        public bool AddPersonalAddressBookContact(string userId, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: AddPersonalAddressBookContact");
                IAddressBook addressBook = GetPersonalAddressBookStore(userId);
                // The store's own result is passed back as is. A false from the store and a caught
                // exception look the same to the client.
                return addressBook.Add(contact);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Update contact in current user personal address book
        /// </summary>
        /// <param name="userId">User Id to update the contact in the address book</param>
        /// <param name="contact">The contact to update</param>
        public bool UpdatePersonalAddressBookContact(string userId, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: UpdatePersonalAddressBookContact");
                IAddressBook addressBook = GetPersonalAddressBookStore(userId);
                return addressBook.Update(contact);            
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Delete contact from current user personal address book
        /// </summary>
        /// <param name="userId">User Id to delete the contact from the address book</param>
        /// <param name="contactId">Id of the contact to delete</param>
        public bool DeletePersonalAddressBookContact(string userId, string contactId)
        {
            try
            {
                Logger.Instance.Info("Method: DeletePersonalAddressBookContact");
                IAddressBook addressBook = GetPersonalAddressBookStore(userId);
                // Contacts are removed by id alone; no contact object is needed.
                return addressBook.Delete(contactId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        #region Shared AddressBook

        /// <summary>
        /// Gets the current user shared contacts
        /// </summary>
        /// <param name="userId">Id of the user whose shared contacts are returned</param>
        public IList<Contact> GetSharedAddressBookContacts(string userId)
        {
            // Same pattern as the personal book. Only the store factory differs, and it uses the
            // same user management connection.
            try
            {
                Logger.Instance.Info("Method: GetSharedAddressBookContacts");
                IAddressBook addressBook = GetSharedAddressBookStore(userId);
                return addressBook.ListAddressBook().Cast<Contact>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return new List<Contact>();
            }
        }

        /// <summary>
        /// Add contact to current user shared address book
        /// </summary>
        /// <param name="userId">User Id to add the contact to his shared address book</param>
        /// <param name="contact">The contact to add</param>
        public bool AddSharedAddressBookContact(string userId, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: AddSharedAddressBookContact");
                IAddressBook addressBook = GetSharedAddressBookStore(userId);
                return addressBook.Add(contact);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Update contact in current user shared address book
        /// </summary>
        /// <param name="userId">User Id to update the contact in the shared address book</param>
        /// <param name="contact">The contact to update</param>
        public bool UpdateSharedAddressBookContact(string userId, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: UpdateSharedAddressBookContact");
                IAddressBook addressBook = GetSharedAddressBookStore(userId);
                return addressBook.Update(contact);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Delete contact from current user shared address book
        /// </summary>
        /// <param name="userId">User Id to delete the contact from the shared address book</param>
        /// <param name="contactId">Id of the contact to delete</param>
        public bool DeleteSharedAddressBookContact(string userId, string contactId)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteSharedAddressBookContact");
                IAddressBook addressBook = GetSharedAddressBookStore(userId);
                return addressBook.Delete(contactId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        #endregion

        #region Exchange Address Book

        /// <summary>
        /// Checks if exchange contacts are available with the provided credentials
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        public bool HasExchange(string username, string password, string email)
        {
            // The result depends only on whether building the store throws. The returned store is
            // neither checked nor used, so no contacts are read.
            try
            {
                Logger.Instance.Info("Method: HasExchange");        
                GetExchangeAddressBookStore(username, password, email);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                // Any exception from the factory reads as no Exchange available.
                return false;
            }
        }

        /// <summary>
        /// Gets the addressess found in the credentials exchange
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        public IList<Contact> GetExchangeAddressBookContacts(string username, string password, string email)
        {
            try
            {
                Logger.Instance.Info("Method: GetExchangeAddressBookContacts");
                // Each Exchange operation builds a new store from the supplied credentials;
                // nothing is kept between requests.
                IAddressBook addressBook = GetExchangeAddressBookStore(username, password, email);
                return addressBook.ListAddressBook().Cast<Contact>().ToList();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return new List<Contact>();
            }
        }

        /// <summary>
        /// Add contact to exchange address book
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        /// <param name="contact">The contact to add</param>
        public bool AddExchangeAddressBookContact(string username, string password, string email, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: AddExchangeAddressBookContact");
                IAddressBook addressBook = GetExchangeAddressBookStore(username, password, email);
                return addressBook.Add(contact);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Update contact in exchange address book
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        /// <param name="contact">The contact to update</param>
        public bool UpdateExchangeAddressBookContact(string username, string password, string email, Contact contact)
        {
            try
            {
                Logger.Instance.Info("Method: UpdateExchangeAddressBookContact");
                IAddressBook addressBook = GetExchangeAddressBookStore(username, password, email);
                return addressBook.Update(contact);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Delete contact from exchange address book
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        /// <param name="contactId">Id of the contact to delete</param>
        public bool DeleteExchangeAddressBookContact(string username, string password, string email, string contactId)
        {
            try
            {
                Logger.Instance.Info("Method: DeleteExchangeAddressBookContact");
                IAddressBook addressBook = GetExchangeAddressBookStore(username, password, email);
                return addressBook.Delete(contactId);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Handles dispose due when service is being disposed or service
        /// faults.  This method is called by WCF once it is detected that
        /// service faulted or is is being disposed
        /// </summary>
        public void Dispose()
        {
            // Only logs, because no store is kept between calls and there is nothing to release.
            Logger.Instance.Info("Method: Dispose");
        }

        /// <summary>
        /// Get the addressbook store instance to operate on.
        /// </summary>
        /// <param name="userId">User Id to load the personal storage for</param>
        private IAddressBook GetPersonalAddressBookStore(string userId)
        {
            Logger.Instance.Info("GetPersonalAddressBookStore:: GetUserManagementConnection");
            // The connection is looked up on every call rather than held by the service.
            LANDETRO.DorneNix.Common.ConnectionStrings.IConnectionString connection = DorneNixConfiguration.GetUserManagementConnection();
            // A missing connection yields null instead of an exception. Every caller uses the
            // result inside its own try, so this ends as a logged error and that caller's default
            // return value.
            if (connection != null)
            {
                // Only the URI is logged, not the connection string handed to the factory.
                Logger.Instance.Info("GetPersonalAddressBookStore:: Connection retrieved ({0}), get database store", connection.URI);
                return FactoryAddressBook.GetPersonalAddressBook(connection.ConnectionString, userId);
            }
            else
            {
                Logger.Instance.Error("GetPersonalAddressBookStore:: Connection could not be retrieved");
                return null;
            }
        }

        /// <summary>
        /// Get the addressbook shared store instance to operate on.
        /// </summary>
        /// <param name="userId">User Id to load the shared storage for</param>
        private IAddressBook GetSharedAddressBookStore(string userId)
        {
            Logger.Instance.Info("GetSharedAddressBookStore:: GetUserManagementConnection");
            LANDETRO.DorneNix.Common.ConnectionStrings.IConnectionString connection = DorneNixConfiguration.GetUserManagementConnection();
            if (connection != null)
            {
                Logger.Instance.Info("GetSharedAddressBookStore:: Connection retrieved ({0}), get database store", connection.URI);
                return FactoryAddressBook.GetSharedAddressBook(connection.ConnectionString, userId);
            }
            else
            {
                Logger.Instance.Error("GetSharedAddressBookStore:: Connection could not be retrieved");
                return null;
            }
        }

        /// <summary>
        /// Get the exchange addressbook store instance to operate on.
        /// </summary>
        /// <param name="username">Credentials username</param>
        /// <param name="password">Credentials password</param>
        /// <param name="email">Credentials email</param>
        private IAddressBook GetExchangeAddressBookStore(string username, string password, string email)
        {
            Logger.Instance.Info("GetExchangeAddressBookStore:: GetExchangeAddressBook");
            // Unlike the database stores, nothing here turns a failure into null. Errors from the
            // factory reach the caller's catch as exceptions, which is what HasExchange relies on.
            return FactoryAddressBook.GetExchangeAddressBook(username, password, email);
        }
    }
}
