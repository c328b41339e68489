using System;
using System.Threading;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Settings;
using LANDETRO.DorneNix.Settings.DataLayer;
using LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.WCF.User.ServiceObjects;
using LANDETRO.Common.WCF.Base;
using LANDETRO.DorneNix.Common;

namespace LANDETRO.DorneNix.WCF.User.Service
{
    /// <summary>
    /// Provides all methods relating users interface settings
    /// </summary>
    public class UserSettingsService :
        WCFServiceBase,
        IUserSettings
    {
        #region Public Methods
        /// <summary>
        /// Gets the interface settings for the given user
        /// </summary>
        /// <param name="culture">The <see cref="Culture"/> to use</param>
        /// <param name="userId">The Id of the user</param>
        /// <returns>The <see cref="UserSettings"/> for the given user; or null on an error</returns>
        public UserSettings GetUserSettings(Culture culture, string userId)
        {
            // Every failure, including a null culture or an unknown culture name, is logged and
            // reported only as a null result.
            try
            {
                Logger.Instance.Info("Method: GetUserSettings");
                //set the current thread
                UpdatedCurrentThread(culture);

                // If no connection is configured, GetUserSettingsStore returns null. The using
                // block tolerates that, but the call inside it then throws, and the catch turns
                // that into a null result.
                using (IUserSettingsData settingsLayer = GetUserSettingsStore())
                {
                    UserSettings settings = settingsLayer.GetUserSettings(userId);
                    // Converts the stored UTC dates into the client's local time using
                    // culture.UtcOffset. This mutates the object returned by the store in place. A
                    // null result from the store passes through unchanged, so a null return can
                    // mean either "no settings" or an error.
                    return ServerToClient(culture, settings);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Saves user's settings
        /// </summary>
        /// <param name="culture">The <see cref="Culture"/> to use</param>
        /// <param name="userSettings">The settings to save</param>
        /// <returns>Returns true on success; false otherwise</returns>
        public bool SaveUserSettings(Culture culture, UserSettings userSettings)
        {
            // As in GetUserSettings, every exception is reduced to false, so callers cannot tell a
            // rejected save from a configuration or culture error.
            try
            {
                Logger.Instance.Info("Method: SaveUserSettings");
                //set the current thread
                UpdatedCurrentThread(culture);

                // A null store here makes SaveUserSettings throw, which the catch reports as false
                // rather than as a missing configuration.
                using (IUserSettingsData settingsLayer = GetUserSettingsStore())
                {
                    // Dates must be shifted to UTC before saving, because GetUserSettings treats
                    // stored dates as UTC when converting back. The caller's object is modified in
                    // place, not copied.
                    userSettings = ClientToServer(culture, userSettings);

                    return settingsLayer.SaveUserSettings(userSettings);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// This is used by WCF to see if the service is alive
        /// </summary>
        void IServiceBaseCommon.Alive()
        {
            base.Alive();
        }

        /// <summary>
        /// Disposes all details
        /// </summary>
        public void Dispose()
        {
            // Each call opens and disposes its own store, so this instance holds nothing to
            // release.
            Logger.Instance.Info("Method: Dispose");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the correct dal2 connection in order to connect to the UserSettings store.
        /// </summary>
        /// <returns>Returns the dal2 connection if successful, otherwise returns null.</returns>
        private IUserSettingsData GetUserSettingsStore()
        {
            Logger.Instance.Info("GetUserSettingsStore:: GetUserManagementConnection");

            // Initialize a connection based on the user management configuration.
            IConnectionString connectionString = DorneNixConfiguration.GetUserManagementConnection();

            if (connectionString != null)
            {
                // If a connection string has been successfully retrieved the retrieve the user settings data 
                // structure using the connect string.
                Logger.Instance.Info("GetUserSettingsStore:: Connection retrieved ({0}), get database store", connectionString.URI);
                return FactoryDataConnection.GetUserSettingsStore(connectionString.ConnectionString);
            }

            Logger.Instance.Error("GetUserSettingsStore:: Connection could not be retrieved");
            return null;
        }

        /// <summary>
        /// Gets the report options object from the data store
        /// </summary>
        /// <returns>The <see cref="IReportOptionsData"/> or null if no store could be configured</returns>
        private IReportOptionsData GetReportOptionsStore()
        {
            Logger.Instance.Info("GetReportOptionsStore:: GetUserManagementConnection");

            // Initialize a connection based on the user management configuration.
            IConnectionString connectionString = DorneNixConfiguration.GetUserManagementConnection();

            if (connectionString != null)
            {
                // If a connection string has been successfully retrieved the retrieve the report options data 
                // structure using the connect string.
                Logger.Instance.Info("GetReportOptionsStore:: Connection retrieved ({0}), get database store", connectionString.URI);
                return FactoryDataConnection.GetReportOptionsStore(connectionString.ConnectionString);
            }

            Logger.Instance.Error("GetReportOptionsStore:: Connection could not be retrieved");
            return null;
        }

        /// <summary>
        /// Converts the server side data to client side culture
        /// In this case, converts only the dates
        /// </summary>
        /// <param name="culture">The <see cref="Culture"/> to use</param>
        /// <param name="settings">The <see cref="UserSettings"/> to convert</param>
        /// <returns>The modified <see cref="UserSettings"/></returns>
        private UserSettings ServerToClient(Culture culture, UserSettings settings)
        {
            //important check
            if (settings != null && settings.ReportsScope != null && settings.ReportsScope.DateRange != null)
            {
                // Only dates that have a value are shifted, so an open-ended range keeps its null
                // bound.
                if (settings.ReportsScope.DateRange.DateFrom.HasValue)
                    settings.ReportsScope.DateRange.DateFrom = settings.ReportsScope.DateRange.DateFrom.Value.ToClientTime(culture.UtcOffset);
                if (settings.ReportsScope.DateRange.DateTo.HasValue)
                    settings.ReportsScope.DateRange.DateTo = settings.ReportsScope.DateRange.DateTo.Value.ToClientTime(culture.UtcOffset);
            }
            return settings;
        }

        /// <summary>
        /// Converts the client to server date
        /// </summary>
        /// <param name="culture">The <see cref="Culture"/> to use</param>
        /// <param name="settings">The <see cref="UserSettings"/> to convert</param>
        /// <returns>The modified <see cref="UserSettings"/></returns>
        private UserSettings ClientToServer(Culture culture, UserSettings settings)
        {
            //check first that a date range is present
            if (settings != null && settings.ReportsScope != null && settings.ReportsScope.DateRange != null)
            {
                // Both bounds use the same offset, so converting to UTC here and back in
                // ServerToClient returns the original client values for the same culture.
                if (settings.ReportsScope.DateRange.DateFrom.HasValue)
                    settings.ReportsScope.DateRange.DateFrom = settings.ReportsScope.DateRange.DateFrom.Value.ToUtc(culture.UtcOffset);
                if (settings.ReportsScope.DateRange.DateTo.HasValue)
                    settings.ReportsScope.DateRange.DateTo = settings.ReportsScope.DateRange.DateTo.Value.ToUtc(culture.UtcOffset);
            }
            return settings;
        }

        /// <summary>
        /// Updates the current thread by setting the culture
        /// </summary>
        /// <param name="culture">Sets the given <see cref="Culture"/></param>
        private void UpdatedCurrentThread(Culture culture)
        {
            //update current thread based on client's culture
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture.CultureID);
            // The CultureInfo constructors throw for names they do not recognise. Both cultures
            // stay set on this thread after the call returns, because they are never restored.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture.UICultureID);
            Logger.Instance.Info("Current thread Culture changed to '{0}' and UICulture to '{1}'", Thread.CurrentThread.CurrentCulture.ToString(), Thread.CurrentThread.CurrentUICulture.ToString());
        }
        #endregion
    }
}
