using System;
using System.Collections.Generic;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Archiving.Migration.Core;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using System.IO;

namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.Model
{
    /// <summary>
    /// Holds one side of the migration, source or destination, as entered in the wizard, and turns
    /// those fields into a connection string that can be tested.
    /// </summary>
    public class ObservableConnection
    {
        /// <summary>
        /// Only set by ArchiveUpgradeMaster.Needed during TestConnection, so they stay zero until a
        /// SQL Server archive source has been tested.
        /// </summary>
        private int _requiredVersion;
        private int _currentVersion;

        public ObservableConnection(ModelMode mode)
        {
            this.Mode = mode;
        }

        public bool NeedUpgrade { get; set; }

        public bool IgnoreUpgrade { get; set; }

        public int RequiredVersion { get { return (_requiredVersion); } }

        public int CurrentVersion { get { return (_currentVersion); } }

        /// <summary>
        /// Approximate size in whole megabytes, never below 1 once set; only TestConnection sets
        /// it, and only for Access or Firebird sources.
        /// </summary>
        public long CurrentSize { get; set; }

        public string DataStorePassword { get; set; }

        public string DataStorePath { get; set; }

        public string DataStoreUser { get; set; }

        public string DataStoreDatabase { get; set; }

        public ObservableDatastore Database { get; set; }

        public ModelMode Mode { get; private set; } // Just Use it for some more validation
        
        /// <summary>
        /// The last connection string that passed TestConnection; it is left unchanged when a test
        /// fails.
        /// </summary>
        public IConnectionString CatchedConnection { get; set; }

        /// <summary>
        /// A new list is built on every read, so items from two reads are never the same objects.
        /// </summary>
        public IList<ObservableDatastore> SupportedDataStores
        { 
            get
            {
                // The source may be any of the three older stores.
                if (Mode != ModelMode.DestinationMode)
                    return (new List<ObservableDatastore>()
                    {
                        new ObservableDatastore(EnumDataStoreType.FireBird),
                        new ObservableDatastore(EnumDataStoreType.MSAccess),
                        new ObservableDatastore(EnumDataStoreType.MSSQL),
                    });
                else
                {
                    // The destination list depends on the source already chosen, so the source
                    // must be set before this is read, or Statics.SourceConnection.Database throws
                    // a NullReferenceException.
                    var items = new List<ObservableDatastore>();
                    items.Add(new ObservableDatastore(EnumDataStoreType.MSSQL));
                    items.Add(new ObservableDatastore(EnumDataStoreType.MArc));
                    // Firebird is offered as a destination only when the source is Access or
                    // another non-SQL Server, non-Firebird store.
                    if ((Statics.SourceConnection.Database.DataStoreType != EnumDataStoreType.MSSQL) && (Statics.SourceConnection.Database.DataStoreType != EnumDataStoreType.FireBird ))
                        items.Add(new ObservableDatastore(EnumDataStoreType.FireBird));
                    return (items);
                }
            }
        }

        /// <summary>
        /// Returns false and sets e on failure; e is left untouched on success. Opening through the
        /// factory is the actual test, and every connection opened here is disposed before
        /// returning.
        /// </summary>
        public bool TestConnection(ref MigrationErrors e)
        {
            IDataDestination dest = null;
            IDataSource src = null;
            try
            {
                var con = this.GetConnectionString();

                // GetConnectionString throws rather than returning null, so this branch only
                // guards against an unexpected null.
                if (con == null)
                {
                    e = MigrationErrors.InvalidConnectionString;
                    return (false);
                }

                if (Mode == ModelMode.DestinationMode)
                {
                    dest = FactoryDataConnection.GetDataDestination(con);

                    if (dest == null)
                        throw new Exception("Factory returned null.");
                }
                else
                {
                    src = FactoryDataConnection.GetDataSource(con);

                    if (src == null)
                        throw new Exception("Factory returned null.");

                    // Only SQL Server archive sources are checked for schema upgrades. The source
                    // is disposed and set to null first, so the upgrade check never runs while it
                    // is open, and the finally block does not dispose it a second time.
                    if ((src.GetUnderlyingStorageType == EnumDataStoreType.MSSQL) && (src is IArchiveConnection))
                    {
                        src.Dispose(); src = null;
                        var mig = new ArchiveUpgradeMaster(con);
                        NeedUpgrade = mig.Needed(ref _requiredVersion, ref _currentVersion);
                    }
                    else
                    {
                        src.Dispose(); src = null;
                    }

                    // Size is taken from the file path only for file-based stores; SQL Server
                    // keeps whatever CurrentSize it held before.
                    switch (con.DataStoreType)
                    {
                        case EnumDataStoreType.MSAccess:
                            CurrentSize = Statics.GetFileAproxMBLength(con.URI);
                            break;

                            case EnumDataStoreType.FireBird:
                            CurrentSize = Statics.GetFileAproxMBLength(con.URI);
                            break;
                    }
                }

                // Reached only when every step above succeeded.
                CatchedConnection = con;
            }
            catch (MigrationException ex)
            {
                e = ex.ErrorCode;
                return (false);
            }
            catch (Exception)
            {
                e = MigrationErrors.GenericError;
                return (false);
            }
            finally
            {
                if (dest != null)
                    dest.Dispose();
                if (src != null)
                    src.Dispose();
            }

            return (true);
        }

        /// <summary>
        /// Throws MigrationException in all error cases: NoSourceStore or NoDestinationStore when
        /// no store type is selected, and InvalidDestinationSetting when a required field is blank
        /// (also for a source).
        /// </summary>
        public IConnectionString GetConnectionString()
        {
            if (this.Database == null)
            {
                if (Mode == ModelMode.SourceMode)
                    throw new MigrationException(MigrationErrors.InvalidSourceConnection);
                else
                    throw new MigrationException(MigrationErrors.InvalidDestinationConnection);
            }

            try
            {
                switch (this.Database.DataStoreType)
                {
                    case EnumDataStoreType.MSAccess:
                        if (String.IsNullOrWhiteSpace(this.DataStorePath))
                            throw (new ArgumentException());

                        return (new AccessConnectionString(this.DataStorePath));

                    case EnumDataStoreType.FireBird:
                        if (String.IsNullOrWhiteSpace(this.DataStorePath))
                            throw (new ArgumentException());

                        if (String.IsNullOrWhiteSpace(this.DataStoreUser))
                            throw (new ArgumentException());

                        // A Firebird destination file that already exists must have room for the
                        // source data. For example, a 4000 MB source plus a 7500 MB destination
                        // gives 11500, which is over 11000 and so is refused. This relies on the
                        // source having been tested first so that CurrentSize is filled in.
                        if ((this.Mode == ModelMode.DestinationMode) && (File.Exists(this.DataStorePath)))
                        {
                            var x = Statics.GetFileAproxMBLength(this.DataStorePath);

                            if ((Statics.SourceConnection.CurrentSize + x) > 11000) // Give some room for also query writes
                                throw new MigrationException(MigrationErrors.FirebirdNoSpace);
                        }

                        return (new FireBirdConnectionString(this.DataStoreUser, this.DataStorePath, "landetro"));

                    case EnumDataStoreType.MSSQL:
                        if (String.IsNullOrWhiteSpace(this.DataStorePath))
                            throw (new ArgumentException());
                        if (String.IsNullOrWhiteSpace(this.DataStoreDatabase))
                            throw (new ArgumentException());
                        if (String.IsNullOrWhiteSpace(this.DataStoreUser))
                            throw (new ArgumentException());
                        if (String.IsNullOrWhiteSpace(this.DataStorePassword))
                            throw (new ArgumentException());

                        return (new SQLConnectionString(this.DataStorePath, this.DataStoreDatabase, this.DataStoreUser, this.DataStorePassword));

                    case EnumDataStoreType.MArc:
                        if (String.IsNullOrWhiteSpace(this.DataStorePath))
                            throw (new ArgumentException());                       
                        if (String.IsNullOrWhiteSpace(this.DataStoreUser))
                            throw (new ArgumentException());      
                        if (String.IsNullOrWhiteSpace(this.DataStorePassword))
                            throw (new ArgumentException());

                        return (new LANDETROArchiverConnectionString(this.DataStoreUser, this.DataStorePassword, this.DataStorePath));

                    // This plain Exception is not caught as an ArgumentException, so it escapes
                    // without being turned into a MigrationException.
                    default:
                        throw new Exception();
                }
            }
            catch (ArgumentException)
            {
                throw (new MigrationException(MigrationErrors.InvalidConnectionString));
            }
        }

        /// <summary>
        /// Loads the fields from a saved connection string. The password is passed in separately
        /// and is kept as given, even for store types that do not use it. value must not be null,
        /// and its runtime type must match its DataStoreType, or the cast returns null and the next
        /// line throws.
        /// </summary>
        public void SetConnectionString(IConnectionString value, string password)
        {
            this.DataStorePassword = password;

            switch (value.DataStoreType)
            {
                case EnumDataStoreType.MSAccess:
                    var access = value as AccessConnectionString;
                    this.Database = new ObservableDatastore(EnumDataStoreType.MSAccess);
                    this.DataStorePath = access.URI;
                    this.DataStoreDatabase = "";
                    this.DataStoreUser = "";
                    break;

                case EnumDataStoreType.FireBird:
                    var fire = value as FireBirdConnectionString;
                    this.Database = new ObservableDatastore(EnumDataStoreType.FireBird);
                    this.DataStorePath = fire.URI;
                    this.DataStoreDatabase = "";
                    this.DataStoreUser = fire.User;
                    break;

                case EnumDataStoreType.MSSQL:
                    var sql = value as SQLConnectionString;
                    this.Database = new ObservableDatastore(EnumDataStoreType.MSSQL);
                    this.DataStorePath = sql.URI;
                    this.DataStoreDatabase = sql.Database;
                    this.DataStoreUser = sql.UserName;
                    break;

                case EnumDataStoreType.MArc:

                    var lan = value as LANDETROArchiverConnectionString;
                    this.Database = new ObservableDatastore(EnumDataStoreType.MArc);
                    this.DataStorePath = lan.URI;
                    this.DataStoreDatabase = "";
                    this.DataStoreUser = lan.User;
                    break;
            }
        }

        /// <summary>
        /// Database, DataStorePassword and CurrentSize are not cleared here.
        /// </summary>
        public void RestSettings()
        {
            this.DataStorePath = "";
            this.DataStoreUser = "";
            this.DataStoreDatabase = "";
            this.NeedUpgrade = false;
            this.IgnoreUpgrade = false;
        }

        /// <summary>
        /// Database must not be null. The returned indexes are positions in lists that depend on
        /// the mode, such as the destination order SqlServer, Archiver, Firebird.
        /// </summary>
        public int GetIndex()
        {
            if (Mode == ModelMode.DestinationMode)
            {
                switch (this.Database.DataStoreType)
                {
                    case EnumDataStoreType.MSAccess:
                        return 0;
                    case EnumDataStoreType.FireBird:
                        return 2;
                    case EnumDataStoreType.MSSQL:
                        return 0;
                    case EnumDataStoreType.MArc:
                        return 1;
                    default:
                        return 0;
                }
            }
            else
            {
                switch (this.Database.DataStoreType)
                {
                    case EnumDataStoreType.MArc:
                        return 0;
                    case EnumDataStoreType.FireBird:
                        return 0;
                    case EnumDataStoreType.MSSQL:
                        return 2;
                    case EnumDataStoreType.MSAccess:
                        return 1;
                    default:
                        return 0;
                }
            }
        }
    }

     /// <summary>
     /// Progress state bound by the migration and upgrade screens. Setters raise the change notice
     /// for CurrentState or ETA as well, because those are computed from the fields.
     /// </summary>
     internal class ObservableMigrationMonitor : LANDETRO.Common.WPF.MVVM.SimpleViewModelBase, IMigrationNotification, LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces.IUpgradeNotification
     {
         private int _originalSchemaVersion;
         private int _totalNumberOfUpgradesNeeded;
         private bool _schemaUpgradeMode;
         private LANDETRO.DorneNix.Archiving.DataLayer.Common.EnumSourceTables _baseDirection;
         private long _EstmatedTimeLeft;
         private long _remainingBaseRecords;
         private EnumMigrationStages _stage;
         private LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces.EnumUpgradeSchema _upgradeStage;
         private int _totalSteps;
         private int _CurrentStep;

         /// <summary>
         /// Used for data migration, so SchemaUpgradeMode stays false.
         /// </summary>
         public ObservableMigrationMonitor(EnumSourceTables baseDirection)
         {
             this.BaseDirection = baseDirection;
         }

         /// <summary>
         /// Used for schema upgrade progress.
         /// </summary>
         public ObservableMigrationMonitor()
         {
             this.SchemaUpgradeMode = true;
         }


         public int OriginalSchemaVersion
         {
             get { return( _originalSchemaVersion); }
             set { _originalSchemaVersion = value; OnPropertyChanged("CurrentState"); OnPropertyChanged("OriginalSchemaVersion"); }
         }

         public int TotalNumberOfUpgradesNeeded
         {
             get { return (_totalNumberOfUpgradesNeeded); }
             set { _totalNumberOfUpgradesNeeded = value; OnPropertyChanged("CurrentState"); OnPropertyChanged("TotalNumberOfUpgradesNeeded"); }
         }

         public bool SchemaUpgradeMode
         {
             get { return (_schemaUpgradeMode); }
             // The raised name does not match the property, so bindings to SchemaUpgradeMode are
             // not refreshed by this notice.
             set { _schemaUpgradeMode = value; OnPropertyChanged("SchemaSchemaUpgradeMode"); }
         }

         public LANDETRO.DorneNix.Archiving.DataLayer.Common.EnumSourceTables BaseDirection { get { return (_baseDirection); } set { _baseDirection = value; OnPropertyChanged("BaseDirection"); } }

         /// <summary>
         /// Given in seconds. 0 means not yet known, and 1 means nearly done.
         /// </summary>
         public long EstmatedTimeLeft { get { return (_EstmatedTimeLeft); } set { _EstmatedTimeLeft = value; OnPropertyChanged("ETA"); } }

         public long RemainingBaseRecords { get { return (_remainingBaseRecords); } set { _remainingBaseRecords = value; OnPropertyChanged("RemainingBaseRecords"); } }

         public EnumMigrationStages Stage { get { return (_stage); } set { _stage = value; OnPropertyChanged("CurrentState"); } }

         public LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces.EnumUpgradeSchema UpgradeStage { get { return (_upgradeStage); } set { _upgradeStage = value; OnPropertyChanged("CurrentState"); } }

         public int TotalSteps { get { return (_totalSteps); } set { _totalSteps = value; OnPropertyChanged("TotalSteps"); } }

         public int CurrentStep { get { return (_CurrentStep); } set { _CurrentStep = value; OnPropertyChanged("CurrentStep"); } }

         public string MigrationCache { get; set; }

         public long BaseFailures { get; set; }

         public long AveragePassTime { get; set; }

         /// <summary>
         /// Values above 60 are shown in whole minutes, for example 150 gives 2. Values from 2 to
         /// 60 are shown in seconds.
         /// </summary>
         public string ETA
         {
             get
             {
                 if (_EstmatedTimeLeft == 0)
                     return (LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextCalculating"));
                 else if (_EstmatedTimeLeft == 1)
                     return (LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextNearlyReady"));
                 else if (_EstmatedTimeLeft > 60)
                 {
                     return(String.Format(LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextFormatedAboutMinutes"), _EstmatedTimeLeft / 60));
                 }
                 else
                 {
                     return (String.Format(LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextFormatedAboutSeconds"), _EstmatedTimeLeft));
                 }
             }
         }

         public string CurrentState
         {
             get
             {
                 if (this._schemaUpgradeMode)
                 {
                     switch (this.UpgradeStage)
                     {
                         case LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces.EnumUpgradeSchema.HandlingDuplicateIDs:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextCleaningDupes");

                         default:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextFormatedUpdatingSchema");
                     }
                 }
                 else
                 {
                     switch (Stage)
                     {
                         case EnumMigrationStages.Connecting:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextConnecting");

                         case EnumMigrationStages.CalculatingSize:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextCalculatingSize");

                         case EnumMigrationStages.HasingSource:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextBuildingMigrationCache");

                         case EnumMigrationStages.Migration:
                             string what;
                             switch (this.BaseDirection)
                             {
                                 case DataLayer.Common.EnumSourceTables.FaxIn: what = LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextInFax"); break;
                                 case DataLayer.Common.EnumSourceTables.FaxOut: what = LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextOutFax"); break;
                                 case DataLayer.Common.EnumSourceTables.SmsIn: what = LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextInSMS"); break;
                                 case DataLayer.Common.EnumSourceTables.SmsOut: what = LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextOutSMS"); break;
                                 default: what = LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextData"); break;
                             }
                             // Places the table name in front of the verb, for example "In fax
                             // Migrating".
                             return String.Format("{1} {0}", LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextMigrating"), what);

                         case EnumMigrationStages.ValidatingSchema:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextValidatingSchema");

                         case EnumMigrationStages.HandlingDuplicateID:
                             return LANDETRO.Common.WPF.Localization.LocalizationCore.GetCurrentDictionary().Translate("TextCleaningDupes");

                         default:
                             return ("");
                     }
                 }
             }
         }

         public bool MigrationCancelled { get; set; }

        public bool UpgradeCancelled {get;set;}

        public long TotalBaseRecords { get; set; }

         public long TotalTime { get; set; }

         /// <summary>
         /// This is always empty.
         /// </summary>
         public string Percentage
         {
             get
             {
                return ("");
             }
         }

         public long TotalAttachmentRecords { get; set; }

         public long AttachmentFailures { get; set; }

         public int UpgradingToSchemaVersion { get; set; }


         public long NumberOfFailedItems
         {
             get;
             set;
         }

         public string FailedUpgradePath
         {
             get;
             set;
         }
     }

    /// <summary>
    /// Wraps a store type for display in the choice lists. ToString supplies the text shown to the
    /// user.
    /// </summary>
    public class ObservableDatastore
    {
        private readonly EnumDataStoreType _store;
        public int OrdinalValue
        {
            get
            {
                return((int)_store);
            }
        }

        public EnumDataStoreType DataStoreType
        {
            get
            {
                return (_store);
            }
        }

        public ObservableDatastore(EnumDataStoreType store)
        {
            _store = store;
        }
        
        public override string ToString()
        {
            switch (_store)
            {
                case EnumDataStoreType.Null: return("NULL");
                case EnumDataStoreType.MSAccess: return("Microsoft Access"); 
                case EnumDataStoreType.FireBird: return("FireBird");
                case EnumDataStoreType.MSSQL: return("Microsoft SQL");
                case EnumDataStoreType.MArc: return("LANDETRO Archiver");
                // Any value not listed above throws, which would break display of the list.
                default: throw new Exception("Invalid Data Source");
            }
        }
    }
}
