using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using LANDETRO.Common.Logging;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.Common.WPF.Navigation;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.Migration.Core;
using LANDETRO.DorneNix.Archiving.Migration.Core.Factories;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.Model;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.View;
using LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp.ViewModels;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Archiving.Migration.UI.WpfApp
{
    /// <summary>
    /// The wizard started with the command line of the archive upgrade step:
    /// <c>SCHEMA_UPGRADE &lt;type&gt; "&lt;connection string&gt;"</c> upgrades an archive's schema (type 1
    /// Firebird, 2 SQL Server); <c>&lt;type&gt; "&lt;file&gt;" &lt;type&gt; "&lt;file&gt;"</c> migrates the faxes and SMS of the
    /// source store into the destination store (types as EnumDataStoreType: 0 Access, 1 Firebird).
    /// On failure the MigrationFailed page is shown until it is closed. Exit code 0 on success, 1 on
    /// failure.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// The tables a migration moves, in this order.
        /// </summary>
        private static readonly EnumSourceTables[] MigratedTables =
        {
            EnumSourceTables.FaxIn, EnumSourceTables.FaxOut, EnumSourceTables.SmsIn, EnumSourceTables.SmsOut
        };

        /// <summary>
        /// The single-threaded apartment is needed by the WPF window shown on failure.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            LogManager.Initialize(FMDirectory.RegistryConfigPath);
            Statics.Logger = LogManager.GetLogger("Archiving.Migration.UI");
            Statics.CommandLineMode = true;
            CultureInfo english = new CultureInfo("en");
            // English comes from this assembly's own resources and is registered before the
            // discovered satellites. The failure window's title is translated through these
            // dictionaries.
            LocalizationCore.RegisterDictionary(english, ResourcesSatelliteLocalizationDictionary.Create(Assembly.GetExecutingAssembly(), english));
            foreach (ResourcesSatelliteLocalizationDictionary satellite in ResourcesSatelliteLocalizationDictionary.DiscoverSatellites())
            {
                LocalizationCore.RegisterDictionary(satellite.Culture, satellite);
            }

            // Only an exact, case-sensitive SCHEMA_UPGRADE first argument selects the upgrade.
            // Anything else, including no arguments at all, is read as a migration.
            bool schemaUpgrade = args.Length > 0 && args[0] == "SCHEMA_UPGRADE";
            MigrationErrors result;
            try
            {
                result = schemaUpgrade ? UpgradeSchema(args) : Migrate(args);
            }
            catch (MigrationException ex)
            {
                // A MigrationException carries its own code; FromFile throws one for an unknown
                // type. Any other exception becomes GenericError, such as a non-numeric type
                // argument failing int.Parse.
                result = ex.ErrorCode;
            }
            catch (Exception ex)
            {
                Statics.Logger.Error("App: the job failed.", ex);
                result = MigrationErrors.GenericError;
            }
            Statics.Logger.InfoForce("App: [{0}] finished: {1}", string.Join(" ", args), result);

            // Only success skips the UI. A failure blocks on the MigrationFailed window until it
            // is closed, then exits with 1.
            if (result == MigrationErrors.OK)
            {
                return 0;
            }

            // The navigation view model must exist before the page is navigated to, because its
            // CurrentElement becomes the window content.
            Statics.MainRegionVM = new NavigationViewModel();
            Statics.MainRegionVM.Navigate(new MigrationFailed(new FinishedViewModel(result, schemaUpgrade)));
            new App().Run(new Window { Title = LocalizationCore.GetCurrentDictionary().Translate("TextTitle"), Width = 480, Height = 200, Content = Statics.MainRegionVM.CurrentElement });
            return 1;
        }

        /// <summary>
        /// Upgrades the archive's schema when ArchiveUpgradeMaster says it is needed.
        /// </summary>
        private static MigrationErrors UpgradeSchema(string[] args)
        {
            // The SCHEMA_UPGRADE marker, the type and the connection string are all needed. With
            // fewer arguments the result is an invalid connection string.
            if (args.Length < 3)
            {
                return MigrationErrors.InvalidConnectionString;
            }

            IConnectionString connection;
            // Only Firebird and SQL Server can be upgraded. Access or any other number gives
            // InvalidSourceType.
            switch ((EnumDataStoreType)int.Parse(args[1]))
            {
                case EnumDataStoreType.FireBird:
                    connection = new FireBirdConnectionString(args[2]);
                    break;
                case EnumDataStoreType.MSSQL:
                    connection = new SQLConnectionString(args[2]);
                    break;
                default:
                    return MigrationErrors.InvalidSourceType;
            }

            ArchiveUpgradeMaster master = new ArchiveUpgradeMaster(connection);
            int required = 0, current = 0;
            // Needed fills in the required and current versions; both are used only for logging.
            if (!master.Needed(ref required, ref current))
            {
                Statics.Logger.InfoForce("App: schema version {0} is current, no upgrade needed.", current);
                return MigrationErrors.OK;
            }

            ObservableMigrationMonitor monitor = new ObservableMigrationMonitor();
            Statics.Logger.InfoForce("App: upgrading schema version {0} to {1}.", current, required);
            // Failed items are only logged. The upgrade counts as a success whenever Upgrade
            // returns true.
            if (!master.Upgrade(monitor))
            {
                return MigrationErrors.InvalidSchema;
            }
            Statics.Logger.InfoForce("App: schema upgraded [failed items: {0}] [{1}]", monitor.NumberOfFailedItems, monitor.FailedUpgradePath);
            return MigrationErrors.OK;
        }

        /// <summary>
        /// Tests both stores as the connection pages do, then migrates each table.
        /// </summary>
        private static MigrationErrors Migrate(string[] args)
        {
            // Expects source type and file, then destination type and file.
            if (args.Length < 4)
            {
                return MigrationErrors.InvalidConnectionString;
            }

            MigrationErrors error = MigrationErrors.OK;
            // The source is tested before the destination is set, so a bad source returns its
            // error without the destination being touched.
            Statics.SourceConnection.SetConnectionString(FromFile(args[0], args[1]), string.Empty);
            if (!Statics.SourceConnection.TestConnection(ref error))
            {
                return error;
            }
            Statics.DestinatonConnection.SetConnectionString(FromFile(args[2], args[3]), string.Empty);
            if (!Statics.DestinatonConnection.TestConnection(ref error))
            {
                return error;
            }

            foreach (EnumSourceTables table in MigratedTables)
            {
                ObservableMigrationMonitor monitor = new ObservableMigrationMonitor(table);
                // Each table gets a new migrator, disposed before the next table starts. Tables go
                // in MigratedTables order, and one table's failures do not stop the later ones.
                using (IMigrator migrator = FactoryMigrators.Construct_ArchiveMigrator(Statics.SourceConnection.CatchedConnection, Statics.DestinatonConnection.CatchedConnection, false))
                {
                    migrator.Start(table, monitor);
                }
                Statics.Logger.InfoForce("App: {0} migrated [records: {1}] [failures: {2}] [{3}]", table, monitor.TotalBaseRecords, monitor.BaseFailures, monitor.MigrationCache);
            }
            return MigrationErrors.OK;
        }

        /// <summary>
        /// The connection to a store file of the given type (0 Access, 1 Firebird).
        /// </summary>
        private static IConnectionString FromFile(string type, string path)
        {
            switch ((EnumDataStoreType)int.Parse(type))
            {
                case EnumDataStoreType.MSAccess:
                    return new AccessConnectionString(path);
                case EnumDataStoreType.FireBird:
                    return new FireBirdConnectionString("landetro", path, "landetro");
                // Any number other than 0 or 1 throws, and Main reports the exception's code.
                default:
                    throw new MigrationException(MigrationErrors.InvalidSourceType);
            }
        }
    }
}
