namespace LANDETRO.DorneNix.WCF.User.ServiceObjects
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using LANDETRO.DorneNix.AddressBook;
    using LANDETRO.Common.WCF.Base;

    /// <summary>
    /// Interface IAddressBook
    /// </summary>
    [ServiceContract]
    public interface IAddressBook : IServiceBaseCommon, IDisposable
    {
        /// <summary>
        /// Gets the personal address book contacts.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>IList&lt;Contact&gt;.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        IList<Contact> GetPersonalAddressBookContacts(string userId);

        /// <summary>
        /// Adds the personal address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool AddPersonalAddressBookContact(string userId, Contact contact);

        /// <summary>
        /// Updates the personal address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool UpdatePersonalAddressBookContact(string userId, Contact contact);

        /// <summary>
        /// Deletes the personal address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contactId">The contact id.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool DeletePersonalAddressBookContact(string userId, string contactId);

        /// <summary>
        /// Gets the shared address book contacts.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>IList&lt;Contact&gt;.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        IList<Contact> GetSharedAddressBookContacts(string userId);

        /// <summary>
        /// Adds the shared address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool AddSharedAddressBookContact(string userId, Contact contact);

        /// <summary>
        /// Updates the shared address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool UpdateSharedAddressBookContact(string userId, Contact contact);

        /// <summary>
        /// Deletes the shared address book contact.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="contactId">The contact id.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool DeleteSharedAddressBookContact(string userId, string contactId);

        /// <summary>
        /// Determines whether the specified username has exchange.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <returns><c>true</c> if the specified username has exchange; otherwise, <c>false</c>.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool HasExchange(string username, string password, string email);

        /// <summary>
        /// Gets the exchange address book contacts.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <returns>IList&lt;Contact&gt;.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        IList<Contact> GetExchangeAddressBookContacts(string username, string password, string email);

        /// <summary>
        /// Adds the exchange address book contact.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool AddExchangeAddressBookContact(string username, string password, string email, Contact contact);

        /// <summary>
        /// Updates the exchange address book contact.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <param name="contact">The contact.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool UpdateExchangeAddressBookContact(string username, string password, string email, Contact contact);

        /// <summary>
        /// Deletes the exchange address book contact.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="email">The email.</param>
        /// <param name="contactId">The contact id.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool DeleteExchangeAddressBookContact(string username, string password, string email, string contactId);
    }
}
