/*
 * Stores, lists, searches, updates and deletes address-book contacts in two tables through ADO.NET
 * commands created on the inherited Connection, with one command per call and its values bound by
 * AddCommandParameter. Personal rows belong to an owner ObjectId, and every personal read, update
 * and delete filters on it. Shared rows record only a CreatorId and are visible to all callers. A
 * contact is flattened to one row: only its BusinessPhone, BusinessFax and first Email entry are
 * kept, and the read methods rebuild those same single entries. Write methods log and return false
 * when their checks reject input or any exception occurs, while read methods return null on bad
 * input and let database exceptions reach the caller.
 */
using System.Data;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Utilities.Extensions;
using System.Collections.Generic;
using LANDETRO.DorneNix.AddressBook.DataLayer;

namespace LANDETRO.DorneNix.AddressBook.DataLayer
{

    /// <summary>
    /// The class is abstract but declares no abstract members, so a subclass only has to pass a
    /// connection string up. One instance then serves both the personal and the shared address
    /// book, and every method runs on the same Connection, which this class does not declare
    /// itself.
    /// </summary>
    public abstract class BaseConnection : Utilities.BaseDAL, IPersonalAddressBookDB , ISharedAddressBookDB
    {
        /// <summary>
        /// Shared by every instance and method. It is assigned once in the static constructor and
        /// never replaced, so log lines from both address books go to the same logger.
        /// </summary>
        protected static ILogger _log;
        /// <summary>
        /// The command texts below spell these table names out literally instead of reading the
        /// constants, so renaming a table means changing both the constant and the SQL.
        /// </summary>
        public const string TABLEPERSONALADDRESSBOOK = "tbAddressBookPersonal";
        public const string TABLESHAREDADDRESSBOOK = "tbAddressBookShared";

        /// <summary>
        /// Runs once, before the first instance is created. If this throws, the runtime marks the
        /// type as failed, and every later attempt to use BaseConnection in the same application
        /// domain throws TypeInitializationException rather than running with a null _log.
        /// </summary>
        static BaseConnection()
        {
            const string loggerName = "AddressBook.Custom";
            _log = LogManager.GetLogger(loggerName);

            if (_log == null)
            {
                throw new System.NullReferenceException(string.Format("Failed to initialize logger {0}", loggerName));
            }
        }

        /// <summary>
        /// Keeps no state of its own and passes the connection string to the base constructor
        /// unchanged.
        /// </summary>
        public BaseConnection(string connectionString): base(connectionString)
        {
        }

        #region Public Methods

        #region Personal Address Book
        /// <summary>
        /// Adds the contact from the address book
        /// </summary>
        /// <param name="contact">contact to be added</param>
        /// <returns>true if the contact could be successfuly added</returns>
        public bool AddToPersonal(string ObjectId, IContact contact)
        {
            // Rejected input is logged and reported as false rather than thrown. Every bool method
            // here follows this false-on-failure contract, so callers must check the return value.
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("AddToPersonal:: Object is null or empty!");
                return false;
            }

            if (contact == null)
            {
                _log.Error("AddToPersonal:: contact is null!");
                return false;
            }

            // Any exception from building or running the command, database errors included, is
            // caught below, logged with its full text and turned into false, so no failure escapes
            // to the caller.
            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // Id and ObjectId together tie the row to one owner. The list, search, update
                    // and delete methods for the personal book all filter on OBJECTID using the
                    // value stored here.
                    cmd.CommandText = @"INSERT INTO tbAddressBookPersonal ( Id, ObjectId, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile) VALUES
                        (@ID, @OBJECTID, @FIRSTNAME, @LASTNAME, @COMPANY, @DEPARTMENT, @PHONE, @FAX, @EMAIL, @MOBILE)";
                    
