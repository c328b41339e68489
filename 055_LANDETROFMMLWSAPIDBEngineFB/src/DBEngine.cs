/*
 * Stores and queries fax data in an embedded Firebird database: users, received faxes, the image
 * files those faxes share, and progress rows for outgoing faxes. Each method that touches the
 * database opens its own pooled connection through getConnection and disposes it before returning.
 * Exceptions are caught and logged, and failure is reported through the bool result. A FAX_IMAGES
 * row carries a REF_COUNT that SaveReceivedFax sets to its number of recipients; DeleteFax and
 * DeleteUserData decrement it and drop the image row when it reaches zero. Outgoing faxes get an
 * ID from GetSendFaxID, are changed with updateSendingFaxStatus, read with getSendingFaxStatus and
 * pruned by deleteSendingStatusOlderThan.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.Common.Logging;
using LANDETRO.FM.ML.WSAPI.Base;
using System.IO;

namespace LANDETRO.FM.ML.WSAPI.DBEngine.FB
{
    /// <summary>
    /// Serves as both the received-fax and the sending-fax store over one database; it keeps no
    /// instance fields, only the static logger and constants.
    /// </summary>
    public class DBEngine : IDBReceiveFaxes, IDBSendingFaxes
    {

        /// <summary>
        /// Shared by every instance and logs under the "WSAPI_DB" name.
        /// </summary>
        protected static ILogger _log = LogManager.GetLogger("WSAPI_DB");
        /// <summary>
        /// Base settings only: getConnection replaces the relative "Database=WSAPI\" part with a
        /// path under the product root and appends ClientLibrary, Application Name and Enlist, so
        /// this string is never opened as it stands. ServerType=1 selects the provider's embedded
        /// server, and pooled connections are recycled after a 15 second lifetime. The string ends
        /// with ';' so the appended settings parse as separate keys.
        /// </summary>
        private const string CONNECTIONSTRING = "ServerType=1;User=FM;Password=<password>;Dialect=3;Database=WSAPI\\WSAPI.fdb;Connection lifetime=15;Pooling=true;";

        /// <summary>
        /// Table names concatenated into SQL; several queries below spell the same names literally,
        /// so renaming a table means editing both the constants and those query strings.
        /// </summary>
        private const string WSAPIUSERSTABLE = "WSAPI_USERS";
        private const string FAXIMAGESTABLE = "FAX_IMAGES";
        private const string RECEIVEDFAXESTABLE = "RECEIVED_FAXES";
        private const string SENDINGFAXESTABLE = "SENDING_FAXES";


        /// <summary>
        /// Inserts a user row and returns true only when the insert ran. A null or empty name, a
        /// failed connection or any database error gives false, with the error logged.
        /// </summary>
        public bool AddUser(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                
                return false;
            }
            // Every user lookup in the received-fax methods lowercases the name too, so "Alice"
            // and "alice" resolve to the same row.
            username = username.ToLowerInvariant();
            using (FbConnection con = getConnection())
            {
                if (con == null)
                {
                    return false;
                }
               
                try
                {

                    // Any error from the insert, including one raised by a table constraint, lands
                    // in the catch below and turns into false.
                    using (FbCommand command = new FbCommand("INSERT INTO " + WSAPIUSERSTABLE + " (USERNAME) VALUES (@username)",
                        con))
                    {
                        
                        command.Parameters.AddWithValue("@username", username);

                        command.ExecuteNonQuery();

                        _log.InfoFormat("Added WS User '{0}' to table",username);
                        

                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("AddUser for '{0}' failed, exception: {1}", username, ex.Message);

                    return false;

                }
                
            }

            return true;
        }

        /// <summary>
        /// Returns true if the connection exists and is open.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool isConnected(FbConnection connection)
        {
            if (connection != null  && connection.State == ConnectionState.Open)
            {
                return true;
            }

            return false;
        }

        
        /// <summary>
        /// Opens a new connection on each call and returns null instead of throwing, which is why
        /// every caller checks for null and returns false. The caller owns the returned connection
        /// and disposes it through using, handing it back to the pool.
        /// </summary>
        protected FbConnection getConnection()
        {

            try
            {
                // The database and client library from the product root; named and not enlisted, as 010's.
                string root = LANDETRO.DorneNix.Common.FMDirectory.GetRootDirectory().Replace('\\', Path.DirectorySeparatorChar);
                // Worked example: with root "/opt/fm/" the result contains
                // "Database=/opt/fm/WSAPI/WSAPI.fdb;" and ends
                // "ClientLibrary=/opt/fm/fbembed.dll;Application Name=WSAPI;Enlist=false". Root is
                // joined without adding a separator, so it has to end with one. Backslashes in
                // root are first turned into the platform separator.
                FbConnection connection = new FirebirdSql.Data.FirebirdClient.FbConnection(CONNECTIONSTRING.Replace("Database=WSAPI\\", "Database=" + root + "WSAPI" + Path.DirectorySeparatorChar) + "ClientLibrary=" + root + "fbembed.dll;Application Name=WSAPI;Enlist=false");
                // A missing database file or client library throws here and is logged by the catch
                // below.
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed while opening DB Connection, exception: {0}", ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Requires metadata with a Recipients array and an existing image file. A ".fax" file is
        /// renamed to ".tif" before any database work; that rename is not part of the transaction.
        /// One transaction then inserts a single FAX_IMAGES row and one RECEIVED_FAXES row per
        /// recipient, creating users that do not exist yet. An empty Recipients array still commits
        /// an image row with REF_COUNT 0 and no fax rows.
        /// </summary>
        public bool SaveReceivedFax(DBReceivedFax FaxMetaData)
        {
            if (FaxMetaData == null || FaxMetaData.Recipients == null)
            {
                _log.Error("SaveReceivedFax:: Fax Meta Data is null");
                return false;
            }

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }
                /// Assert image file exists
                if (!System.IO.File.Exists(FaxMetaData.ImageFileName))
                {
                    _log.ErrorFormat("Fax image file does not exist. filename {0}", FaxMetaData.ImageFileName);
                    return false;
                }

                //// CHange .fax extension to .tif and move the file to the new name.
                try
                {
                    // Compared in lower case, so "in/42.FAX" also matches and becomes "in/42.tif".
                    // File.Move throws if the .tif name already exists, which ends in false before
                    // any row is written.
                    if (Path.GetExtension(FaxMetaData.ImageFileName).ToLower() == ".fax")
                    {
                        string newfilename = Path.ChangeExtension(FaxMetaData.ImageFileName, ".tif");
                        File.Move(FaxMetaData.ImageFileName, newfilename);
                        // Updated so the FILENAME stored in FAX_IMAGES and the caller's object
                        // both name the renamed file.
                        FaxMetaData.ImageFileName = newfilename;
                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("SaveReceivedFax failed changing extesion to .tif, exception: {0}", ex.Message);
                    return false;
                }

             
               
                
                // The image row, any new users and every fax row are committed together or not at
                // all.
                using (FbTransaction t = connection.BeginTransaction())
                {


                    try
                    {
                        // STEP 1. Add the file to the database. 
                        long imageid = 0;

                        // INSERT ... RETURNING ID hands back the generated key, which
                        // ExecuteScalar reads. REF_COUNT starts at the recipient count, e.g. 3
                        // recipients give 3, and each later per-recipient deletion subtracts one.
                        FbCommand cmd = new FbCommand("INSERT INTO " + FAXIMAGESTABLE + " (FILENAME, REF_COUNT) VALUES (@filename, @refcount) returning ID", connection, t);
                        cmd.Parameters.AddWithValue("@filename", FaxMetaData.ImageFileName);
                        // Duplicate names count separately: ["bob","BOB"] gives REF_COUNT 2 and
                        // two fax rows for the same user, so the count still matches the rows that
                        // point at this image.
                        cmd.Parameters.AddWithValue("@refcount", FaxMetaData.Recipients.Length);

                        imageid = Convert.ToInt64(cmd.ExecuteScalar());

                        cmd.Dispose();

                        // STEP 2, obtain usernames
                        foreach(string rcipient in FaxMetaData.Recipients)
                        {
                            // GEt USERID 

                            long userid = 0;
                            // Runs inside the transaction, so a user inserted for an earlier entry
                            // of this same fax is found when the name repeats.
                            cmd = new FbCommand("SELECT ID FROM "+ WSAPIUSERSTABLE+" WHERE USERNAME= @username", connection, t);
                            cmd.Parameters.AddWithValue("@username", rcipient.ToLowerInvariant());

                            using (FbDataReader reader = cmd.ExecuteReader())
                            {
                                // Creating the missing user inside the transaction means a
                                // rollback removes it along with the fax rows.
                                if (!reader.Read()) // User does not exist, create it
                                {
                                    FbCommand insertcmd = new FbCommand("INSERT INTO " + WSAPIUSERSTABLE + " (USERNAME) VALUES (@username) returning ID",
                                        connection, t);

                                    insertcmd.Parameters.AddWithValue("@username", rcipient.ToLowerInvariant());

                                    userid = Convert.ToInt32(insertcmd.ExecuteScalar());

                                    insertcmd.Dispose();
                                    _log.InfoFormat("Added WS User to table");
                                }
                                else
                                {
                                    userid = reader.GetInt64(0);
                                }


                            }
                            // The reader is closed and the command disposed before the next
                            // command is built on the same transaction.
                            cmd.Dispose();

                            string query = "INSERT INTO " + RECEIVEDFAXESTABLE + " (RECIPIENT_ID, RECEIVEDTIME, PAGES, HIGHRESOLUTION, REMOTEID, DTMF, IMAGE_REF) VALUES (@recipientid, @receivedtime, @pages, @highresolution, @remoteid, @dtmf, @faximagefile)";

                            cmd = new FbCommand(query, connection, t);

                            cmd.Parameters.AddWithValue("@recipientid", userid);
                            cmd.Parameters.AddWithValue("@receivedtime", FaxMetaData.ReceivedTime);
                            cmd.Parameters.AddWithValue("@pages", FaxMetaData.Pages);
                            // Resolution is stored as one character; the readers below map 'T' to
                            // High and any other first character to Low.
                            cmd.Parameters.AddWithValue("@highresolution", FaxMetaData.Resolution == DBFaxResolution.High ? 'T' : 'F');
                            cmd.Parameters.AddWithValue("@remoteid", FaxMetaData.RemoteID);
                            cmd.Parameters.AddWithValue("@dtmf", FaxMetaData.DTMF);
                            // Every recipient row points at the one shared image row created in
                            // step 1.
                            cmd.Parameters.AddWithValue("@faximagefile", imageid);

                            cmd.ExecuteNonQuery();
                            cmd.Dispose();


                        }

                        // Reached only after every recipient row was written; an exception in any
                        // iteration skips it.
                        t.Commit();

                        _log.Info("Receieved fax added");

                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("SaveReceivedFax writing to DB failed, exception: {0}", ex.Message);

                        // Undoes the image row, new users and fax rows; the file renamed to .tif
                        // keeps its new name.
                        t.Rollback();

                        return false;
                    }
                }



            }


            return true;
        }
 
        /// <summary>
        /// Removes a user and all of that user's received faxes, returning the removed faxes so the
        /// caller can deal with their files. A user that does not exist gives true and an empty
        /// array. In one transaction each fax row is deleted, its image REF_COUNT decremented, and
        /// the image row deleted at zero or the image file copied when other references remain. The
        /// user row goes last. A failure inside the transaction returns false with deletedfaxes
        /// left null.
        /// </summary>
        public bool DeleteUserData(string username, out DBReceivedFax[] deletedfaxes)
        {
            deletedfaxes = null;
            if (username == null || username == string.Empty)
            {
                _log.Error("DeleteUserData:: username is not valid");
                return false;
            }
            username = username.ToLowerInvariant();
            
            bool returnvalue = true;

            List<DBReceivedFax> data = new List<DBReceivedFax>();

            
            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                // Decides below whether the transaction runs; it is set false only when the lookup
                // finds no row.
                bool User = true;
                long UserID = -1;

                // GEt the USER

                try
                {
                
                    using (FbCommand selectuser = new FbCommand("SELECT ID FROM " + WSAPIUSERSTABLE + " WHERE USERNAME = @username", connection))
                    {
                        selectuser.Parameters.AddWithValue("@username", username);

                       

                        using (FbDataReader reader = selectuser.ExecuteReader())
                        {
                            // A missing user counts as nothing to delete, so the result stays true
                            // and the returned array is empty.
                            if (!reader.Read())
                            {
                                _log.WarnFormat("DeleteUserData:: User '{0}' to be deleted not found!", username);
                                returnvalue = true;
                                User = false;
                            }
                            else
                            {
                                UserID = reader.GetInt64(0);
                                User = true;

                                

                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("DeleteUserData failed, exception: {0}", ex.Message);
                    returnvalue = false;
                }


                if (User)
                {
                    FbTransaction trans = null;

                    // GET User Faxes
                    try
                    {
                        // trans lives outside the using block so the catch below can reach it to
                        // roll back.
                        trans = connection.BeginTransaction();
                        using (FbTransaction t = trans)
                        {

                            // The join brings each fax's image file name and IMAGE_REF, both
                            // needed to update the shared image row and to report the file.
                            string query = "select RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , " +
                                            " RECEIVED_FAXES.HIGHRESOLUTION , RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF, " +
                                            " FAX_IMAGES.FILENAME , RECEIVED_FAXES.IMAGE_REF " +
                                            "FROM RECEIVED_FAXES " +
                                            "INNER JOIN FAX_IMAGES ON RECEIVED_FAXES.IMAGE_REF = FAX_IMAGES.ID  " +
                                            "WHERE RECEIVED_FAXES.RECIPIENT_ID = @userid";


                            using (FbCommand selectfaxes = new FbCommand(query, connection, t))
                            {
                                selectfaxes.Parameters.AddWithValue("@userid", UserID);

                     
                                using (FbDataReader reader = selectfaxes.ExecuteReader())
                                {
                                    // Each row is deleted while this reader is still open; all
                                    // commands share the same connection and transaction.
                                    while(reader.Read()) // There might be more than one
                                    {
                                        DBReceivedFax fax = new DBReceivedFax();
                                        
                                        fax.ID = reader.GetInt64(0);
                                        fax.ReceivedTime = reader.GetDateTime(1);
                                        fax.Pages = reader.GetInt32(2);

                                        string resolution = reader.GetString(3);

                                        // Same 'T' to High mapping that SaveReceivedFax's 'T'/'F'
                                        // encoding feeds.
                                        fax.Resolution = resolution[0] == 'T' ? DBFaxResolution.High : DBFaxResolution.Low;

                                        fax.RemoteID = reader.GetString(4);
                                        fax.DTMF = reader.GetString(5);
                                        fax.ImageFileName = reader.GetString(6);

                                        // The returned fax names only this user, not the other
                                        // recipients that may share the image.
                                        fax.Recipients = new string[] {username};

                                        long imageid = reader.GetInt64(7);

                                        // Delete the record 
                                        using (FbCommand deleterecord = new FbCommand("DELETE FROM " + RECEIVEDFAXESTABLE + " WHERE ID = @faxid", connection, t))
                                        {
                                            deleterecord.Parameters.AddWithValue("@faxid", fax.ID);
                                            deleterecord.ExecuteNonQuery();
                                        }

                                        // Update the fax image records: decrement the reference count and get the remaining references back
                                        using (FbCommand deleteimagecmd = new FbCommand("UPDATE " + FAXIMAGESTABLE + " SET REF_COUNT = REF_COUNT - 1 WHERE ID = @imageid returning REF_COUNT", connection, t))
                                        {
                                            deleteimagecmd.Parameters.AddWithValue("@imageid", imageid);
                                            // This will return number of references.
                                             int refcount = Convert.ToInt32(deleteimagecmd.ExecuteScalar());
                                            
                                            // Example: an image shared by two users has REF_COUNT
                                            // 2; deleting this user returns 1, so the row stays
                                            // and the file is copied. With REF_COUNT 1 the result
                                            // is 0 and the image row is deleted here, while the
                                            // file on disk is left for the caller, reached through
                                            // the returned name.
                                            if (refcount < 1) // Delete --- Doing it here, because if we send an sql cmd to delete before 0 references the insert constraint in the receivedfaxes table will raise an exception
                                            {
                                                deleteimagecmd.CommandText = "DELETE FROM " + FAXIMAGESTABLE + " WHERE ID = @imageid";
                                                deleteimagecmd.ExecuteNonQuery();
                                            }
                                            else // PRobably other user in share has the fax
                                            {
                                                // This will keep the extension and insert refcount in the name right before the extension
                                                string newfilename = fax.ImageFileName.Insert(fax.ImageFileName.LastIndexOf('.'), refcount.ToString());

                                                // The image it is different than the one on the DB, to avoid FM removing the image from the DB while we are deleting the user and other user received the same fax

                                                System.IO.File.Copy(fax.ImageFileName, newfilename);

                                                // Example: "/faxes/42.tif" with refcount 1 becomes
                                                // "/faxes/421.tif". A name with no '.' makes Insert
                                                // throw, and File.Copy throws if the new name
                                                // exists; either ends in rollback and false.
                                                fax.ImageFileName = newfilename;
                                            }

                                            
                                        }

                                        // Collected in memory only; deletedfaxes receives the list
                                        // after the transaction commits.
                                        data.Add(fax); // Add fax to temp Deleted data variable.

                                    }
                                }
                                
                            }
                            // Deleted after all of the user's fax rows, within the same
                            // transaction.
                            using (FbCommand deleteusercmd = new FbCommand("DELETE FROM " + WSAPIUSERSTABLE + " WHERE ID = @userid", connection, t))
                            {
                                deleteusercmd.Parameters.AddWithValue("@userid", UserID);
                                deleteusercmd.ExecuteNonQuery();
                            }

                            // Fax rows, image updates and the user row become permanent together
                            // here.
                            trans.Commit(); // Commit deletion

                            _log.InfoFormat("DeleteUserData:: User '{0}' deleted", username);
                        }

                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("DeleteUserData failed, exception: {0}", ex.Message);

                        // A failing rollback is only logged, so the method still returns false
                        // instead of throwing.
                        if (trans != null)
                        {
                            try
                            {
                                trans.Rollback();
                            }
                            catch (Exception rollbackex)
                            {
                                _log.ErrorFormat("DeleteUserData rollback failed, exception: {0}", rollbackex.Message);
                            }
                        }
                        
                        return false;
                    }

                    // Releases the transaction object after a successful commit.
                    if (trans != null)
                    {
                        trans.Dispose();
                    }
                    
                }

                // Empty when the user had no faxes or was not found.
                deletedfaxes = data.ToArray(); // This could be empty array. 
            }

            return returnvalue;

        }
       

        /// <summary>
        /// Lists a user's received faxes oldest first, without image file names or recipients. With
        /// usepaging, at most pagesize rows are returned, always counted from the oldest, since
        /// there is no offset. A pagesize of zero or less gives an empty array. An unknown user
        /// gives true and an empty array; false means a bad name, no connection or a failed query.
        /// </summary>
        public bool GetAllFaxesForUser(string username, out DBReceivedFax[] faxes, bool usepaging, int pagesize)
        {
            faxes = null;
            if (username == null || username == string.Empty)
            {
                _log.Error("GetAllFaxesForUser:: username is not valid");

                return false;
            }

            username = username.ToLowerInvariant();

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                

                try
                {
                    string query = "select RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , RECEIVED_FAXES.HIGHRESOLUTION , " +
                                   "RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF " +
                                    "FROM RECEIVED_FAXES INNER JOIN WSAPI_USERS ON RECEIVED_FAXES.RECIPIENT_ID = WSAPI_USERS.ID " +
                                    "WHERE WSAPI_USERS.USERNAME = @username ORDER BY RECEIVED_FAXES.receivedtime";


                    using (FbCommand command = new FbCommand(query, connection))
                    {
                    

                        command.Parameters.AddWithValue("@username", username);

                        using (FbDataReader reader = command.ExecuteReader())
                        {
                            List<DBReceivedFax> faxeslist = new List<DBReceivedFax>();

                            int count = 0;

                            while (reader.Read())
                            {
                                // Example: 25 faxes with pagesize 10 return the 10 oldest; reading
                                // stops here instead of filtering in SQL.
                                if (usepaging && count >= pagesize)
                                {
                                    break;
                                }
                                DBReceivedFax fax = new DBReceivedFax();

                                fax.ID = reader.GetInt64(0);
                                fax.ReceivedTime = reader.GetDateTime(1);
                                fax.Pages = reader.GetInt32(2);

                                string resolution = reader.GetString(3);

                                // Maps the stored 'T'/'F' character back to the resolution enum.
                                fax.Resolution = resolution[0] == 'T' ? DBFaxResolution.High : DBFaxResolution.Low;

                                fax.RemoteID = reader.GetString(4);
                                fax.DTMF = reader.GetString(5);

                                faxeslist.Add(fax);
                                count++;

                            }

                            // The count logged is the number returned, which paging may have cut
                            // short.
                            _log.InfoFormat("Listed {0} faxes for user {1}", faxeslist.Count, username);

                            faxes = faxeslist.ToArray();
                            
                        }
                    }

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("GetAllFaxesForUser failed, username: '{0}', exception '{1}'",
                        username, ex.Message);
                    return false;

                }
                
            }

            return true;
        }

        /// <summary>
        /// Returns the oldest matching fax with its image file name, or leaves resultfax null when
        /// none matches. Both outcomes return true, so callers tell them apart by checking
        /// resultfax for null. False is returned only for an empty name, no connection or a failed
        /// query.
        /// </summary>
        public bool GetNextFaxForUser(string username, NextFaxSearchCriteria criteria, string value, out DBReceivedFax resultfax)
        {
            resultfax = null;
            bool returnvalue = true;
            if (username == null || username == string.Empty)
            {
                _log.Error("GetNextFaxForUser:: username is not valid");

                return false;
            }

            username = username.ToLowerInvariant();

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }



                try
                {
                    using (FbCommand command = new FbCommand())
                    {
                        command.Connection = connection;

                        string query = string.Empty;
                        // RemoteID and DTMF add a filter on value; any other criteria ignores
                        // value and takes the user's oldest fax. FIRST 1 with ORDER BY
                        // receivedtime keeps only the oldest row.
                        switch (criteria)
                        {
                            case NextFaxSearchCriteria.RemoteID:
                                query = "select FIRST 1 RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , RECEIVED_FAXES.HIGHRESOLUTION , " +
                                  "RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF , FAX_IMAGES.FILENAME " +
                                   "FROM RECEIVED_FAXES " +
                                   "INNER JOIN WSAPI_USERS ON RECEIVED_FAXES.RECIPIENT_ID = WSAPI_USERS.ID " +
                                   "INNER JOIN FAX_IMAGES ON RECEIVED_FAXES.IMAGE_REF = FAX_IMAGES.ID " +
                                   "WHERE WSAPI_USERS.USERNAME = @username AND RECEIVED_FAXES.REMOTEID = @remoteid ORDER BY RECEIVED_FAXES.receivedtime";

                                command.Parameters.AddWithValue("@username", username);
                                command.Parameters.AddWithValue("@remoteid", value);
                                break;

                            case NextFaxSearchCriteria.DTMF:
                                query = "select FIRST 1 RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , RECEIVED_FAXES.HIGHRESOLUTION , " +
                                 "RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF , FAX_IMAGES.FILENAME " +
                                  "FROM RECEIVED_FAXES " +
                                  "INNER JOIN WSAPI_USERS ON RECEIVED_FAXES.RECIPIENT_ID = WSAPI_USERS.ID " +
                                  "INNER JOIN FAX_IMAGES ON RECEIVED_FAXES.IMAGE_REF = FAX_IMAGES.ID " +
                                  "WHERE WSAPI_USERS.USERNAME = @username AND RECEIVED_FAXES.DTMF = @dtmf ORDER BY RECEIVED_FAXES.receivedtime";
                                command.Parameters.AddWithValue("@username", username);
                                command.Parameters.AddWithValue("@dtmf", value);
                                break;

                            default:
                                query = "select FIRST 1 RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , RECEIVED_FAXES.HIGHRESOLUTION , " +
                                 "RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF , FAX_IMAGES.FILENAME " +
                                  "FROM RECEIVED_FAXES " +
                                  "INNER JOIN WSAPI_USERS ON RECEIVED_FAXES.RECIPIENT_ID = WSAPI_USERS.ID " +
                                  "INNER JOIN FAX_IMAGES ON RECEIVED_FAXES.IMAGE_REF = FAX_IMAGES.ID " +
                                  "WHERE WSAPI_USERS.USERNAME = @username ORDER BY RECEIVED_FAXES.receivedtime";

                                command.Parameters.AddWithValue("@username", username);
                                break;

                        }


                        command.CommandText = query;

                        using (FbDataReader reader = command.ExecuteReader())
                        {
                            // Only one row can come back because of FIRST 1.
                            if (reader.Read())
                            {



                                resultfax = new DBReceivedFax();

                                resultfax.ID = reader.GetInt64(0);
                                resultfax.ReceivedTime = reader.GetDateTime(1);
                                resultfax.Pages = reader.GetInt32(2);

                                string resolution = reader.GetString(3);

                                resultfax.Resolution = resolution[0] == 'T' ? DBFaxResolution.High : DBFaxResolution.Low;

                                resultfax.RemoteID = reader.GetString(4);
                                resultfax.DTMF = reader.GetString(5);
                                resultfax.ImageFileName = reader.GetString(6);

                                returnvalue = true;
                                _log.InfoFormat("GetNextFaxForUser fetched fax ID:{0}", resultfax.ID);


                            }
                            else
                            {
                                // No matching fax is still a successful call; resultfax stays
                                // null.
                                returnvalue = true;

                                _log.Info("GetNextFaxForUser no fax found") ;

                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("GetNextFaxForUser failed, username: '{0}', criteria: {1}, Value: '{2}', exception '{3}'",
                        username, criteria.ToString(), value, ex.Message);
                    return false;

                }
                
            }

            return returnvalue;
        }

        /// <summary>
        /// Deletes one received fax only if it belongs to the named user, checked in the DELETE
        /// itself through the subquery on WSAPI_USERS. The image's REF_COUNT is decremented in the
        /// same transaction, and at zero the image row is deleted and, when deleteimage is true,
        /// its file too. A fax ID that does not exist or belongs to someone else gives false after
        /// an empty commit.
        /// </summary>
        public bool DeleteFax(string username, long FaxID, bool deleteimage)
        {
            if (username == null || username == string.Empty)
            {
                _log.Error("DeleteFax:: username is not valid");

                return false;
            }

            username = username.ToLowerInvariant();

            bool returnvalue = true;
            using (FbConnection connection = getConnection())
            {
                
                if (connection == null)
                {
                    return false;
                }

                // Started before the try so the delete and the reference-count update share one
                // transaction, and so the catch and finally can reach it.
                FbTransaction trans = connection.BeginTransaction();

                try
                {


                    // Delete the received fax, this query will only delete if the fax ID belongs to the user
                    // Return the IMAGE_REF so things can be cleaned up
                    string query = "DELETE FROM RECEIVED_FAXES " +
                                        "WHERE RECEIVED_FAXES.RECIPIENT_ID IN ( " +
                                        "SELECT ID " +
                                        "FROM WSAPI_USERS " +
                                        "WHERE WSAPI_USERS.USERNAME = @username " +
                                      ") " +
                                      "AND RECEIVED_FAXES.ID = @faxid returning IMAGE_REF";


                    using (FbCommand command = new FbCommand(query, connection, trans))
                    {
                        command.Parameters.AddWithValue("@username", username);
                        command.Parameters.AddWithValue("@faxid", FaxID);

                        object rowimageref = command.ExecuteScalar();


                        // A DBNull IMAGE_REF from RETURNING is taken to mean no row matched both
                        // the fax ID and the user.
                        if (rowimageref != System.DBNull.Value)//Delete cleared the element
                        {
                            long imageid = Convert.ToInt64(rowimageref);
                            using (FbCommand deleteimagecmd = new FbCommand("UPDATE " + FAXIMAGESTABLE + " SET REF_COUNT = REF_COUNT - 1 WHERE ID = @imageid returning REF_COUNT", connection, trans))
                            {
                                deleteimagecmd.Parameters.Clear();
                                deleteimagecmd.Parameters.AddWithValue("@imageid", imageid);
                                // This will return number of references.
                                int refcount = Convert.ToInt32(deleteimagecmd.ExecuteScalar());
                                // Example: a fax received by two users has REF_COUNT 2; the first
                                // DeleteFax leaves 1 and keeps the image, the second reaches 0 and
                                // removes the image row.
                                if (refcount < 1) // Delete --- Doing it here, because if we send an sql cmd to delete before 0 references the insert constraint in the receivedfaxes table will raise an exception
                                {
                                    deleteimagecmd.CommandText = "DELETE FROM " + FAXIMAGESTABLE + " WHERE ID = @imageid returning FILENAME";

                                    // RETURNING FILENAME supplies the path of the image row just
                                    // removed, for the optional file deletion below.
                                    string image = Convert.ToString(deleteimagecmd.ExecuteScalar());

                                    // With deleteimage false the file stays on disk even though no
                                    // row refers to it any more.
                                    if (deleteimage)
                                    {
                                        if (System.IO.File.Exists(image))
                                        {
                                            System.IO.File.Delete(image);
                                        }
                                    }
                                }


                            }
                            _log.InfoFormat("Fax {0} for user '{1}' deleted", FaxID, username);
                            returnvalue = true;
                        }
                        else
                        {
                            _log.InfoFormat("No record found with fax id {0} pertaining to user '{1}'", FaxID, username);
                            // No match is reported as false, yet the transaction is still
                            // committed since nothing changed.
                            returnvalue = false;
                        }
                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("DeleteFax failed, exception: {0}", ex.Message);

                    // Undoes the fax deletion and the REF_COUNT change together.
                    trans.Rollback();
                    return false;
                }
                
                finally
                {
                    if(trans != null)
                    {
                        trans.Dispose();
                    }
                }
                
            }

            return returnvalue;
        }

        /// <summary>
        /// Passing NotificationStatus.All returns every older fax, whatever its status. The
        /// comparison is strictly less than the given date.
        /// </summary>
        public bool GetFaxesOlderThanDate(DateTime date, NotificationStatus notification, out DBReceivedFax[] faxes)
        {
            
            // Stays null on every failure path; an empty array means the query ran and found
            // nothing.
            faxes = null;
            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                try
                {
                    // Joining WSAPI_USERS adds the recipient's name, so a fax shared by several
                    // users appears once per user, each with its own single-element Recipients.
                    string query = "select RECEIVED_FAXES.ID , RECEIVED_FAXES.RECEIVEDTIME , RECEIVED_FAXES.PAGES , RECEIVED_FAXES.HIGHRESOLUTION , " +
                                     "RECEIVED_FAXES.REMOTEID , RECEIVED_FAXES.DTMF , FAX_IMAGES.FILENAME , WSAPI_USERS.USERNAME " +
                                    "FROM RECEIVED_FAXES " +
                                    "INNER JOIN WSAPI_USERS ON RECEIVED_FAXES.RECIPIENT_ID = WSAPI_USERS.ID " +
                                       "INNER JOIN FAX_IMAGES ON RECEIVED_FAXES.IMAGE_REF = FAX_IMAGES.ID " +
                                    "WHERE RECEIVED_FAXES.RECEIVEDTIME < @receivedtime"; 

                    using (FbCommand cmd = new FbCommand(query,connection))
                    {
                        cmd.Parameters.AddWithValue("@receivedtime", date);

                        if(notification != NotificationStatus.All) // Filter on the notification status only when one is given
                        {
                            // Appended after the WHERE clause so it narrows the date filter with
                            // AND; the status is stored as the enum's integer value.
                            cmd.CommandText += " AND RECEIVED_FAXES.NOTIFICATION_STATUS = @notification";
                            cmd.Parameters.AddWithValue("@notification", (int)notification);

                        }


                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            List<DBReceivedFax> faxeslist = new List<DBReceivedFax>();

                            while (reader.Read())
                            {
                                DBReceivedFax fax = new DBReceivedFax();

                                fax.ID = reader.GetInt64(0);
                                fax.ReceivedTime = reader.GetDateTime(1);
                                fax.Pages = reader.GetInt32(2);

                                string resolution = reader.GetString(3);

                                fax.Resolution = resolution[0] == 'T' ? DBFaxResolution.High : DBFaxResolution.Low;

                                fax.RemoteID = reader.GetString(4);
                                fax.DTMF = reader.GetString(5);
                                fax.ImageFileName = reader.GetString(6);

                                // Only the user on this row, not every recipient of the shared
                                // image.
                                fax.Recipients = new string[] { reader.GetString(7) };

                                
                                faxeslist.Add(fax);

                            }

                            // The log shows the date in short local format, which can hide seconds
                            // the query compared on.
                            _log.InfoFormat("Listed {0} faxes older than {1} with notification {2}", faxeslist.Count, date.ToShortDateString() + " " + date.ToShortTimeString(), notification.ToString());

                            faxes = faxeslist.ToArray();

                        }
                    }

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("GetFaxesOlderThanDate failed, date: '{0}', exception '{1}'",
                        date.ToShortDateString() + " " + date.ToShortTimeString(), ex.Message);
                    return false;

                }

            }

            return true;
        }

        /// <summary>
        /// Sets one notification status on every given fax in a single transaction: all updates
        /// commit or none do. A null or empty array returns true without opening a connection. IDs
        /// with no matching row update nothing and raise no error, and repeated IDs are simply
        /// updated again.
        /// </summary>
        public bool setFaxesNotificationStatus(DBReceivedFax[] faxes, NotificationStatus status)
        {
            
            bool returnvalue = true;

            if(faxes == null ||  faxes.Length == 0)
            {
                return true;
                
            }

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }
                FbTransaction trans = connection.BeginTransaction();
                try
                {
                    

                    using (FbCommand cmd = new FbCommand("UPDATE RECEIVED_FAXES SET NOTIFICATION_STATUS = @notification WHERE RECEIVED_FAXES.ID = @faxid", connection, trans))
                    {
                        // Created once with a BIGINT type; the loop only swaps its value, so the
                        // same command runs once per fax.
                        cmd.Parameters.Add("@faxid", FbDbType.BigInt); // Create parameter

                        // The status value is the same for every fax, so it is set once outside
                        // the loop.
                        cmd.Parameters.AddWithValue("@notification", (int)status);

                        foreach(DBReceivedFax fax in faxes)
                        {
                            cmd.Parameters[("@faxid")].Value = fax.ID;
                            
                            cmd.ExecuteNonQuery();
                            
                        }
                        // Reached only if every update succeeded; any exception skips it and rolls
                        // back the earlier updates.
                        trans.Commit();
                        _log.Info("faxes notification status updated");
                    }
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Update fax notification status failed, exception: {0}", ex.Message);
                    trans.Rollback();
                    return false;
                }

                finally
                {
                    if(trans != null)
                    {
                        trans.Dispose();
                    }
                }

            }


            return returnvalue;
        }

        /// <summary>
        /// Creates the progress row for a new outgoing fax and returns its database ID. That ID is
        /// the one the update and get calls take. The row records username as the job's owner.
        /// </summary>
        public bool GetSendFaxID(string username, out long FaxID)
        {
            // Stays 0 whenever false is returned.
            FaxID = 0;
            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                try
                {
                    long id = 0;
                    using (FbCommand cmd = new FbCommand("INSERT INTO " + SENDINGFAXESTABLE + " (STATUS, CURRENTPAGE, TOTALPAGES, LASTUPDATED, USERNAME) VALUES (@status, @currentpage, @totalpages, @lastupdated, @username) returning ID", connection))
                    {
                        // A new job starts as Queued with -1 page counts, the same -1 that
                        // updateSendingFaxStatus treats as "leave this column unchanged".
                        cmd.Parameters.AddWithValue("@status", (int)LANDETRO.FM.ML.WSAPI.Base.SendStatus.Queued);
                        cmd.Parameters.AddWithValue("@currentpage", (int) -1);
                        cmd.Parameters.AddWithValue("@totalpages", (int)-1);
                        // Local time, like the LASTUPDATED values written later;
                        // deleteSendingStatusOlderThan compares against this column, so its
                        // argument should be local time too.
                        cmd.Parameters.AddWithValue("@lastupdated", DateTime.Now);
                        cmd.Parameters.AddWithValue("@username", username);



                        // RETURNING ID gives the key the update and get calls take afterwards.
                        id = Convert.ToInt64(cmd.ExecuteScalar());

                        FaxID = id;
                    }
                    

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("GetSendFaxID failed, exception {0}", ex.Message);

                    return false;
                }
            }

            return true;

        }


        /// <summary>
        /// Updates a sending-fax row by ID, writing only the fields that differ from their "not
        /// set" markers: NotSet status, -1 pages and an empty RemoteID. LASTUPDATED is always
        /// refreshed to now. The row's owner is not checked, and an ID with no row still returns
        /// true because the affected-row count is ignored.
        /// </summary>
        public bool updateSendingFaxStatus(long FaxID, DBFaxSendStatus status)
        {

            if (status == null)
            {
                _log.Error("updateSendingFaxStatus:: status is null");
                
                return false;
            }

            // All four fields at their markers means there is nothing to write, so the call is
            // refused instead of only touching LASTUPDATED.
            if (status.Status == SendStatus.NotSet && status.CurrentPage == -1 && status.TotalPages == -1 && status.RemoteID == string.Empty)
            { 
                _log.ErrorFormat("updateSendingFaxStatus:: no updated status for ID: {0}", status.ID);
                return false;
            }
            

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                try
                {
                    // This function will update only what it has been passed.
                    using (FbCommand cmd = new FbCommand())
                    {
                        cmd.Connection = connection;

                        // LASTUPDATED comes first so every optional clause below can start with a
                        // comma. Example: only CurrentPage = 3 set gives "UPDATE SENDING_FAXES SET
                        // LASTUPDATED = @now , CURRENTPAGE = @currentpage  WHERE ID = @faxid".
                        StringBuilder query = new StringBuilder("UPDATE " + SENDINGFAXESTABLE + " SET LASTUPDATED = @now ");

                        cmd.Parameters.AddWithValue("@now", DateTime.Now);

                        if (status.Status != SendStatus.NotSet)
                        {
                            query.Append(", STATUS = @status ");

                            cmd.Parameters.AddWithValue("@status", (int)status.Status);
                        }

                        if (status.CurrentPage != -1)
                        {
                            query.Append(", CURRENTPAGE = @currentpage ");

                            cmd.Parameters.AddWithValue("@currentpage", status.CurrentPage);
                        }

                        if (status.TotalPages != -1)
                        {
                            query.Append(", TOTALPAGES = @totalpages ");

                            cmd.Parameters.AddWithValue("@totalpages", status.TotalPages);
                        }

                        if (status.RemoteID != string.Empty)
                        {
                            query.Append(", REMOTEID = @remoteid ");
                            cmd.Parameters.AddWithValue("@remoteid", status.RemoteID);
                        }

                        // The WHERE clause is appended last, after every optional SET clause.
                        query.Append(" WHERE ID = @faxid");

                        cmd.Parameters.AddWithValue("@faxid", FaxID);

                        cmd.CommandText = query.ToString();
                        cmd.ExecuteNonQuery();

                    }

                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("updateSendingFaxStatus failed, exception {0}", ex.Message);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one sending-fax row, matching both the ID and the username recorded by
        /// GetSendFaxID, so a user only sees their own jobs. The username is compared as given,
        /// with no lowercasing.
        /// </summary>
        public bool getSendingFaxStatus(string username, long FaxID, out DBFaxSendStatus faxstatus)
        {
            faxstatus = null;

            bool returnvalue = true;

            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                try
                {
                    using (FbCommand cmd = new FbCommand("SELECT STATUS, CURRENTPAGE, TOTALPAGES, REMOTEID FROM " + SENDINGFAXESTABLE + " WHERE ID = @faxid AND USERNAME = @username ", connection))
                    {
                        cmd.Parameters.AddWithValue("@faxid", FaxID);
                        cmd.Parameters.AddWithValue("@username", username);

                        using (FbDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                //CREATE new object
                                faxstatus = new DBFaxSendStatus();
                                // STATUS holds the enum's integer value, cast back here.
                                faxstatus.Status = (SendStatus)reader.GetInt32(0);
                                faxstatus.CurrentPage = reader.GetInt32(1);
                                faxstatus.TotalPages = reader.GetInt32(2);
                                faxstatus.RemoteID = reader.GetString(3);
                                // The ID comes from the argument, since the SELECT does not return
                                // it.
                                faxstatus.ID = FaxID;
                            }
                            else
                            {
                                // An unknown ID, or one that another user owns, returns false with
                                // faxstatus left null. A failed query also returns false.
                                returnvalue = false;
                            }



                        }
                    }

                }

                catch (Exception ex)
                {
                    _log.ErrorFormat("getSendingFaxStatus failed, exception {0}", ex.Message);

                    return false;
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Removes sending-fax rows whose LASTUPDATED is strictly earlier than when. Each status
        /// update refreshes LASTUPDATED, so jobs still being updated keep their rows while idle
        /// ones age out. Deleting no rows still returns true.
        /// </summary>
        public bool deleteSendingStatusOlderThan(DateTime when )
        {
            using (FbConnection connection = getConnection())
            {
                if (connection == null)
                {
                    return false;
                }

                try
                {
                    using (FbCommand cmd = new FbCommand("DELETE FROM SENDING_FAXES WHERE LASTUPDATED < @lastupdated", connection))
                    {
                        cmd.Parameters.AddWithValue("@lastupdated", when);
                        // The number of rows deleted is not checked or returned.
                        cmd.ExecuteNonQuery();

                    }

                }

                catch (Exception ex)
                {
                    _log.ErrorFormat("deleting Sending Fax Status failed, exception: {0}", ex.Message);

                    return false;
                }
            }

            return true;
        }

  
    }
}
