using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.Migration.Core;
using LANDETRO.DorneNix.Archiving.Migration.Core.Factories;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Upgrade and migration: 051's arguments, and 016 as the migration wizard drives it between two Firebird
    /// archives (the destination's metadata also goes to the root's reporting database).
    /// </summary>
    public class MigrationTests
    {
        /// <summary>
        /// What the wizard's progress page is to the engine; it asks to stop once the given number of
        /// records has moved.
        /// </summary>
        private class Monitor : IMigrationNotification
        {
            public long StopAfter { get; set; }
            public long TotalBaseRecords { get; set; }
            public long TotalAttachmentRecords { get; set; }
            public long RemainingBaseRecords { get; set; }
            public long BaseFailures { get; set; }
            public long AttachmentFailures { get; set; }
            public long AveragePassTime { get; set; }
            public long EstmatedTimeLeft { get; set; }
            public long TotalTime { get; set; }
            public string MigrationCache { get; set; }
            public EnumMigrationStages Stage { get; set; }

            public bool MigrationCancelled
            {
                // Records moved are TotalBaseRecords minus RemainingBaseRecords; with 150 total
                // and 149 remaining that is 1, which meets StopAfter = 1. StopAfter 0 never stops.
                get { return StopAfter > 0 && TotalBaseRecords - RemainingBaseRecords >= StopAfter; }
                // The value is computed only, so whatever the engine writes here is dropped and
                // cannot clear a stop.
                set { }
            }
        }

        private class UpgradeMonitor : IUpgradeNotification
        {
            public int OriginalSchemaVersion { get; set; }
            public int UpgradingToSchemaVersion { get; set; }
            public int TotalNumberOfUpgradesNeeded { get; set; }
            public int TotalSteps { get; set; }
            public int CurrentStep { get; set; }
            public bool UpgradeCancelled { get; set; }
            public EnumUpgradeSchema UpgradeStage { get; set; }
            public long NumberOfFailedItems { get; set; }
            public string FailedUpgradePath { get; set; }
        }

        private static FireBirdConnectionString NewArchive()
        {
            // A fresh file name per call, so every test gets a new, empty archive.
            var connection = new FireBirdConnectionString("LANDETRO", Path.Combine(Path.GetTempPath(), "A" + Guid.NewGuid().ToString("N") + ".FDB"), "");
            Assert.True(FactoryDataConnection.CreateStore(EnumDataStoreType.FireBird, connection.ConnectionString));
            return connection;
        }

        private static object Query(FireBirdConnectionString archive, string sql)
        {
            using (var connection = new FbConnection(archive.ConnectionString))
            using (var command = new FbCommand(sql, connection))
            {
                connection.Open();
                // The first column of the first row comes back boxed, so callers compare against
                // the column's own type: COUNT as long, DB_VERSION as int.
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A stop asked for by the monitor surfaces as MigrationException with MigrationCancelled
        /// and ends the run quietly. Any other error code fails the test, and other exception types
        /// propagate.
        /// </summary>
        private static void Migrate(FireBirdConnectionString source, FireBirdConnectionString destination, EnumSourceTables table, Monitor monitor)
        {
            using (IMigrator migrator = FactoryMigrators.Construct_ArchiveMigrator(source, destination, false))
            {
                try
                {
                    migrator.Start(table, monitor);
                }
                catch (MigrationException e)
                {
                    Assert.Equal(MigrationErrors.MigrationCancelled, e.ErrorCode);
                }
            }
        }

        [Fact]
        public void UpgradeMainRefusesMissingOrUnknownUpgrades()
        {
            // Both cases, no argument and an unknown upgrade name, must end with exit code 2.
            foreach (string[] args in new[] { new string[0], new[] { "Upgrade.Unknown" } })
            {
                // The program path is quoted so a base directory with spaces stays one argument;
                // each further argument gets its own leading space.
                var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LANDETRO.DorneNix.Upgrade.Main.exe") + "\""
                    + string.Concat(args.Select(a => " " + a))) { UseShellExecute = false, RedirectStandardOutput = true };
                // Lets Mono map Windows-style paths, with backslashes and any case, onto the file
                // system.
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process process = Process.Start(info))
                {
                    // Standard output is drained before waiting: a full pipe would block the child
                    // and the wait would time out.
                    process.StandardOutput.ReadToEnd();
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(2, process.ExitCode);
                }
            }
        }

        [Fact]
        public void MigrationMovesFaxesAndSmsAndResumesAfterAStop()
        {
            ArchivingTests.OnOwnThread(() =>
            {
                FireBirdConnectionString source = NewArchive(), destination = NewArchive();
                using (IDataDestination store = FactoryDataConnection.GetDataDestination(source))
                {
                    for (int i = 0; i < 150; i++)
                    {
                        Exception attachmentError;
                        var fax = new OutboundFax { ID = Guid.NewGuid(), ProcessedDate = DateTime.Now, CalledNumber = "+4930" + i, StatusCode = StatusCodeFax.Success };
                        // The attachment carries the fax's ID, which is what FAX_ID counts later.
                        var attachment = new OutboundFaxAttachment { ID = fax.ID, Filename = "fax.pdf", AttachmentType = AttachmentType.PDF, Data = new byte[] { 1, 2 } };
                        store.InsertFax(fax, new List<BaseFaxAttachment> { attachment }, out attachmentError);
                    }
                    store.InsertSMS(new InboundSMS { ID = Guid.NewGuid(), ProcessedDate = DateTime.Now, Sender = "+4930123", MessageText = "Hi" });
                }

                // The run stops once one record has moved. The count of 1 to 149 shows a partial
                // copy, neither nothing nor all.
                Migrate(source, destination, EnumSourceTables.FaxOut, new Monitor { StopAfter = 1 });
                Assert.InRange((long)Query(destination, "SELECT COUNT(*) FROM FM_FAXOUT"), 1, 149);
                // A second run with no limit must finish the rest. Counting DISTINCT below lets
                // records copied both before the stop and again after it count once, so the check
                // is that none is missing.
                Migrate(source, destination, EnumSourceTables.FaxOut, new Monitor());
                // Each source table is migrated on its own; the fax runs do not carry the SMS.
                Migrate(source, destination, EnumSourceTables.SmsIn, new Monitor());

                Assert.Equal(150L, Query(destination, "SELECT COUNT(DISTINCT ID) FROM FM_FAXOUT"));
                Assert.Equal(150L, Query(destination, "SELECT COUNT(DISTINCT FAX_ID) FROM FM_FAXOUT_ATT"));
                Assert.Equal(1L, Query(destination, "SELECT COUNT(*) FROM FM_SMSIN"));
            });
        }

        [Fact]
        public void OlderArchiveNeedsAnUpgradeAndGetsIt()
        {
            ArchivingTests.OnOwnThread(() =>
            {
                // An archive of version 2 that lacks one report procedure, made by isql (the schema script of 004); a
                // schema that matches counts as current whatever its version row says.
                string file = Path.Combine(Path.GetTempPath(), "A" + Guid.NewGuid().ToString("N") + ".FDB"), script = file + ".sql";
                using (var reader = new StreamReader(typeof(FactoryDataConnection).Assembly.GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.FB_archiving_create.sql")))
                {
                    // The CREATE DATABASE line makes isql create the file first. COMMIT at the end
                    // keeps the version change and the dropped procedure.
                    File.WriteAllText(script, "CREATE DATABASE '" + file + "' USER 'SYSDBA';\n" + reader.ReadToEnd()
                        + "\nUPDATE FM_ARCHIVING_VERSION SET DB_VERSION = 2;\nDROP PROCEDURE RPT_SMSTRAFFIC_GRP_USER;\nCOMMIT;\n");
                }
                using (Process isql = Process.Start(new ProcessStartInfo("isql-fb", "-q -i \"" + script + "\"") { UseShellExecute = false }))
                {
                    Assert.True(isql.WaitForExit(60000));
                }
                var archive = new FireBirdConnectionString("LANDETRO", file, "");
                int required = 0, current = 0;
                var master = new ArchiveUpgradeMaster(archive);

                // Needed fills in both versions: 3 required, 2 found, because the schema no longer
                // matches.
                Assert.True(master.Needed(ref required, ref current));
                Assert.Equal(new[] { 3, 2 }, new[] { required, current });
                // The schema definition holds no upgrade steps up to version 3: the upgrade stamps the version.
                Assert.True(master.Upgrade(new UpgradeMonitor()));
                // DB_VERSION must read back as int 3 for this comparison to hold.
                Assert.Equal(3, Query(archive, "SELECT DB_VERSION FROM FM_ARCHIVING_VERSION"));
            });
        }
    }
}
