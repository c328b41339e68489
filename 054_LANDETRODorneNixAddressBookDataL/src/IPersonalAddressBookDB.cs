using System.Collections.Generic;

namespace LANDETRO.DorneNix.AddressBook.DataLayer
{
    /// <summary>
    /// Each personal call is scoped by the owner's ObjectId, except the update, which takes only
    /// the contact. Disposable so the connection can be released.
    /// </summary>
    public interface IPersonalAddressBookDB : System.IDisposable
    {
        /// <summary>
        /// Adds the contact from the address book
        /// </summary>
        /// <param name="contact">contact to be added</param>
        /// <returns>true if the contact could be successfuly added</returns>
        bool AddToPersonal(string ObjectId, IContact contact);

        /// <summary>
        /// Deletes the specified contact from the address book
        /// </summary>
        /// <param name="ContactId">Id of the contact to be deleted</param>
        bool DeleteFromPersonal(string ObjectId, string ContactId);

        /// <summary>
        /// Gets all the contacts in the address book in the database
        /// </summary>
        /// <returns>List of <seealso cref="Contact"/></returns>
        IList<IContact> ListPersonalAddressBook(string ObjectId);

        /// <summary>
        /// Search the database using the criteria provided
        /// </summary>
        /// <param name="criteria">criteria to be used</param>
        /// <returns>List of <seealso cref="Contact"/></returns>
        IList<IContact> SearchPersonalAddressBook(string ObjectId, string criteria);

        /// <summary>
        /// Updates a specific contact
        /// </summary>
        /// <param name="ObjectId">Id of the address book owner</param>
        /// <param name="contact">contact to be updated</param>
        /// <returns>true if the contact could be successfuly updated</returns>
        bool UpdateToPersonal(string ObjectId, IContact contact);

        /// <summary>
        /// Delete all the contacts owned by the specified address book owner user is deleted.
        /// </summary>
        /// <param name="ObjectId">Id of the owner to be deleted</param>
        /// <returns>True if successful</returns>
        bool DeleteAllPersonalContactCreatedByUser(string ObjectId);
    }
}
