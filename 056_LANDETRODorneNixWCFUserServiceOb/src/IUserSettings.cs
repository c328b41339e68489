namespace LANDETRO.DorneNix.WCF.User.ServiceObjects
{
    using System;
    using System.ServiceModel;
    using LANDETRO.Common.WCF.Base;
    using LANDETRO.DorneNix.Settings;

    /// <summary>
    /// Interface IUserSettings
    /// </summary>
    [ServiceContract]
    public interface IUserSettings : IServiceBaseCommon, IDisposable
    {
        /// <summary>
        /// Gets the user settings.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>LANDETRO.DorneNix.Settings.UserSettings.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        UserSettings GetUserSettings(Culture culture, string userId);
          
        /// <summary>
        /// Saves the user settings.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="userSettings">The user settings.</param>
        /// <returns><c>true</c> if succesful, <c>false</c> otherwise</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool SaveUserSettings(Culture culture, UserSettings userSettings);
    }
}
