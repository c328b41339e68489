using LANDETRO.DorneNix.Archiving.DataLayer;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections;

namespace LANDETRO.DorneNix.WCF.ReportScheduler.Service
{
    /// <summary>
    /// Opens the two data stores the scheduler uses. Each getter returns null when its connection
    /// string is not configured, and callers own and dispose what they get back.
    /// </summary>
    public static class DatabaseManager
    {
        public static IReportOptionsData GetReportOptionsStore()
        {
            // The report schedules live in the user management database, not in the archive
            // database.
            IConnectionString userManagementConnection = DorneNixConfiguration.GetUserManagementConnection();

            if (userManagementConnection != null)
            {
                return LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections.FactoryDataConnection.GetReportOptionsStore(userManagementConnection.ConnectionString);
            }

            return null;
        }

        public static IArchiveConnection GetReportingConnection()
        {
            // Reports are built from the separate reporting (archive) connection.
            IConnectionString connectionString = DorneNixConfiguration.GetReportingConnectionString();

            if (connectionString != null)
            {
                return LANDETRO.DorneNix.Archiving.DataLayer.FactoryDataConnection.GetArchiveStore(connectionString);
            }

            return null;
        }
    }
}
