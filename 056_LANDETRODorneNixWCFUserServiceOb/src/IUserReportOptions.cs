namespace LANDETRO.DorneNix.WCF.User.ServiceObjects
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Collections;
    using LANDETRO.Common.WCF.Base;
    using LANDETRO.DorneNix.Settings;

    /// <summary>
    /// Interface IUserReportOptions
    /// </summary>
    [ServiceContract]
    public interface IUserReportOptions : IServiceBaseCommon, IDisposable
    {
        #region Custom Reports

        /// <summary>
        /// Saves the custom report.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns><c>true</c> if succcesful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        [FaultContract(typeof(DuplicateReportNameException))]
        bool SaveCustomReport(CustomReport report);

        /// <summary>
        /// Deletes the custom reports.
        /// </summary>
        /// <param name="reportID">The report ID.</param>
        /// <returns><c>true</c> if succesful, <c>false</c> otherwise</returns>
        [OperationContract]
        IDictionary<Guid, bool> DeleteCustomReports(Guid[] reportID);

        /// <summary>
        /// Deletes the custom report.
        /// </summary>
        /// <param name="reportID">The report ID.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise in which case an exception is thrown</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool DeleteCustomReport(Guid reportID);

        /// <summary>
        /// Gets the custom report by ID.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="reportID">The report ID.</param>
        /// <returns>CustomReport.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        CustomReport GetCustomReportByID(Culture culture, Guid reportID);

        /// <summary>
        /// Gets all user custom reports.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns>IList&lt;CustomReport&gt;.</returns>
        [OperationContract]
        IList<CustomReport> GetAllUserCustomReports(Culture culture, Guid userID);

        #endregion

        #region Scheduled Options

        /// <summary>
        /// Saves the scheduled report.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="report">The report.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        [FaultContract(typeof(DuplicateReportNameException))]
        bool SaveScheduledReport(Culture culture, ScheduledReport report);

        /// <summary>
        /// Deletes the scheduled reports.
        /// </summary>
        /// <param name="reportIDs">The report IDs.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        IDictionary<Guid, bool> DeleteScheduledReports(Guid[] reportIDs);

        /// <summary>
        /// Deletes the scheduled report.
        /// </summary>
        /// <param name="reportID">The report ID.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        bool DeleteScheduledReport(Guid reportID);

        /// <summary>
        /// Gets the scheduled report by ID.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="ID">The ID.</param>
        /// <returns>ScheduledReport.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        ScheduledReport GetScheduledReportByID(Culture culture, Guid ID);

        /// <summary>
        /// Gets all user scheduled reports.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns>IList&lt;ScheduledReport&gt;.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        IList<ScheduledReport> GetAllUserScheduledReports(Culture culture, Guid userID);

        #endregion

        #region Report Counting

        /// <summary>
        /// Gets the report count information.
        /// </summary>
        /// <param name="userID">The ID.</param>
        /// <returns>ReportsCount.</returns>
        [OperationContract]
        [FaultContract(typeof(Exception))]
        ReportsCount GetReportsCount(Guid userID);

        #endregion
    }
}
