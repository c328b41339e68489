using System;
using System.Collections.Generic;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections;
using LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections.DataStores;
using LANDETRO.DorneNix.Archiving.Migration.Core.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Common.DatabaseManagment;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;

using LANDETRO.DorneNix.Archiving.Migration.Core.Other;

namespace LANDETRO.DorneNix.Archiving.Migration.Core
{
    /// <summary>
    /// Responsible for checking and upgrading the schemas of the archiving datastores.
    /// </summary>
    public class ArchiveUpgradeMaster
    {
        private ILogger _logger;

        /// <summary>
        /// Provider class for the upgrade process of the destination datastore.
        /// </summary>
        private IList<ISchemaProvider> _dsManager;

        /// <summary>
        /// Builds the list of schema providers to check. Firebird always adds reporting, then
        /// archiving only when it is a separate database; SQL Server adds archiving only.
        /// </summary>
        public ArchiveUpgradeMaster(IConnectionString conn)
        {
            LogManager.Initialize();
            _logger = LogManager.GetLogger("Archiving.SchemaUpgrade");
            _dsManager = new List<ISchemaProvider>();
          
            if (conn.DataStoreType == EnumDataStoreType.FireBird)
            {
                //FIREBIRD UPGRADE REQUIREMENTS
                IConnectionString fbMetaString = DorneNixConfiguration.GetFirebirdMetaConnection();
                _dsManager.Add(FactoryProvider.GetFirebirdSchemaProvider("Reporting.Firebird.Schema", "FM_REPORTING_VERSION", fbMetaString, _logger));
                
                //Embedded Archiving is same as reporting - so skip
                if (conn.URI != fbMetaString.URI)
                {
                    _dsManager.Add(FactoryProvider.GetFirebirdSchemaProvider("Archiving.Firebird.Schema", "FM_ARCHIVING_VERSION", conn, _logger));
                }
                
            }
            else
            {
                //SQL UPGRADE REQUIREMENTS

                _dsManager.Add(FactoryProvider.GetSQLSchemaProvider("Archiving.SQL.Schema", "FM_ARCHIVING_VERSION", conn, _logger));
            }
        }
        /// <summary>
        /// One of the required schemas is requires an upgrade
        /// </summary>
        public bool Needed(ref int requiredSchemaVersion, ref int currentSchemaVersion)
        {
            // Starts at -1, so a provider that never sets the version compares as different from
            // any valid required version.
            currentSchemaVersion = -1;
            foreach (ISchemaProvider provider in _dsManager)
            {
                requiredSchemaVersion = provider.GetSchemaVersion();
                provider.VerifySchema(ref currentSchemaVersion);

                if (currentSchemaVersion != requiredSchemaVersion)
                {
                    return true;
                }
            }
            return false;       
        }
        /// <summary>
        /// Peform an upgrade on the destination required by the source
        /// </summary>
        /// <param name="notify"></param>
        public bool Upgrade(IUpgradeNotification notify)
        {
            try
            {
                foreach (ISchemaProvider provider in _dsManager)
                {
                    var connectionDetails = provider.ConnectionDetails;

                    _logger.InfoForce("ArchiveUpgradeMaster::Upgrading: Datastore URI: [{0}]", connectionDetails.URI);
                    // Duplicate ID handling runs only for SQL Server stores, and before the schema
                    // upgrade, which may rely on unique IDs.
                    if (connectionDetails.DataStoreType == EnumDataStoreType.MSSQL)
                        {
                        notify.UpgradeStage = Common.DatabaseManagment.Interfaces.EnumUpgradeSchema.HandlingDuplicateIDs;

                        using (SQLLegacyConnector connector = new SQLLegacyConnector(connectionDetails.ConnectionString))
                        {
                            long numberOfFailures;
                            DuplicateHandler handler = new DuplicateHandler(_logger, null, true);

                            // Each run gets a new GUID-suffixed folder under the archive root, so
                            // failures from separate runs never share files.
                            var failpath = FMDirectory.GetRootDirectory() + @"archive\" + ("FUpgr_" + connectionDetails.Database + "_" + Guid.NewGuid().ToString());

                #region Metrics
                        _logger.InfoForce("Metrics >>>> "); 
                        // Count failures are only logged, so a metrics error never blocks the
                        // upgrade.
                        try
                        { 
                            long meta_count;
                            long attachment_count;

                            long meta_count_out;
                            long attachment_count_out;

                            long inSMS_count;
                            long outSMS_count;
                            meta_count = connector.RetrieveRecordCount(EnumSourceTables.FaxIn, null);
                            attachment_count = connector.RetrieveRecordCount(EnumSourceTables.FaxIn_Attachment, null);
                            meta_count_out = connector.RetrieveRecordCount(EnumSourceTables.FaxOut, null);
                            attachment_count_out = connector.RetrieveRecordCount(EnumSourceTables.FaxOut_Attachment, null);
                            inSMS_count = connector.RetrieveRecordCount(EnumSourceTables.SmsIn, null);
                            outSMS_count = connector.RetrieveRecordCount(EnumSourceTables.SmsOut, null);
                            _logger.InfoForce("Inbound Faxes [Meta: {0}] [Attachments: {1}]", meta_count, attachment_count);
                            _logger.InfoForce("Outbound Faxes [Meta: {0}] [Attachments: {1}]", meta_count_out, attachment_count_out);
                            _logger.InfoForce("SMS [Inbound: {0}] [Outbound: {1}]", inSMS_count, outSMS_count);
                        }
                        catch (Exception)
                        {
                            _logger.Error("Failed to calculate Metrics.");
                        }
                        _logger.InfoForce("Metrics <<<< ");

                #endregion
                

                            
                            // Rows that cannot be fixed are written under failpath, and their
                            // count is passed back to the caller through notify.
                            handler.HandleDuplicateIDs(failpath, connector, out numberOfFailures);
                            notify.FailedUpgradePath = failpath;
                            notify.NumberOfFailedItems = numberOfFailures;

                        }
                        _logger.InfoForce("ArchiveUpgradeMaster::Upgrading: duplicate ID process ready, Datastore should be clean.", connectionDetails.URI);
                    }
                    
                    notify.UpgradeStage = Common.DatabaseManagment.Interfaces.EnumUpgradeSchema.UpgradingSchema;
                    // A failed provider ends the loop, so later providers are not attempted.
                    if (!provider.UpgradeSchema(notify))
                    {

                        _logger.Error("ArchiveUpgradeMaster::Upgrade: failed to upgrade schema.");
                        return false;
                    }
                }
               

            }
            catch (Exception ex)
            {
                _logger.Error("ArchiveUpgradeMaster::Upgrade: failed", ex);
                return false;
            }
            return true;

        }


    }
}