                    // Callers may leave Id empty to get a new GUID string. It is written back into
                    // the caller's contact before the insert runs, so the caller learns the key,
                    // and the contact keeps that Id even if the insert then fails and false is
                    // returned.
                    if(string.IsNullOrEmpty(contact.Id))
                    {
                        contact.Id = System.Guid.NewGuid().ToString();
                    }
                    AddCommandParameter(cmd, "@ID", contact.Id);
                    AddCommandParameter(cmd, "@OBJECTID", ObjectId);
                    AddCommandParameter(cmd, "@FIRSTNAME", contact.FirstName);
                    AddCommandParameter(cmd, "@LASTNAME", contact.LastName);
                    AddCommandParameter(cmd, "@COMPANY", contact.Company);
                    AddCommandParameter(cmd, "@DEPARTMENT", contact.Department);

                    // Only the BusinessPhone entry is stored, because other phone types have no
                    // column and are dropped. string.Empty is bound when PhoneNumbers is null;
                    // otherwise phone holds whatever TryGetValue leaves in it.
                    string phone = string.Empty;
                    if (contact.PhoneNumbers != null)
                    {
                        contact.PhoneNumbers.TryGetValue(PhoneTypes.BusinessPhone, out phone);
                    }
                    AddCommandParameter(cmd, "@PHONE", phone);

                    // Fax numbers follow the same single-column rule: only the BusinessFax entry
                    // is kept.
                    string fax = string.Empty;
                    if (contact.FaxNumbers != null)
                    {
                        contact.FaxNumbers.TryGetValue(FaxTypes.BusinessFax, out fax);
                    }
                    AddCommandParameter(cmd, "@FAX", fax);

                    // Only the first address survives. An Email list of "a@x" and "b@x" stores
                    // "a@x", and a null or empty list stores string.Empty, so a later read returns
                    // a one-item Email list.
                    AddCommandParameter(cmd, "@EMAIL", contact.Email == null ? string.Empty : contact.Email.Count > 0 ? contact.Email[0] : string.Empty);
                    // The name, company, department and mobile values are bound as they are, with
                    // no defaulting, so a null here reaches AddCommandParameter unchanged.
                    AddCommandParameter(cmd, "@MOBILE", contact.MobileNumber);

                    // The affected-row count is not read. Reaching the next line means the
                    // database accepted the insert; an insert the table refuses surfaces as an
                    // exception handled below.
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succusfully added contact to personal address book for object '{0}'", ObjectId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("AddToPersonal:: Exception {0}", ex);
                return false;
            }

