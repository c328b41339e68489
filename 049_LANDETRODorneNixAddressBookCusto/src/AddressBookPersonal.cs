/*
 * Exposes a personal address book through the IAddressBook interface by passing each operation to
 * a Firebird-backed data layer. An instance holds only a connection string and an owner id, and
 * every method opens a fresh connection, makes one data-layer call and returns its result
 * unchanged. Calls share no other state and need no particular order.
 */
using System.Collections.Generic;

namespace LANDETRO.DorneNix.AddressBook.Custom
{
    public class AddressBookPersonal : IAddressBook
    {
        /// <summary>
        /// Set once by the constructor and passed as the owner key to every data-layer call except
        /// DeleteByUser.
        /// </summary>
        protected string ObjectId;
        private string _connectionString;
        
        public AddressBookPersonal(string connectionString, string ObjectId)
        {
            this.ObjectId = ObjectId;
            _connectionString = connectionString;
        }

        public IList<IContact> Search(string name)
        {
            // The using block disposes the connection when the call returns, so no connection
            // stays open between calls.
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.SearchPersonalAddressBook(this.ObjectId, name);
            }
        }

        public IList<IContact> ListAddressBook()
        {
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.ListPersonalAddressBook(this.ObjectId);
            }
        }

        public bool Add(IContact contact)
        {
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.AddToPersonal(this.ObjectId, contact);
            }
        }

        public bool Delete(string itemId)
        {
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.DeleteFromPersonal(ObjectId, itemId);
            }
        }

        public bool Update(IContact contact)
        {
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.UpdateToPersonal(ObjectId, contact);
            }
        }

        /// <summary>
        /// Uses the objectId argument rather than the stored ObjectId, so the contacts removed are
        /// chosen by the caller and not by this book's owner.
        /// </summary>
        public bool DeleteByUser(string objectId)
        {
            using (DataLayer.IPersonalAddressBookDB con = new DataLayer.FirebirdConnection(_connectionString))
            {
                return con.DeleteAllPersonalContactCreatedByUser(objectId);
            }
        }
    }
}
