using System.Collections.Generic;

namespace LANDETRO.DorneNix.AddressBook.DataLayer
{
    /// <summary>
    /// The shared book is visible to everyone; ObjectId is used only to record or flag the creator,
    /// never to filter what is visible.
    /// </summary>
    public interface ISharedAddressBookDB : System.IDisposable
    {
        /// <summary>
        /// Adds the contact from the address book
        /// </summary>
        /// <param name="contact">contact to be added</param>
        /// <returns>true if the contact could be successfuly added</returns>
        bool AddToShared(string ObjectId, IContact contact);

        /// <summary>
        /// Deletes the specified contact from the address book
        /// </summary>
        /// <param name="ContactId">Id of the contact to be deleted</param>
        bool DeleteFromShared(string ContactId);

        /// <summary>
        /// Gets all the contacts in the address book in the database
        /// </summary>
        /// <returns>List of <seealso cref="Contact"/></returns>
        IList<IContact> ListSharedAddressBook(string ObjectId);

        /// <summary>
        /// Search the database using the criteria provided
        /// </summary>
        /// <param name="criteria">criteria to be used</param>
        /// <returns>List of <seealso cref="Contact"/></returns>
        IList<IContact> SearchSharedAddressBook(string criteria);

        /// <summary>
        /// Updates a specific contact
        /// </summary>
        /// <param name="contact">contact to be updated</param>
        /// <returns>true if the contact could be successfuly updated</returns>
        bool UpdateToShared(IContact contact);

        /// <summary>
        /// Delete all the contacts owned by the specified owner if the user is deleted.
        /// </summary>
        /// <param name="ObjectId">Id of the owner to be deleted</param>
        /// <returns>True if successful</returns>
        bool DeleteAllSharedContactCreatedByUser(string ObjectId);
    }
}
