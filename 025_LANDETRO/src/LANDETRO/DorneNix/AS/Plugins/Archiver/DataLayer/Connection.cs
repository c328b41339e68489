using System;
using System.Text;

using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.UserManagement;
using LANDETRO.DorneNix.UserManagement.Service;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.AS.Plugins.Archiver.Res;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.AS.Plugins.Archiver.DataLayer
{
    // Connection class is supposed be a bridge
    // between the IDataDestination interface and the
    // rest of the archiver (i.e. you never manager
    // IDataDestination instances, just Connection instances).
    //
    public class Connection : IConnection, IDisposable
    {
        #region Variables

        private static readonly int _WARINING_SIZE_INCREMENT = 500; // in MB
        private bool _disposedValue = false;                        // for IDisposable
        private bool _metaOnly = false;                             // meta-data only (suppress the IdataDestination interface creation)
        private bool _sizeCallbacks = true;                         // disable or enable size exceeded/warning callbacks (Yes/No)
        private bool _warned = false;                               // indicates if connection warning has already been notified
        private int _failedConnectionAttempts = 0;                  // count number of consecutive failed connection attempts
        
        private ILogger _logger = null;

        #endregion

        #region Properties

        public IConnectionString ConnectionString { get; private set; }
        public IDataDestination Destination { get; private set; }
        public bool Reporting { get; private set; }
        public bool Archiving { get; private set; }
        public bool isConnected { get { return Destination != null; } }
        public bool isMetaOnly { get { return _metaOnly; } }

        #endregion

        #region Constructors / Destructors

        // Create a disconnected connection
        public Connection(ILogger logger, IConnectionString connstr, bool metaonly = false, Boolean sizeCallbacks=true)
        {
            Destination = null;
            ConnectionString = connstr;
            _logger = logger;
            _metaOnly = metaonly;
            _sizeCallbacks = sizeCallbacks;
        }

        #endregion

        #region Member functions.

        /// <summary>
        /// Connect to the archive database (as defined in Connection manager parameters).
        /// </summary>
        public bool Connect() {
            bool success = true;

            if (Destination != null) {
                Disconnect();
            }

            _logger.InfoFormat("Connection::Connecting -----------> [{0}]", ConnectionString.URI );

            try {

                Exception exception = null;

                // Only a Firebird archive outside meta-only mode gets the dual connector, which
                // pairs the archive with the Firebird meta-data connection. Every other case,
                // including meta-only Firebird, opens the connection string directly.
                if (_metaOnly == false && ConnectionString.DataStoreType == EnumDataStoreType.FireBird) {

                    Destination = FactoryDataConnection.GetFBDuelConnector(
                       DorneNixConfiguration.GetFirebirdMetaConnection(),
                       ConnectionString,
                       out exception
                    );

                } else {

                    Destination = FactoryDataConnection.GetDataDestination(
                       ConnectionString
                    );

                }

                // A null destination goes to the catch below, which notifies, logs and
                // disconnects, so Connect returns false with isConnected false.
                if (Destination == null)
                    throw new Exception("Invalid connection value returned.");
                

                // when the archive database could not be reached, notify the user and stop
                // archiving to it; the meta-data connection is kept.
                if (exception != null) {
                    _logger.ErrorFormat("Connection::Connect: failed to connect to archive database for [{0}], exception: [{1}]", ConnectionString.DataStoreType, exception.Message);
                    NotifyConnectionLost();
                    Archiving = false;
                }
                else if (_metaOnly)
                {
                    _logger.Info("Connection::Connect: connection is META ONLY.");
                    Archiving = false;
                    // A successful connect resets the failure counter and the warned flag, so a
                    // later outage notifies the administrators again.
                    _failedConnectionAttempts = 0;
                    _warned = false;
                }
                else
                {
                    Archiving = true;
                    _failedConnectionAttempts = 0;
                    _warned = false;
                }

                // Reporting follows the storage type the destination reports, not
                // ConnectionString.DataStoreType, since a dual connector may report a different
                // type than its string.
                if (Destination.GetUnderlyingStorageType == EnumDataStoreType.MArc)
                {
                    Reporting = false;
                }
                else if (Destination.GetUnderlyingStorageType == EnumDataStoreType.FireBird)
                {

                    Reporting = true;
                    // Only Firebird destinations get size callbacks, and the cast assumes every
                    // Firebird destination implements IArchiveConnection. If the cast fails, the
                    // catch below tears the connection down.
                    if (_sizeCallbacks)
                    {
                        _logger.Info("Connection::Connect: size warning callbacks enabled.");
                        ((IArchiveConnection)Destination).EnableSizeExceedCallback(ExceededCallback, 0);
                        ((IArchiveConnection)Destination).EnableSizeWarningCallback(WarningCallback, 0);
                    }
                }
                else
                {
                        Reporting = true;
                }

            }
            catch (Exception e)
            {
                // Every failure path ends disconnected, with Destination null and Archiving and
                // Reporting false.
                success = false;

                NotifyConnectionLost();
                _logger.ErrorFormat("Connection::Connect: invalid connection. [{0}]", ConnectionString.DataStoreType);
                _logger.ErrorFormat("Connection::Connect::Exception: {0}", e.Message);
                Disconnect();
            }

            return success;
        }

        /// <summary>
        /// This is safe to call repeatedly. It always clears the flags, even when nothing is
        /// connected.
        /// </summary>
        public void Disconnect() {
            if (Destination != null) {
                _logger.InfoFormat("Connection::Disconnect: [{0}]", ConnectionString.DataStoreType );
                Destination.Dispose();
            }
            Destination = null;
            Archiving = false;
            Reporting = false;
        }


        // fired when the datastore size reaches the warning limit. The administrators are notified
        // each time the size grows by another 500 MB, and the next warning size is stored with the
        // connection status.
        private void WarningCallback(int size, int limit)
        {
            // Both size callbacks lock on this connection, so the NextWarningSize and Locked
            // checks and updates don't interleave when callbacks run at the same time.
            bool notify = false;

            lock (this)
            {

                notify = false;

                // if size is beyond the warning limit
                if (size >= limit)
                {

                    // Increment the next warning size by 500 MB, until the limit is reached: store 
                    // the 'next_warning_size' into the configuration file for the firebird database. 
                    //
                    if (size >= ConnectionString.NextWarningSize)
                    {
                        ConnectionString.NextWarningSize = size + _WARINING_SIZE_INCREMENT;
                        _logger.WarnFormat("Connection::WarningCallback: reached datastore warning limit. [datastore: {0}] [uri: {1}] [current size: {2}] [warning limit: {3}]", Destination.GetUnderlyingStorageType, ConnectionString.URI, size, limit);

                        // Unlike ExceededCallback, this passes a fixed limit of 10240 to the email
                        // instead of the limit argument.
                        SendEmail(false, size, 10240);
                        notify = true;
                    }

                }
                else if (ConnectionString.NextWarningSize > 0) {
                    // if the database was being restricted by a disk limit, and now its no longer
                    // restricted, it may complete from within the warning level. In that case, we
                    // just have to reset the 'next warning size' marker.
                    ConnectionString.NextWarningSize = 0;
                    _logger.WarnFormat("Connection::WarningCallback: did not reach datastore warning limit (reseting). [datastore: {0}] [uri: {1}] [current size: {2}] [warning limit: {3}]", Destination.GetUnderlyingStorageType, ConnectionString.URI, size, limit);

                    notify = true;
                }


                // The marker is persisted only when it changed. If the save fails, a restart
                // reloads the old marker and may repeat the email, as the log text says.
                if (notify)
                {
                    try
                    {
                        DorneNixConfiguration.EditExistingConnectionStatus(ConnectionString);
                    }
                    catch (Exception)
                    {
                        _logger.ErrorFormat("Connection::WarningCallback::Exception: failed to edit datastore record for connection, duplicate email notifications may occur.");
                    }
                }

            }
        }


        // a connection has been lost between the database and archiver, notify the administrator.
        public void NotifyConnectionLost() {
            // Only one notification is sent per outage, until a successful Connect clears _warned.
            if (_warned == false) {
                if (ConnectionString.DataStoreType == EnumDataStoreType.FireBird)
                {
                    // immediately send email
                    SendEmail_ConnectionProblem(ConnectionString);
                    _warned = true;
                }
                else
                {
                    // wait a while before sending email
                    _failedConnectionAttempts++;
                    // For non-Firebird stores, the email goes out on the 101st consecutive call.
                    // Transient failures of SQL or Now stores therefore don't flood the
                    // administrators, while Firebird failures notify on the first call.
                    if (_failedConnectionAttempts == 101)
                    {
                        SendEmail_ConnectionProblem(ConnectionString);
                        _failedConnectionAttempts = 0;
                        _warned = true;
                    }
                }
            }
        }

        private void ExceededCallback(int size, int limit) {
            bool notify = false;

            lock (this)
            {

                notify = false;

                // if size is beyond actual storage limit
                if (size >= limit)
                {

                    // Locked works as the one-shot flag here: the exceeded email is sent only on
                    // the transition from unlocked to locked.
                    if (ConnectionString.Locked == false)
                    {

                        // set in-memory connection string to locked
                        ConnectionString.Locked = true;

                        _logger.ErrorFormat("Connection::ExceededCallback: reached data-store limit, archiving will stop. [datastore: {0}] [uri: {1}] [current size: {2}] [limit: {3}]", Destination.GetUnderlyingStorageType, ConnectionString.URI, size, limit);

                        SendEmail(true, size, limit);
                        notify = true;

                    }

                }
                else if (ConnectionString.Locked == true) {

                    // set in-memory connection string to not locked
                    ConnectionString.Locked = false;
                    // Unlocking also resets the warning marker, so the warning emails start over
                    // the next time the size nears the limit.
                    ConnectionString.NextWarningSize = 0;

                    _logger.WarnFormat("Connection::ExceededCallback: did not reach data-store exceeded limit, unlocking datastore. [datastore: {0}] [uri: {1}] [current size: {2}] [limit: {3}]", Destination.GetUnderlyingStorageType, ConnectionString.URI, size, limit);

                    notify = true;
                }

                if (notify)
                {
                    try
                    {
                        DorneNixConfiguration.EditExistingConnectionStatus(ConnectionString);
                    }
                    catch (Exception)
                    {
                        _logger.ErrorFormat("Connection::ExceededCallback::Exception: failed to edit FM config record for connection, duplicate email notifications may occur.");
                    }
                }

            }

        }



        private void SendEmail(bool exceeded, int size, int limit) {

            try
            {

                // The template is filled with the parameters below and queued into the pickup
                // directory. Any failure, including having no administrators, is only logged, so a
                // callback never throws.
                MailMessage mailer = new MailMessage(FMDirectory.TemplatesDirectory, FMDirectory.PickupDirectory);
                string templatename;
                StringDictionary parameters = new StringDictionary();

                if (exceeded) {
                    templatename = "databaselimit_exceeded.eml";
                }
                else {
                    templatename = "databaselimit_warning.eml";
                }
                
                // cram all administrator emals into message
                string to = getAdministratorList();
                // getAdministratorList returns null or an empty string on failure instead of
                // throwing, so the check here covers both cases.
                if (string.IsNullOrWhiteSpace(to)) {
                    throw new Exception("No Administrators found");
                }

                parameters.Add("to", to);
                parameters.Add("database_type", Destination.GetUnderlyingStorageType.ToString());
                parameters.Add("database_size", size.ToString());
                parameters.Add("database_path", ConnectionString.URI);
                parameters.Add("database_limit", limit.ToString());
                mailer.Prepare(templatename, parameters);
                if (!mailer.Queue()) {
                    throw new Exception("Mailer.Queue() returned false.");
                }

            }
            catch (Exception e) {
                _logger.Error("Connection::SendEmail::Exception: failed to send email.", e);
            }
        }


        private string getAdministratorList() {
            string list = null;

            try
            {
                // The first flag is set after the first entry, so commas go between addresses
                // only, as in "a,b,c".
                bool first = false;
                FMUserManagementService service = new FMUserManagementService();
                FMObject[] actualUserAndGroupsList = service.GetFMObjects(FMPermissionSet.Administrator);
                // The capacity is only a size hint of 254 characters per address, not a limit.
                StringBuilder builder = new StringBuilder(actualUserAndGroupsList.Length * 254);
                foreach(FMObject obj in actualUserAndGroupsList )
                {
                    // Separate with a comma.
                    if (first)
                        builder.Append(",");
                    first = true;
                    // Append next address.
                    builder.Append(obj.EmailAddress);
                }
                list = builder.ToString();
                if (string.IsNullOrWhiteSpace(list))
                    throw new Exception("No administrators found .. ");
            }
            catch (Exception e) {
                _logger.Error("Connection::SendEmail::Exception: failed to get Administrators.", e);
            }

            return list;
        }


        private void SendEmail_ConnectionProblem(IConnectionString str) {

            try {
                
                EnumDataStoreType type = str.DataStoreType;
                string path = str.URI;
                _logger.WarnFormat("Connection::SendEmail: Connection Problem, DataStore: [{0}] URI [{1}]", type, path);

                // The body is written under a unique name in the temp folder and then moved into
                // the administration out folder. That way the folder never sees a partly written
                // file.
                string filename = System.Guid.NewGuid().ToString() + ".bdy";
                string pickupfilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);

                using (System.IO.TextWriter textWriter = System.IO.File.CreateText(pickupfilename)) {

                    string body, subject;

                    subject = Resources.ArchiveProblemSubject;

                    switch (type)
                    {

                        case LANDETRO.DorneNix.Common.EnumDataStoreType.FireBird :

                            body =  Resources.ArchiveProblemBody_Firebird;
                            body = body.Replace("[database_path]", path);

                            break;

                        case EnumDataStoreType.MSSQL:

                            body = Resources.ArchiveProblemBody_SQL;
                            body = body.Replace("[database_path]", path);
                            // The cast assumes that every SQL-type connection string is a
                            // SQLConnectionString.
                            body = body.Replace("[db]", ((SQLConnectionString)str).Database);

                            break;

                        case EnumDataStoreType.MArc:

                            body = Resources.ArchiveProblemBody_LANDETROArchiver;
                            body = body.Replace("[database_path]", path);

                            break;

                        default:
                            // An unsupported type throws before anything is written into the body,
                            // leaving the temp file behind. The error is only logged.
                            throw new Exception("DataStore type not supported");
                    }
                


                    textWriter.WriteLine(body);
                    textWriter.WriteLine("<none>");
                    textWriter.WriteLine("0");
                    textWriter.WriteLine(subject);
                                      
                }

                System.IO.File.Move(pickupfilename, LANDETRO.DorneNix.Common.FMDirectory.AdministrationOutFolder + "\\" + filename);

            }
            catch (Exception e) {
                _logger.Error("Connection::SendEmail_ConnectionProblem::Exception: failed to create notification body.", e);
            }
        }

#endregion

        #region IDisposable members

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
            {
                // Dispose is idempotent: Disconnect runs at most once through this path.
                if (!this._disposedValue)
                {
                    if (disposing)
                    {
                        Disconnect();
                    }

                    this._disposedValue = true;
                }
            }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion


    }
}