            // True means only that the insert ran without an exception.
            return true;
        }

        /// <summary>
        /// Deletes the specified contact from the personal address book
        /// </summary>
        /// <param name="ContactId">Id of the contact to be deleted</param>
        public bool DeleteFromPersonal(string ObjectId, string ContactId)
        {
            // Both ids are required because deletion is scoped to the owner, so a contact Id on
            // its own never selects a row here.
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("DeleteFromPersonal:: Object Id is null or empty!");
                return false;
            }
            if (string.IsNullOrEmpty(ContactId))
            {
                _log.Error("DeleteFromPersonal:: Contact Id is null or empty!");
                return false;
            }

            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // Because OBJECTID is in the WHERE clause, a contact Id that belongs to
                    // another owner matches no row. ExecuteNonQuery's count is ignored, so
                    // deleting a missing contact still reports true.
                    cmd.CommandText = @"DELETE FROM tbAddressBookPersonal WHERE OBJECTID=@OBJECTID AND Id=@ID";
                    AddCommandParameter(cmd, "@OBJECTID", ObjectId);
                    AddCommandParameter(cmd, "@ID", ContactId);
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succesfully delete contact from personal address book for User '{0}' contact '{1}'", ObjectId, ContactId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("DeleteFromPersonal:: Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delete all the contacts owned by the specified address book owner user is deleted.
        /// </summary>
        /// <param name="ObjectId">Id of the owner to be deleted</param>
        /// <returns>True if successful</returns>
        public bool DeleteAllPersonalContactCreatedByUser(string ObjectId)
        {
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("DeleteAllPersonalContactCreatedByUser:: Object Id is null or empty!");
                return false;
            }

            _log.Info("Deleting all the contacts from the Personal Address book created by {0}", ObjectId);
            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // Removes every personal row for this owner in one statement. An owner with no
                    // contacts deletes nothing and still gets true.
                    cmd.CommandText = @"DELETE FROM tbAddressBookPersonal WHERE OBJECTID=@OBJECTID";
                    AddCommandParameter(cmd, "@OBJECTID", ObjectId);
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succesfully deleted all contact from personal address book for User '{0}'", ObjectId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("DeleteAllPersonalContactCreatedByUser:: Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets all the contacts in the database
        /// </summary>
        /// <returns>List of <seealso cref="Contact"/></returns>
        public IList<IContact> ListPersonalAddressBook(string ObjectId)
        {
            // Unlike the bool methods, the list and search methods signal bad input with null
            // rather than an empty list. Callers must tell null (request rejected) apart from an
            // empty result (no contacts).
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("ListPersonalAddressBook:: ObjectId is nullor empty!");
                return null;
            }

            List<IContact> lContacts = new List<IContact>();
            // There is no try/catch here, so a failing command or reader throws to the caller
            // instead of being logged, unlike the write methods.
            using (IDbCommand cmd = Connection.CreateCommand())
            {
                // Columns are read back by name below, so the select list and the GetDBValue names
                // must stay in step. ObjectId is used only as a filter and is not copied into the
                // contact.
                cmd.CommandText = @"SELECT Id, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile FROM tbAddressBookPersonal WHERE OBJECTID=@OBJECTID";
                AddCommandParameter(cmd, "@OBJECTID", ObjectId);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // Builds one Contact per row, in whatever order the database returns, since
                    // the query has no ORDER BY.
                    while (reader.Read())
                    {
                        // The indexer writes and Email.Add below assume a new Contact already
                        // holds PhoneNumbers, FaxNumbers and Email collections, whereas the write
                        // methods check these for null before using them.
                        Contact nextContact = new Contact();
                        nextContact.Id = reader.GetDBValue<string>("Id");
                        nextContact.FirstName = reader.GetDBValue<string>("FirstName");
                        nextContact.LastName = reader.GetDBValue<string>("LastName");
                        nextContact.Company = reader.GetDBValue<string>("Company");
                        nextContact.Department = reader.GetDBValue<string>("Department");

                        string phoneNumber = reader.GetDBValue<string>("Phone");
                        // Each column maps back to the one dictionary key it was saved from, so a
                        // round trip yields exactly one phone entry and one fax entry, whatever
                        // the stored value.
                        nextContact.PhoneNumbers[PhoneTypes.BusinessPhone] = phoneNumber;

                        string faxNumber = reader.GetDBValue<string>("Fax");
                        nextContact.FaxNumbers[FaxTypes.BusinessFax] = faxNumber;

                        // Add runs once for every row read, so each returned contact has one Email
                        // element, even when the stored column was empty.
                        nextContact.Email.Add(reader.GetDBValue<string>("Email"));

                        nextContact.MobileNumber = reader.GetDBValue<string>("Mobile");
                        lContacts.Add(nextContact);
                    }
                }

                _log.InfoFormat("Succesfully retrieved {0} personal address book contacts for user {1}", lContacts.Count, ObjectId);
            }

            // Returns an empty list when the owner has no contacts, and never null once the input
            // checks pass.
            return lContacts;
        }

        /// <summary>
        /// Search the database using the criteria provided
        /// </summary>
        /// <param name="criteria">criteria to be used</param>
        /// <returns>List of <seealso cref="Contact"/></returns>
        public IList<IContact> SearchPersonalAddressBook(string ObjectId, string criteria)
        {
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("ListPersonalAddressBook:: ObjectId is null or empty!");
                return null;
            }

            // Empty criteria is rejected rather than treated as match-all; ListPersonalAddressBook
            // is the call that returns everything.
            if (string.IsNullOrEmpty(criteria))
            {
                _log.Error("ListPersonalAddressBook:: criteria is null or empty!");
                return null;
            }

            List<IContact> lContacts = new List<IContact>();
            using (IDbCommand cmd = Connection.CreateCommand())
            {
                // UPPER on both sides makes the match case-insensitive. The parentheses keep both
                // name tests inside the owner filter, so only this owner's rows are searched.
                cmd.CommandText = @"SELECT Id, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile FROM tbAddressBookPersonal WHERE OBJECTID=@OBJECTID AND (UPPER(FIRSTNAME) LIKE UPPER(@CRITERIA) OR UPPER(LASTNAME) LIKE UPPER(@CRITERIA) )";
                AddCommandParameter(cmd, "@OBJECTID", ObjectId);
                // Wraps the text for a substring match. For example, "smi" becomes "%smi%", which
                // matches "Smith" and "Goldsmith" in either name column. Any % or _ the caller
                // types also acts as a LIKE wildcard.
                criteria = "%" + criteria + "%";
                AddCommandParameter(cmd, "@CRITERIA", criteria);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    // This row-to-contact mapping repeats the one in ListPersonalAddressBook, so a
                    // column added to one query needs the same change in the other read methods.
                    while (reader.Read())
                    {
                        Contact nextContact = new Contact();
                        nextContact.Id = reader.GetDBValue<string>("Id");
                        nextContact.FirstName = reader.GetDBValue<string>("FirstName");
                        nextContact.LastName = reader.GetDBValue<string>("LastName");
                        nextContact.Company = reader.GetDBValue<string>("Company");
                        nextContact.Department = reader.GetDBValue<string>("Department");

                        string phoneNumber = reader.GetDBValue<string>("Phone");
                        nextContact.PhoneNumbers[PhoneTypes.BusinessPhone] = phoneNumber;

                        string faxNumber = reader.GetDBValue<string>("Fax");
                        nextContact.FaxNumbers[FaxTypes.BusinessFax] = faxNumber;

                        nextContact.Email.Add(reader.GetDBValue<string>("Email"));

                        nextContact.MobileNumber = reader.GetDBValue<string>("Mobile");

                        lContacts.Add(nextContact);
                    }
                }

                _log.InfoFormat("Succesfully searched {0} personal address book contacts for user {1}", lContacts.Count, ObjectId);
            }

            return lContacts;
        }

        /// <summary>
        /// Updates a specific contact
        /// </summary>
        /// <param name="ObjectId">Id of the address book owner</param>
        /// <param name="contact">contact to be updated</param>
        /// <returns>true if the contact could be successfuly updated</returns>
        public bool UpdateToPersonal(string ObjectId, IContact contact)
        {
            if (contact == null)
            {
                _log.Error("UpdateToPersonal:: contact is null!");
                return false;
            }

            // Id is mandatory because it selects the row. Unlike AddToPersonal, this method
            // generates no new Id.
            if (string.IsNullOrEmpty(contact.Id))
            {
                _log.Error("UpdateToPersonal:: contact.id is null or empty!");
                return false;
            }

            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // Filtering on OBJECTID as well as Id keeps one user from changing another
                    // user's personal contact by Id; an Id that matches no row still returns true.
                    cmd.CommandText = @"UPDATE tbAddressBookPersonal SET FirstName = @FIRSTNAME, LastName = @LASTNAME, Company = @COMPANY, Department = @DEPARTMENT, Phone = @PHONE, Fax = @FAX, Email = @EMAIL, Mobile = @MOBILE WHERE OBJECTID = @OBJECTID AND Id = @ID";
                    AddCommandParameter(cmd, "@OBJECTID", ObjectId);
                    AddCommandParameter(cmd, "@ID", contact.Id);
                    AddCommandParameter(cmd, "@FIRSTNAME", contact.FirstName);
                    AddCommandParameter(cmd, "@LASTNAME", contact.LastName);
                    AddCommandParameter(cmd, "@COMPANY", contact.Company);
                    AddCommandParameter(cmd, "@DEPARTMENT", contact.Department);

                    // Uses the same column mapping as the insert: only BusinessPhone, BusinessFax
                    // and the first Email entry are written. Other entries on the contact are not
                    // saved, and the stored single values are replaced.
                    string phone = string.Empty;
                    if (contact.PhoneNumbers != null)
                    {
                        contact.PhoneNumbers.TryGetValue(PhoneTypes.BusinessPhone, out phone);
                    }
                    AddCommandParameter(cmd, "@PHONE", phone);

                    string fax = string.Empty;
                    if (contact.FaxNumbers != null)
                    {
                        contact.FaxNumbers.TryGetValue(FaxTypes.BusinessFax, out fax);
                    }
                    AddCommandParameter(cmd, "@FAX", fax);
                    AddCommandParameter(cmd, "@EMAIL", contact.Email == null ? string.Empty : contact.Email.Count > 0 ? contact.Email[0] : string.Empty);
                    AddCommandParameter(cmd, "@MOBILE", contact.MobileNumber);

                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Successfully updated contact to personal address book for id '{0}'", contact.Id);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("UpdateToPersonal:: Exception {0}", ex);
                return false;
            }

            return true;
        }
        #endregion

        #region Shared Address Book
        /// <summary>
        /// Adds the contact from the address book
        /// </summary>
        /// <param name="contact">contact to be added</param>
        /// <returns>true if the contact could be successfuly added</returns>
        public bool AddToShared(string ObjectId, IContact contact)
        {
            // ObjectId becomes CreatorId rather than an ownership filter. Shared rows are visible
            // to everyone; the id is used later only to set the Owner flag and to bulk-delete by
            // creator.
            if (string.IsNullOrEmpty(ObjectId))
            {
                _log.Error("AddToShared Object is null or empty!");
                return false;
            }

            if (contact == null)
            {
                _log.Error("AddToShared:: contact is null!");
                return false;
            }

            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO tbAddressBookShared ( Id, CreatorId, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile) VALUES
                        (@ID, @CREATORID, @FIRSTNAME, @LASTNAME, @COMPANY, @DEPARTMENT, @PHONE, @FAX, @EMAIL, @MOBILE)";

                    // Same write-back as AddToPersonal: an empty Id is replaced by a new GUID on
                    // the caller's contact before the insert runs.
                    if (string.IsNullOrEmpty(contact.Id))
                    {
                        contact.Id = System.Guid.NewGuid().ToString();
                    }
                    AddCommandParameter(cmd, "@ID", contact.Id);
                    AddCommandParameter(cmd, "@CREATORID", ObjectId);
                    AddCommandParameter(cmd, "@FIRSTNAME", contact.FirstName);
                    AddCommandParameter(cmd, "@LASTNAME", contact.LastName);
                    AddCommandParameter(cmd, "@COMPANY", contact.Company);
                    AddCommandParameter(cmd, "@DEPARTMENT", contact.Department);

                    string phone = string.Empty;
                    if (contact.PhoneNumbers != null)
                    {
                        contact.PhoneNumbers.TryGetValue(PhoneTypes.BusinessPhone, out phone);
                    }
                    AddCommandParameter(cmd, "@PHONE", phone);

                    string fax = string.Empty;
                    if (contact.FaxNumbers != null)
                    {
                        contact.FaxNumbers.TryGetValue(FaxTypes.BusinessFax, out fax);
                    }
                    AddCommandParameter(cmd, "@FAX", fax);

                    // The first Email entry is stored, or string.Empty when the list is null or
                    // empty.
                    AddCommandParameter(cmd, "@EMAIL", contact.Email == null ? string.Empty : contact.Email.Count > 0 ? contact.Email[0] : string.Empty);
                    AddCommandParameter(cmd, "@MOBILE", contact.MobileNumber);

                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succusfully added contact to shared address book for object '{0}'", ObjectId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("AddToShared:: Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the specified contact from the shared address book
        /// </summary>
        /// <param name="ContactId">Id of the contact to be deleted</param>
        public bool DeleteFromShared(string ContactId)
        {
            // Only the contact Id is needed. Unlike DeleteFromPersonal, no creator id is part of
            // the match, so the row is removed whoever created it.
            if (string.IsNullOrEmpty(ContactId))
            {
                _log.Error("DeleteFromShared:: Contact Id is null or empty!");
                return false;
            }

            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM tbAddressBookShared WHERE Id=@ID";
                    AddCommandParameter(cmd, "@ID", ContactId);
                    // The count of deleted rows is not read, so an Id with no row still reports
                    // true.
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succesfully delete contact '{0}' from shared address book ", ContactId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("DeleteFromShared:: Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delete all the contacts owned by the specified sharing user is deleted.
        /// </summary>
        /// <param name="ObjectId">Id of the owner to be deleted</param>
        /// <returns>True if successful</returns>
        public bool DeleteAllSharedContactCreatedByUser(string ObjectId)
        {
            // Logs before doing anything else. ObjectId is bound to the query as given, and the
            // catch below turns any database failure into false.
            _log.Info("Deleting all the contacts from the shared Address book created by {0}", ObjectId);
            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // Removes every shared row whose CreatorId equals the id stored by
                    // AddToShared. The parameter is named @ID even though it is compared with
                    // CREATORID.
                    cmd.CommandText = @"DELETE FROM tbAddressBookShared WHERE CREATORID=@ID";
                    AddCommandParameter(cmd, "@ID", ObjectId);
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Succesfully delete all contact created by '{0}' from shared address book ", ObjectId);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("DeleteAllSharedContactCreatedByUser:: Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets all the contacts in the shared address book in the database
        /// </summary>
        /// <returns>List of <seealso cref="Contact"/></returns>
        public IList<IContact> ListSharedAddressBook(string ObjectId)
        {
            // ObjectId filters nothing here: every shared row is returned, and the id only decides
            // each contact's Owner flag.
            List<IContact> lContacts = new List<IContact>();
            using (IDbCommand cmd = Connection.CreateCommand())
            {
                // CreatorId is selected only so it can be compared below; it is not copied onto
                // the contact.
                cmd.CommandText = @"SELECT Id, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile, CreatorId FROM tbAddressBookShared";

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Contact nextContact = new Contact();
                        nextContact.Id = reader.GetDBValue<string>("Id");
                        nextContact.FirstName = reader.GetDBValue<string>("FirstName");
                        nextContact.LastName = reader.GetDBValue<string>("LastName");
                        nextContact.Company = reader.GetDBValue<string>("Company");
                        nextContact.Department = reader.GetDBValue<string>("Department");

                        string phoneNumber = reader.GetDBValue<string>("Phone");
                        nextContact.PhoneNumbers[PhoneTypes.BusinessPhone] = phoneNumber;

                        string faxNumber = reader.GetDBValue<string>("Fax");
                        nextContact.FaxNumbers[FaxTypes.BusinessFax] = faxNumber;

                        nextContact.Email.Add(reader.GetDBValue<string>("Email"));

                        nextContact.MobileNumber = reader.GetDBValue<string>("Mobile");
                        // Owner is true only where the stored creator equals ObjectId under
                        // ordinal, case-sensitive string comparison. With ObjectId "u1", a row
                        // created by "u1" gives true and a row created by "u2" gives false.
                        nextContact.Owner = reader.GetDBValue<string>("CreatorId") == ObjectId;
                        lContacts.Add(nextContact);
                    }
                }

                _log.InfoFormat("Succesfully retrieved {0} shared address book contacts", lContacts.Count);
            }

            // Returns an empty list for an empty table; database errors propagate because there is
            // no catch.
            return lContacts;
        }

        /// <summary>
        /// Search the database using the criteria provided
        /// </summary>
        /// <param name="criteria">criteria to be used</param>
        /// <returns>List of <seealso cref="Contact"/></returns>
        public IList<IContact> SearchSharedAddressBook(string criteria)
        {
            // Searches across all shared rows. No user id is taken, so unlike
            // ListSharedAddressBook this method does not select CreatorId or set Owner.
            if (string.IsNullOrEmpty(criteria))
            {
                _log.Error("SearchSharedAddressBook:: criteria is null or empty!");
                return null;
            }

            List<IContact> lContacts = new List<IContact>();
            using (IDbCommand cmd = Connection.CreateCommand())
            {
                // Only the name test applies here, so the OR stands alone with no owner filter
                // around it. Case is ignored because UPPER is applied to both sides.
                cmd.CommandText = @"SELECT Id, FirstName, LastName, Company, Department, Phone, Fax, Email, Mobile FROM tbAddressBookShared WHERE UPPER(FIRSTNAME) LIKE UPPER(@CRITERIA) OR UPPER(LASTNAME) LIKE UPPER(@CRITERIA)";
                // Same substring wrapping as the personal search: "an" becomes "%an%", which
                // matches both "Hanson" and "Andrews".
                criteria = "%" +  criteria + "%";
                AddCommandParameter(cmd, "@CRITERIA", criteria);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Contact nextContact = new Contact();
                        nextContact.Id = reader.GetDBValue<string>("Id");
                        nextContact.FirstName = reader.GetDBValue<string>("FirstName");
                        nextContact.LastName = reader.GetDBValue<string>("LastName");
                        nextContact.Company = reader.GetDBValue<string>("Company");
                        nextContact.Department = reader.GetDBValue<string>("Department");

                        string phoneNumber = reader.GetDBValue<string>("Phone");
                        nextContact.PhoneNumbers[PhoneTypes.BusinessPhone] = phoneNumber;

                        string faxNumber = reader.GetDBValue<string>("Fax");
                        nextContact.FaxNumbers[FaxTypes.BusinessFax] = faxNumber;

                        nextContact.Email.Add(reader.GetDBValue<string>("Email"));

                        nextContact.MobileNumber = reader.GetDBValue<string>("Mobile");

                        lContacts.Add(nextContact);
                    }
                }

                _log.InfoFormat("Succesfully searched {0} shared address book contacts", lContacts.Count);
            }

            // Returns an empty list when nothing matches; null is returned only when the criteria
            // is empty.
            return lContacts;
        }

        /// <summary>
        /// Updates a specific contact
        /// </summary>
        /// <param name="contact">contact to be updated</param>
        /// <returns>true if the contact could be successfuly updated</returns>
        public bool UpdateToShared(IContact contact)
        {
            if (contact == null)
            {
                _log.Error("UpdateToShared:: contact is null!");
                return false;
            }

            // Rejected before any database work when the key is missing. Unlike AddToShared, this
            // method generates no GUID.
            if (string.IsNullOrEmpty(contact.Id))
            {
                _log.Error("UpdateToShared:: contact.id is null or empty!");
                return false;
            }

            try
            {
                using (IDbCommand cmd = Connection.CreateCommand())
                {
                    // The WHERE clause matches on Id alone, so the update applies whoever created
                    // the contact, and CreatorId is left unchanged.
                    cmd.CommandText = @"UPDATE tbAddressBookShared SET FirstName = @FIRSTNAME, LastName = @LASTNAME, Company = @COMPANY, Department = @DEPARTMENT, Phone = @PHONE, Fax = @FAX, Email = @EMAIL, Mobile = @MOBILE WHERE Id = @ID";
                    AddCommandParameter(cmd, "@ID", contact.Id);
                    AddCommandParameter(cmd, "@FIRSTNAME", contact.FirstName);
                    AddCommandParameter(cmd, "@LASTNAME", contact.LastName);
                    AddCommandParameter(cmd, "@COMPANY", contact.Company);
                    AddCommandParameter(cmd, "@DEPARTMENT", contact.Department);

                    string phone = string.Empty;
                    if (contact.PhoneNumbers != null)
                    {
                        contact.PhoneNumbers.TryGetValue(PhoneTypes.BusinessPhone, out phone);
                    }
                    AddCommandParameter(cmd, "@PHONE", phone);

                    string fax = string.Empty;
                    if (contact.FaxNumbers != null)
                    {
                        contact.FaxNumbers.TryGetValue(FaxTypes.BusinessFax, out fax);
                    }
                    AddCommandParameter(cmd, "@FAX", fax);
                    // Stores the first Email entry, or string.Empty when the list is null or
                    // empty, matching the insert.
                    AddCommandParameter(cmd, "@EMAIL", contact.Email == null ? string.Empty : contact.Email.Count > 0 ? contact.Email[0] : string.Empty);
                    AddCommandParameter(cmd, "@MOBILE", contact.MobileNumber);

                    // Affected rows are not counted, so an Id that matches no row still returns
                    // true.
                    cmd.ExecuteNonQuery();

                    _log.InfoFormat("Successfully updated contact to shared address book for id '{0}'", contact.Id);
                }
            }
            catch (System.Exception ex)
            {
                _log.ErrorFormat("UpdateToShared:: Exception {0}", ex);
                return false;
            }

            return true;
        }
        #endregion

        #endregion
    }
}
