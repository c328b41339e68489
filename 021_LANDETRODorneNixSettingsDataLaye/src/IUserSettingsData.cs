using System;

namespace LANDETRO.DorneNix.Settings.DataLayer
{
    #region UserSettingsData

    /// <include file='Docs\DataLayer.xml' path='Documentation/Class[@name="UserSettingsData"]/docs/*'/>	
    public interface IUserSettingsData : IDisposable
    {
        #region SaveUserSettings

        /// <include file='Docs\DataLayer.xml' path='Documentation/Class[@name="UserSettingsData"]/SaveUserSettings/docs/*'/>	
        bool SaveUserSettings(UserSettings settings);

        #endregion

        #region DeleteUserSettings

        /// <include file='Docs\DataLayer.xml' path='Documentation/Class[@name="UserSettingsData"]/DeleteUserSettings/docs/*'/>	
        void DeleteUserSettings(Guid userID);

        #endregion

        #region GetUserSettings

        /// <include file='Docs\DataLayer.xml' path='Documentation/Class[@name="UserSettingsData"]/GetUserSettings/docs/*'/>
        UserSettings GetUserSettings(string userID);

        #endregion
    }
    #endregion
}
