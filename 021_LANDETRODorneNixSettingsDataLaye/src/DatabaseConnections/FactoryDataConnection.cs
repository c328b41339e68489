namespace LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Both factory methods return a FirebirdConnection, so callers depend only on the interfaces.
    /// </summary>
    public static class FactoryDataConnection
    {
		public static IReportOptionsData GetReportOptionsStore(string connectionString)
		{
			return new FirebirdConnection(connectionString);
		}

		/// <summary>
		/// Each call creates a separate instance, even for the same connection string.
		/// </summary>
		public static IUserSettingsData GetUserSettingsStore(string connectionString)
		{
			return new FirebirdConnection(connectionString);
		}
		
    }
}
