using System;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using LANDETRO.Common;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections.DataStores;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.Migration.Core.Cache;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Utilities.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace LANDETRO.DorneNix.Archiving.Migration.Core
{
    /// <summary>
    ///     Exposes the migration functionaly, publish the results via the logger to provide
    ///     end user and developer feedback, accepts a UI interface to comunicate with the UI.
    /// </summary>
    internal class MigrationMaster: IMigrator, IDisposable
    {
        /// <summary>
        ///     Default paging size for the migrations.
        /// </summary>
        private const Int64 _pagingDefault = 100;


        #region Properties
        /// <summary>
        ///     Indicates the amount of records in the source attachment table.
        /// </summary>
        private Int64 _attachmentsNumber;

        /// <summary>
        ///     Indicaes the amount of records in the source base (faxes/smses) table.
        /// </summary>
        private Int64 _recordsNumber;

        /// <summary>
        /// Total number of migrated records.
        /// </summary>
        private Int64 _recordsMigrated;

        /// <summary>
        ///     Indicates the current migration pass.
        /// </summary>
        private Int64 _currentPass;

        /// <summary>
        /// Indicates if user want to use the Fax 9.0.3 ID's and logic.
        /// </summary>
        private bool _useOldID;

        /// <summary>
        /// Indicates if migration has been cancelled by the user.
        /// </summary>
        private bool _migrationCancelled;

        /// <summary>
        /// Indicates if validarion should be skipped.
        /// </summary>
        private bool _skipValidation;

        /// <summary>
        /// Calculated duplcate IDs, used in the case of 'Fax 9.0.3' source and '_useOldID == true'.
        /// </summary>
        private Dictionary<Double, Int32> _idDuplicates;

        /// <summary>
        /// Migration cache used to resume the migration.
        /// </summary>
        private ICache _cache;
        
        
        /// <summary>
        ///     Accesor interface for the logging library.
        /// </summary>
        public ILogger Logger { get; private set; }

        /// <summary>
        ///     Accesor interface to notify the UI component
        /// </summary>
        public IMigrationNotification NotificationInterface { get; private set; }

        /// <summary>
        ///     Accesor interface for the data source connection.
        /// </summary>
        public IDataSource Source { get; private set; }

        /// <summary>
        ///     Accesor interface for the data destination (ARCHIVE) connection.
        /// </summary>
        public IDataDestination Destination { get; private set; }

        /// <summary>
        ///     Accesor to the data source connection string.
        /// </summary>
        public IConnectionString SourceConnectionString { get; private set; }


        /// <summary>
        ///     Accesor to the data destination connection string.
        /// </summary>
        public IConnectionString DestinationConnectionString { get; private set; }


        /// <summary>
        ///     Accesor to the base direction, what am i doing? From where? toward where?
        /// </summary>
        public EnumSourceTables BaseDirection { get; private set; }


        /// <summary>
        ///     Accesor to the directions attachment.
        /// </summary>
        public EnumSourceTables BaseAttachment { get; private set; }
        #endregion Properties


        /// <summary>
        ///     Basic contructor.
        /// </summary>
        /// <param name="sourceConStr">Source location connection string.</param>
        /// <param name="destinationConStr">Destination location connection string.</param>
        /// <param name="sp_OldSQl">Whether to to use Old SQL Server tables.</param>
        /// <param name="sp_SkipValidation">Whether to skip source tables validation or not.</param>
        public MigrationMaster(IConnectionString sourceConStr, IConnectionString destinationConStr, bool sp_OldSQl, bool sp_SkipValidation)
        {
            if ((sourceConStr == null) || (destinationConStr == null))
            {
                throw new ArgumentException();
            }

            SourceConnectionString = sourceConStr;
            DestinationConnectionString = destinationConStr;
            // access sources always use the old ID logic
            _useOldID = SourceConnectionString.DataStoreType == EnumDataStoreType.MSAccess ? true : sp_OldSQl;
            _skipValidation = sp_SkipValidation;
        }


        public void Start(EnumSourceTables table, IMigrationNotification notificationInterface)
        {
            if (notificationInterface == null)
            {
                throw new ArgumentException();
            }

            _recordsMigrated = _attachmentsNumber = _recordsNumber = _currentPass = 0;
            _idDuplicates = null;
            NotificationInterface = notificationInterface;
            BaseDirection = table;

            if (BaseDirection == EnumSourceTables.FaxIn)
            {
                BaseAttachment = EnumSourceTables.FaxIn_Attachment;
            }
            else
            {
                BaseAttachment = EnumSourceTables.FaxOut_Attachment;
            }

            Logger = LogManager.GetLogger(String.Format("Migration.Core.MigrationAudit.{0}", BaseDirection.ToString()));

            Logger.InfoForce("---------------------------");
            Logger.InfoForce("[Table: {0}]", BaseDirection.ToString());
            Logger.InfoForce("Paging Size: {0}.", _pagingDefault);
#if DEBUG
            Logger.DebugForce("[paging size]: {0}", _pagingDefault);
#endif
            try
            {
                Migration();
            }
            catch (MigrationException migrationException)
            {
                Logger.ErrorFormat("Migration failed {0}.", migrationException.ErrorCode);
                Logger.InfoForce("---------------------------");
                throw migrationException;
            }
            catch (Exception ex)
            {
                Logger.Error("Migration failed <generic exception>.", ex);
                Logger.InfoForce("---------------------------");
                throw ex;
            }
        }

        public void Stop()
        {
            _migrationCancelled = true;
        }

        private string _cacheID = "";
        private string _failedMigrationPath = "";
        private Stopwatch _passTimer = new Stopwatch();

        /// <summary>
        ///     Main logic is here, migrates the desired direction from source (base, attachment)
        ///     into the destination (base, attachment), uses paging in order to reduce memory usage.
        /// </summary>
        private void Migration()
        {
            //if check needed, to avoid recalculating during failure
            if (Source == null)
            {
                NotificationInterface.Stage = EnumMigrationStages.HasingSource;
                Logger.InfoForce("Pre-processing, calculating HASH: ");
                CalculateUniqueID();
                Logger.InfoForce("HASH: {0}", _cacheID);

                NotificationInterface.Stage = EnumMigrationStages.Connecting;
                Logger.InfoForce("Connecting to source [{0}][{1}]", SourceConnectionString.DataStoreType, SourceConnectionString.URI);
                ConnectToSource();

                Logger.InfoForce("Connecting to destination [{0}][{1}]", DestinationConnectionString.DataStoreType, DestinationConnectionString.URI);
                ConnectToDestination();
            }

            //migration cancelled
            if (_migrationCancelled)
            {
                throw new MigrationException(MigrationErrors.MigrationCancelled);
            }

            //Schema checking if not skipped (by the user)
            if(!_skipValidation)
            {
                NotificationInterface.Stage = EnumMigrationStages.ValidatingSchema;
                ValidateSchema();

                //migration cancelled
                if (_migrationCancelled)
                {
                    throw new MigrationException(MigrationErrors.MigrationCancelled);
                }
            }

            CreateCache();
            Logger.InfoForce("---------------------------");

            //migration cancelled
            if (_migrationCancelled)
            {
                throw new MigrationException(MigrationErrors.MigrationCancelled);
            }

            StartProcess();
        }

        /// <summary>
        /// Method to start the source size calculation and perform migrations.
        /// </summary>
        private void StartProcess()
        {
            Logger.InfoForce("Calculating total number of records ...");
            NotificationInterface.Stage = EnumMigrationStages.CalculatingSize;
            CalculateSourceSize();

            //after completiton of CalculateSourceSize we finally know the total records.
            NotificationInterface.TotalAttachmentRecords = _attachmentsNumber;
            NotificationInterface.TotalBaseRecords = _recordsNumber;
            NotificationInterface.RemainingBaseRecords = _recordsNumber;

#if DEBUG
            Logger.DebugForce("total records: {0}", _recordsNumber);
            Logger.DebugForce("total attachments: {0}", _attachmentsNumber);
#endif

            Logger.InfoForce("Migration >>>>> STARTING [total records: {0}, total attachments: {1}]", _recordsNumber, _attachmentsNumber);

            // Stage will be manually called on migration function
            NotificationInterface.Stage = EnumMigrationStages.Migration;

            try
            {
                // SMS
                if (BaseDirection == EnumSourceTables.SmsIn || BaseDirection == EnumSourceTables.SmsOut)
                {
#if DEBUG
                    Logger.DebugForce("Beginning SMS migration.");
#endif
                    MigrateSMS();
#if DEBUG
                    Logger.DebugForce("SMS migration completed.");
#endif
            }
            // DORNENIX
                else if (BaseDirection == EnumSourceTables.FaxIn || BaseDirection == EnumSourceTables.FaxOut)
                {
#if DEBUG
                    Logger.DebugForce("Beginning FAX migration.");
#endif
                    MigrateFax();

#if DEBUG
                    Logger.DebugForce("FAX migration completed.");
#endif
                    //handle duplicates
                    if (_useOldID)
                    {
                        Logger.InfoForce("Migration: handling duplicate IDs");
                        LegacyBase fpHandler = null;
                        if ((SourceConnectionString.DataStoreType == EnumDataStoreType.MSSQL) ||
                            (SourceConnectionString.DataStoreType == EnumDataStoreType.MSAccess))
                        {
                            fpHandler = (LegacyBase)Source;
                        }

                        if (fpHandler != null)
                        {
                            Int64 failureCount = 0;

                            try
                            {
                                DuplicateHandler handler = new DuplicateHandler(Logger, Destination, false);
                                Logger.InfoForce("Migration >>> handling duplicate ids");
                                handler.HandleDuplicateIDs(_failedMigrationPath, fpHandler, out failureCount, BaseDirection);
                                Logger.InfoForce("Migration <<< finished handling duplicate ids. [path: {0}][number: {1}]", _failedMigrationPath, failureCount);

                                NotificationInterface.BaseFailures = failureCount;
                                NotificationInterface.MigrationCache = _failedMigrationPath;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("Migration::Exception: failed to handle duplicate ids.", ex);
                                NotificationInterface.BaseFailures = failureCount;
                                NotificationInterface.MigrationCache = _failedMigrationPath;
                                throw new MigrationException(MigrationErrors.GenericError, ex);
                            }
                        }
                        else
                        {
                            Logger.InfoForce("Migration: Invalid LegacyBase cast, skipping.");
                        }
                    }
                }
            }
            finally
            {
                Logger.InfoForce("Base records migrated {0}.", _recordsMigrated);
                Logger.InfoForce("Migration <<<<< END");
            }
        }

        /// <summary>
        /// Given an 'Source' object it will calculate total amount of records to be migrated.
        /// </summary>
        private void CalculateSourceSize()
        {
            if (BaseDirection == EnumSourceTables.FaxIn || BaseDirection == EnumSourceTables.FaxOut)
            {
                //fax 903 source
                if (_useOldID)
                {
                    Logger.InfoForce("Calculating Duplicate IDs, these will be skipped.");
                    _idDuplicates = Source.RetrieveRecordIdentifiers(BaseDirection);
                    if (_idDuplicates == null)
                    {
                        throw new MigrationException("'RetrieveRecordIdentifiers' returned NULL.", MigrationErrors.GenericError);
                    }

                    _recordsNumber = _idDuplicates.Count;
#if DEBUG
                    Logger.DebugForce("must migrate {0}/{1} records (excludes duplicates).", _recordsNumber, _idDuplicates.Count);
#endif
                }
                else
                {
                    _recordsNumber = Source.RetrieveRecordCount(BaseDirection);
#if DEBUG
                    Logger.DebugForce("records to migrate {0}.", _recordsNumber);
#endif
                }

                _attachmentsNumber = Source.RetrieveRecordCount(BaseAttachment);
#if DEBUG
                Logger.DebugForce("attachment to migrate {0}.", _attachmentsNumber);
#endif
            }
            else 
            {
                _recordsNumber = Source.RetrieveRecordCount(BaseDirection);
            }
        }

        /// <summary>
        ///     The cache is store outside of migration.exe location so it wont
        ///     affect any kind of instalation (EA, uninstallation processes), the cache will be 
        ///     stored in the archive migration cache folder and will have as many subfolders as numbers 
        ///     of applications as migration instances (normally three).
        /// </summary>
        private void CreateCache()
        {
            //cache
            string path = FMDirectory.ArchiveMigrationCache + @"\" + _cacheID;

            //failed items
            _failedMigrationPath = path + @"\FailedItems";
            
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                if (!Directory.Exists(_failedMigrationPath))
                {
                    Directory.CreateDirectory(_failedMigrationPath);
                }

                //restart cache
                path = path + @"\" + BaseDirection.ToString();

                _cache = new XMLCache(Logger, this._useOldID, path);
                Logger.InfoForce("Created Migration cache [path: {0}] [failed migration path {1}]", path, _failedMigrationPath);
            }
            catch (Exception ex)
            {
                Logger.Error("MigrationMaster::CreateCache: failed to create cache.", ex);
                throw new MigrationException(MigrationErrors.CreateCacheFailed, ex);
            }
        }

        /// <summary>
        /// Schema validation for source tables using supported engine, is it migratable?
        /// </summary>
        private void ValidateSchema()
        {
            Logger.InfoForce("Validating source table Schema...");

            if (!Source.ValidateSchema(BaseDirection))
            {
                Logger.Error("MigrationMaster::ValidateSchema: base schema is invalid.");
                throw new MigrationException(MigrationErrors.InvalidSchema);
            }

            if (BaseDirection == EnumSourceTables.FaxOut || BaseDirection == EnumSourceTables.FaxIn)
            {
                if (!Source.ValidateSchema(BaseAttachment))
                {
                    Logger.Error("MigrationMaster::ValidateSchema: attachment schema is invalid.");
                    throw new MigrationException(MigrationErrors.InvalidSchema);
                }
            }
        }

        /// <summary>
        ///     Connect with source, attemp firebird dual, if fails, attemp regular firebird
        ///     and dispose the firebird dual object.
        /// </summary>
        private void ConnectToSource()
        {
            IDataSource tmp = null;

            try
            {
                //if firebird (DATASTORE MASTER) + 
                //if metdata is accessible 
                //if destination connection string is the same
                if (SourceConnectionString.DataStoreType == EnumDataStoreType.FireBird)
                {
                    Exception firebirdError;
                    tmp = (IDataSource)FactoryDataConnection.GetFBDuelConnector(DorneNixConfiguration.GetFirebirdMetaConnection(), SourceConnectionString, out firebirdError);
                }
                    //sql 903 tweak, fax 903 needs to scan by fax id, not int value (double is needed in source)
                else if (_useOldID && SourceConnectionString.DataStoreType == EnumDataStoreType.MSSQL)
                {
                    Logger.ErrorFormat("MigrationMaster::ConnectToDestination: USING SQL LEGACY CONNECTOR.");
                    tmp = new SQLLegacyConnector(SourceConnectionString.ConnectionString);
                }
                    //normal connection
                else
                {
                    tmp = FactoryDataConnection.GetDataSource(SourceConnectionString);
                }

                if (tmp == null)
                {
                    throw new Exception("Failed to create source connection");
                }

            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("MigrationMaster::ConnectToSource: failed to connect with source [{0}], exception: {1} ", SourceConnectionString.URI, ex);
                throw new MigrationException(MigrationErrors.InvalidSourceConnection, ex);
            }

            Source = tmp;
        }

        /// <summary>
        ///     Connect with destination, attemp firebird dual, if fails, attemp regular firebird
        ///     and dispose the firebird dual object.
        /// </summary>
        private void ConnectToDestination()
        {
            IDataDestination tmp = null;

            try
            {
                //if firebird (DATASTORE MASTER primary db)
                //if metdata is accessible 
                //if destination connection string is the same
                if (DestinationConnectionString.DataStoreType == EnumDataStoreType.FireBird)
                {
                    Exception firebirdError;
                    tmp = FactoryDataConnection.GetFBDuelConnector(DorneNixConfiguration.GetFirebirdMetaConnection(), DestinationConnectionString, out firebirdError);
                }
                    //normal connection
                else
                {
                    tmp = FactoryDataConnection.GetDataDestination(DestinationConnectionString);
                }

                if (tmp == null)
                {
                    throw new Exception("Failed to create destination connection");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("MigrationMaster::ConnectToDestination: failed to connect with destination [{0}], exception: {1} ", DestinationConnectionString.URI, ex);
                throw new MigrationException(MigrationErrors.InvalidDestinationConnection, ex);
            }

            Destination = tmp;

        }

        /// <summary>
        /// Determines the unique ID for the migration instance, basically we handle 
        /// the transient fault by admiting that the the migration instance should 
        /// be start from the very begining.
        /// </summary>
        private void CalculateUniqueID()
        {
            string hash = "";

            #region source
            try
            {
                switch (SourceConnectionString.DataStoreType)
                {
                    case EnumDataStoreType.Null:
                    case EnumDataStoreType.Invalid:
                        {
                            hash = "Invalid_datastore";
                            break;
                        }
                    case EnumDataStoreType.MSAccess:
                        {
                            hash = "AC_";
                            //first tried creation time and size, that was not good enough
                            //since mdbs could be copied.
                            hash += GetHashFromFile(SourceConnectionString.URI);
                            break;
                        }
                    case EnumDataStoreType.FireBird:
                        {
                            //file name is good enough (do not want to use content hashing, that will be bad performance in big files (gigas)
                            hash = "FB_" + Path.GetFileNameWithoutExtension(SourceConnectionString.URI);
                            break;
                        }
                    case EnumDataStoreType.MSSQL:
                        {
                            //server + table (datastore)
                            hash = "SQL_" + SourceConnectionString.URI + ((SQLConnectionString)SourceConnectionString).Database;
                            break;
                        }
                    case EnumDataStoreType.MArc:
                        {
                            hash = "ARC_";//+ hashing isnt possible with archive (without breaking corp app)
                            break;
                        }
                }
            #endregion source

            #region destination
                switch (DestinationConnectionString.DataStoreType)
                {
                    case EnumDataStoreType.Null:
                    case EnumDataStoreType.Invalid:
                    case EnumDataStoreType.MSAccess:
                        {
                            hash += "Invalid_datastore";
                            break;
                        }
                    case EnumDataStoreType.FireBird:
                        {
                            //file name is good enough (do not want to use content hashing, that will be bad performance in big files (gigas)
                            hash += "_FB_" + Path.GetFileNameWithoutExtension(DestinationConnectionString.URI);
                            break;
                        }
                    case EnumDataStoreType.MSSQL:
                        {
                            //server + table (datastore)
                            hash += "_SQL_" + DestinationConnectionString.URI + ((SQLConnectionString)DestinationConnectionString).Database;
                            break;
                        }
                    case EnumDataStoreType.MArc:
                        {
                            hash += "_ARC_";//+ hashing isnt possible with archive (without breaking corp app)
                            break;
                        }
                }
            #endregion destination
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("MigrationMaster::ConnectToDestination: failed to calculate cache HASH with destination, exception: {0}", ex);
                throw new MigrationException(MigrationErrors.FailedHASHCalculation, ex);
            }
            this._cacheID = hash;
            
        }

        private string GetHash(IConnectionString source, IConnectionString dest)
        {
            if (source.DataStoreType == EnumDataStoreType.MSAccess)
            {
                return GetHashFromFile(source.URI);
            }

            return "";
        }

        /// <summary>
        ///     This function gets the hash for a file
        /// </summary>
        /// <param name="filepath">File path to hash</param>
        /// <returns>string presentation of hash</returns>
        private string GetHashFromFile(string filepath)
        {
            string result = "";
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filepath))
                {
                    byte[] hash = md5.ComputeHash(stream);
                    result = ByteExtensions.ToHex(hash, true);
                }
            }

            return result;
        }

        #region Event methods
        public void MigratedRecords(Int64 count)
        {
            _recordsMigrated += count;
            NotificationInterface.RemainingBaseRecords = NotificationInterface.RemainingBaseRecords - count;
            
            // Fixes a situation where a race condition may occour causing the remaining records to be negative.
            if (NotificationInterface.RemainingBaseRecords < 0)
            {
                NotificationInterface.RemainingBaseRecords = 0;
            }
        }

        /// <summary>
        ///     Calculates the remaining time and moves forward.
        /// </summary>
        public void NextStep()
        {
            if (_migrationCancelled)
            {
                throw new MigrationException(MigrationErrors.MigrationCancelled);
            }

            this.NotificationInterface.TotalTime += this._passTimer.ElapsedMilliseconds;
            
            this._currentPass++;
            Int64 remainingPases = NotificationInterface.RemainingBaseRecords / _pagingDefault;
            Int64 averagePassTime = this.NotificationInterface.TotalTime / this._currentPass;
            Int64 estimatedMillisecondsLeft = averagePassTime * (remainingPases);
            Int64 estimatedSecondsLeft = estimatedMillisecondsLeft / 1000;
            

            Logger.InfoForce("============================================================================");
            Logger.InfoForce("Current Pass [{0}] ||| Remaining Passes [{1}]", this._currentPass, remainingPases);
            Logger.InfoForce("Pass Time:  [{0}] ||| Average Pass Time: [{1}] || Estimated Time Left: [{2}s] [{3}m]", this._passTimer.ElapsedMilliseconds / 1000, averagePassTime / 1000, estimatedSecondsLeft, estimatedMillisecondsLeft / 60000);
            Logger.InfoForce("Remaining Records: [{0}] ", this.NotificationInterface.RemainingBaseRecords);

#if DEBUG
            Logger.DebugForce("Remaining Passes [{0}] Average Pass Time: [{1}] Remaining MS: [{2}]", remainingPases, averagePassTime, estimatedMillisecondsLeft);
            Logger.DebugForce("Remaining Seconds: [{0}], Remaining Minutes: [{1}]", estimatedSecondsLeft, estimatedMillisecondsLeft / 60000);
#endif

            if (estimatedSecondsLeft == 0)
            {
                estimatedSecondsLeft = 1;
            }

            this.NotificationInterface.EstmatedTimeLeft = estimatedSecondsLeft;
        }
        #endregion Event methods

        /// <summary>
        /// Implementation from Dispose design pattern
        /// </summary>
        public void Dispose()
        {
            //clean source
            if (Source != null)
            {
                Source.Dispose();
            }

            // clean target
            if (Destination != null)
            {
                Destination.Dispose();
            }

            Destination = null;
            Source = null;
        }


        #region Private Methods

        /// <summary>
        /// Used to migrate SMS records to destination.
        /// </summary>
        private void MigrateSMS()
        {
            string lastid = _cache.GetLastProcessedID();
            long recordsMigrated = 0;

            if (lastid != "0")
            {
                try
                {
                    recordsMigrated = Source.RetrieveRecordCount(BaseDirection, lastid);
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("MigrateSMS: failed to determine the number last migrated records, Exception: {0}", ex.Message);
                }
            }

            Logger.InfoForce("MigrateSMS: last ID [{0}] [records already migrated: {1}]",lastid, recordsMigrated);
            MigratedRecords(recordsMigrated);

            
            // start pagging.
            bool completed = false;
            while (!NotificationInterface.MigrationCancelled && !completed)
            {
                this._passTimer.Start();
#if DEBUG
                Logger.DebugForce("MIGRATING SMS -> LAST_ID: {0} ", lastid);
#endif
                Logger.InfoForce(">>>>>>>>>>>> LAST_ID: {0} ", lastid);

#if DEBUG
                Logger.DebugForce("page [last id] {0}, retrieving source sms ", lastid);
#endif
                Logger.InfoForce("MigrateSMS: retrieving records ... ");
            
                IList<BaseSMS> smses = Source.GetSMSRecords(_pagingDefault, lastid, BaseDirection);

                // fetched successfully 
                if (smses != null && smses.Count >= 1)
                {
                    long stepCountMigrated = 0;
                    lastid = this.DoMigrationSMSStep(smses, out stepCountMigrated);
                    MigratedRecords(stepCountMigrated);
                }
                // source does not offer more records: FINISHED
                else
                {
                    Logger.InfoForce("MigrateSMS: 'source.GetSMSRecords()' returned no records, Ready");
                    completed = true;
                }


                /* calculation section */
                this._passTimer.Stop();

                this.NextStep();

                this._passTimer.Reset();
                /* end calcularion section*/
            }
        }

        /// <summary>
        /// Helper method to perform a SMS migration step.
        /// </summary>
        /// <returns>Last processed id.</returns>
        private string DoMigrationSMSStep(IList<BaseSMS> smsList, out long migratedRecords)
        {
            bool cachedStepMain;
            bool cachedStepRelated;
            string lastProccessedRecord = "0";
            migratedRecords = 0;

            _cache.LoadCachedState(smsList.ToArray(), out cachedStepMain, out cachedStepRelated);
            if (!cachedStepMain)
            {
#if DEBUG
                Logger.DebugForce("page [last id] {0}, inserting destination ", lastProccessedRecord);
#endif
                Logger.InfoForce("MigrateSMS: Inserting records ... ");
                try
                {
                    cachedStepMain = Destination.InsertSMS(smsList);
                    if (!cachedStepMain)
                    {
                        throw new Exception("InsertSMS returned false.");
                    }
                }
                catch (ItemSignatureFoundException)
                {
                    cachedStepMain = true;
                    Logger.Warn("MigrateSMS: step already archived, skipping.");
                }

                _cache.Insert(smsList.ToArray(), cachedStepMain, cachedStepMain);

                //update number of migrated records
                migratedRecords += smsList.Count;
            }
            else
            {
                Logger.Warn("MigrateSMS: already archived step, skipping.");
            }

            lastProccessedRecord = _cache.GetLastProcessedID();

            return lastProccessedRecord;
        }
        #endregion Private Methods


        #region Fax Migration
        /// <summary>
        /// Used to migrate Fax records to destination.
        /// </summary>
        private void MigrateFax()
        {
            string lastid = _cache.GetLastProcessedID();
            long recordsMigrated = 0;

            if (lastid != "0")
            {
                try
                {
                    recordsMigrated = Source.RetrieveRecordCount(BaseDirection, lastid);
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("MigrateFax: failed to determine the number last migrated records, Exception: {0}", ex.Message);
                }
            }
#if DEBUG
            Logger.DebugForce("MigrateFax: last id [{0}] [base fax records already Migrated: {1}]", lastid, recordsMigrated);
#endif

            Logger.InfoForce("MigrateFax: last ID [{0}] [base fax records already Migrated: {1}]", lastid, recordsMigrated);
            MigratedRecords(recordsMigrated);


            // start pagging.
            bool completed = false;
            while (!NotificationInterface.MigrationCancelled && !completed)
            {
                this._passTimer.Start();
#if DEBUG
                Logger.DebugForce("MIGRATING FAX -> LAST_ID: {0}", lastid);
#endif
                Logger.InfoForce(">>>>>>>>>>>> LAST_ID: {0} ", lastid);

#if DEBUG
                Logger.DebugForce("page [last id] {0}, retrieving source fax,fax attachment ", lastid);
#endif
                Logger.InfoForce("MigrateFax: retrieving records ... ");

                IList<BaseFax> faxs = Source.GetFaxRecords(_pagingDefault, lastid, BaseDirection);

                // fetched successfully 
                if (faxs != null && faxs.Count >= 1)
                {
                    long countMigratedRecords;
                    long countMigratedAttachments;

                    string nextLastId =  DoMigrationFaxStep(faxs, _idDuplicates, out countMigratedRecords, out countMigratedAttachments);
                    MigratedRecords(countMigratedRecords);

                    // NOTE: cof357 source requires this mechanism
                    // because the correct Last id is "calculated" in various steps.
				    // 'using source cof357 specific flags'
                    // 'inject the arc_batch_files id from the destination into the source cof357'
                    // send back the calcukated next lastid
				    if (_useOldID && double.Parse(nextLastId).CompareTo(double.Parse(lastid)) <= 0)
				    {
                        Logger.Warn("MigrateFax: step result is same, skipping id.");
					    nextLastId = (faxs.Last().OldID+1).ToString();
				    }
                    lastid = nextLastId;
                }
                // source does not offer more records: FINISHED
                else
                {
                    Logger.InfoForce("MigrateFax: 'source.GetFaxRecords' returned no records. ready.");
                    completed = true;
                }


                /* calculation section */
                this._passTimer.Stop();

                this.NextStep();

                this._passTimer.Reset();
                /* end calcularion section*/
            }
        }

        /// <summary>
        /// Helper method to perform a Fax migration step.
        /// </summary>
        /// <returns>Last id for calculation of next step.</returns>
        private string DoMigrationFaxStep(IList<BaseFax> faxs, Dictionary<double, int> idDuplicates, out Int64 migratedRecords, out Int64 migratedAttachments)
		{
			migratedRecords = 0;
			migratedAttachments = 0;
			List <BaseFax> sourceFaxs = new List<BaseFax>();				
			List <BaseFaxAttachment> sourceAttachs = new List<BaseFaxAttachment>();
			
			Logger.InfoForce("MigrateFax: processing records ... ");

            IList<BaseFaxAttachment> attachments;
			
            foreach (BaseFax sourceFax in faxs)
			{
				//get attachments
				attachments = Source.GetFaxAttachments(BaseAttachment, sourceFax);
                ((DataItem)sourceFax).ArchiveTo = Destination.GetUnderlyingStorageType;

				for (int i = attachments.Count - 1; i >= 0; i--)
				{
					if (!attachments[i].isValid())
					{
						Logger.ErrorFormat("DoMigrationFaxStep: attachment {0} with parent {1} not valid (skipping)", 
							attachments[i].Dump(), sourceFax.Dump());
						attachments.RemoveAt(i);
					}
				}
#if DEBUG
                Logger.DebugForce("found {0} attachment to migrate.", attachments.Count);
#endif
				//Migrates the correct Attachments for duplicated faxes.
                if (idDuplicates == null || idDuplicates[sourceFax.OldID] <= 1)
				{
					if (!Destination.SupportBulkInserts)
					{
                        bool cachedStepMain, cachedStepRelated;

                        _cache.LoadCachedState(sourceFax, out cachedStepMain, out cachedStepRelated);
						if (!cachedStepMain)
						{						
							Logger.InfoForce("MigrateFax: inserting record ... ");

                            Exception error;

							if (Destination.InsertFax(sourceFax, attachments, out error))
							{
								cachedStepMain = true;
                                cachedStepRelated = true;

                                Logger.InfoForce("MigrateFax: updating cache ... ");
                                _cache.Insert(sourceFax, cachedStepMain, cachedStepRelated);
							
                                //update number of migrated records
								migratedRecords++;
								
                                if (error == null)
                                {
                                    if (attachments != null) {
                                        migratedAttachments += attachments.Count;
                                    }
                                }
								else
								{
									//send error
									Logger.ErrorFormat("DoMigrationStep: error, un-handled scenario, failed to insert attachments. exception: {0}", error.Message);
								}
							}
                            else
                            {
                                throw new Exception("Insert fax returned null");
                            }
						}
						else
						{
							Logger.Warn("DoMigrationFaxStep: already archived META step, skipping.");
						}
					}
					else //batch
					{
						sourceFaxs.Add(sourceFax);
                        if (attachments != null)
                        {
                            sourceAttachs.AddRange(attachments);
                        }
					}
				}
            }//end inner foreach

			if(sourceFaxs.Count > 0)
			{
				bool cachedStepMain, cachedStepRelated;

				_cache.LoadCachedState(sourceFaxs.ToArray(), out cachedStepMain, out cachedStepRelated);

				Logger.InfoForce("MigrateFax: inserting records ... ");

                if (!cachedStepMain)
				{
					if (Destination.InsertFax(sourceFaxs))
					{
						cachedStepMain = true;
					}
                    else
                    {
                        throw new Exception("InsertFax bulk returned false.");
                    }                    

					_cache.Insert(sourceFaxs.ToArray(), cachedStepMain, cachedStepRelated);

					//update number of migrated records
					migratedRecords += sourceFaxs.Count;
				}
				else
				{
					Logger.Warn("DoMigrationFaxStep: already archived META step, skipping.");
				}


                if (!cachedStepRelated)
				{
					if (sourceAttachs.Count > 0)
                    {
						if (Destination.InsertFaxAttachment(sourceAttachs))
						{
                            cachedStepRelated = true;
						}
                        else
                        {
                            throw new Exception("InsertFaxAttachment bulk returned false.");
                        }
                        migratedAttachments += sourceAttachs.Count;
					}
					else
					{
                        cachedStepRelated = true;
					}

					Logger.InfoForce("MigrateFax: updating cache ... ");
					_cache.UpdateCurrentCached(cachedStepRelated);
				}
				else
				{
					Logger.Warn("DoMigrationFaxStep: already archived DATA step, skipping.");
				}
			}

			return _cache.GetLastProcessedID();
		}
        #endregion Fax Migration
    } // end class MigrationMaster
}
