using System.Collections.Generic;

namespace LANDETRO.DorneNix.AddressBook.Custom
{
    /// <summary>
    /// Contact store for the list shared by every user. Each call opens and disposes its own
    /// Firebird connection.
    /// </summary>
    public class AddressBookShared : IAddressBook
    {
        private string connectionString;
        protected string ObjectId;
        
        /// <summary>
        /// ObjectId is the acting user; it goes to listing and adding, but not to searching,
        /// deleting, updating or removing by creator.
        /// </summary>
        public AddressBookShared(string ConnectionString, string ObjectId)
        {
            this.ObjectId = ObjectId;
            this.connectionString = ConnectionString;
        }

        public IList<IContact> Search(string criteria)
        {

            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                // Search takes the criteria alone, so a search covers all shared entries whoever
                // added them.
                return con.SearchSharedAddressBook(criteria);
            }
        }

        public IList<IContact> ListAddressBook()
        {
            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                return con.ListSharedAddressBook(ObjectId);
            }
        }

        public bool Add(IContact contact)
        {
            bool temp = false;
            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                // The stored ObjectId goes to the data layer with the new contact.
                temp = con.AddToShared(ObjectId, contact);
            }
            return temp;
        }

        public bool Delete(string itemId)
        {
            bool temp = false;
            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                // The item id alone picks the entry, so any user's shared entry can be removed
                // through this call.
                temp = con.DeleteFromShared(itemId);
            }
            return temp;
        }

        public bool Update(IContact contact)
        {
            bool temp = false;
            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                temp = con.UpdateToShared(contact);
            }
            return temp;
        }

        public bool DeleteByUser(string objectId)
        {
            bool temp = false;
            using (DataLayer.FirebirdConnection con = new DataLayer.FirebirdConnection(this.connectionString))
            {
                temp = con.DeleteAllSharedContactCreatedByUser(objectId);
            }
            return temp;
        }
    }
}
