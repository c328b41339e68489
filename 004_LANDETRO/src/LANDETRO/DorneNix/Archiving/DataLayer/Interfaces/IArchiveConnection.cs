using System.Collections.Generic;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

using IL.PhoneNumberLib;

/// <summary>
/// Receives the current data store size and the configured limit.
/// </summary>
public delegate void DataStoreSizeCallback(int size, int sizeLimit);

namespace LANDETRO.DorneNix.Archiving.DataLayer.Interfaces
{
  /// <summary>
  /// An interface that contains method definitions that will be implemented by connection objects
  /// </summary>
  public interface IArchiveConnection: IDataSource, IDataDestination
  {

    #region Properties

    /// <summary>
    /// The underlying database connection used by this archive connection.
    /// </summary>
    DatabaseConnection DatabaseConnection
    {
      get;
    }

    /// <summary>
    /// Returns true if the size of the database used in this connection object has exceeded the limit.
    /// </summary>
    bool LimitExceeded
    {
      get;
    }
    #endregion

    #region methods
    /// <summary>
    /// Registers a callback invoked with the store size and limit when the warning threshold is
    /// reached; size 0 leaves the threshold choice to the implementation.
    /// </summary>
    void EnableSizeWarningCallback(DataStoreSizeCallback cb, int size = 0);

    /// <summary>
    /// Registers a callback for when the store size exceeds the limit; size defaults to 0 as for
    /// the warning callback.
    /// </summary>
    void EnableSizeExceedCallback(DataStoreSizeCallback cb, int size = 0);

    #region Extract and Export Interface
    /// <summary>
    /// Returns inbound faxes matching all the given filter entries; each value's type depends on
    /// its filter key.
    /// </summary>
    IList<InboundFax> GetInboundFaxes(IDictionary<FaxFilterType, object> criteria);


    IList<OutboundFax> GetOutboundFaxes(IDictionary<FaxFilterType, object> criteria);

    IList<InboundSMS> GetInboundSMS(IDictionary<SMSFilterType, object> criteria);

    IList<OutboundSMS> GetOutboundSMS(IDictionary<SMSFilterType, object> criteria);
    #endregion

    #region Archiving.Service Interface
    /// <summary>
    /// Aggregated fax traffic over the records selected by the filter criteria.
    /// </summary>
    FaxActivitySummary GetFaxTrafficSummary(IDictionary<FaxFilterType, object> criteria);

    /// <summary>
    /// Each grouping method returns one entry per group found in the filtered records.
    /// </summary>
    IList<DailyTrafficActivity> GetFaxTrafficGroupByDay(IDictionary<FaxFilterType, object> criteria);

    IList<WeeklyTrafficActivity> GetFaxTrafficGroupByWeek(IDictionary<FaxFilterType, object> criteria);

    IList<UserTrafficActivity> GetFaxTrafficGroupByUser(IDictionary<FaxFilterType, object> criteria);

    IList<LineTrafficActivitySummary> GetFaxTrafficGroupByLineSummary(IDictionary<FaxFilterType, object> criteria);

    IList<LineAndDayTrafficActivity> GetFaxTrafficGroupByLineAndDay(IDictionary<FaxFilterType, object> criteria);

    IList<LineAndWeekTrafficActivity> GetFaxTrafficGroupByLineAndWeek(IDictionary<FaxFilterType, object> criteria);

    IList<LineAndUserTrafficActivity> GetFaxTrafficGroupByLineAndUser(IDictionary<FaxFilterType, object> criteria);

    IList<LineAndStatusTrafficActivity> GetFaxTrafficGroupByLineAndStatus(IDictionary<FaxFilterType, object> criteria);

    IList<DailyStatusActivity> GetFaxStatusGroupByDay(IDictionary<FaxFilterType, object> criteria);

    IList<WeeklyStatusActivity> GetFaxStatusGroupByWeek(IDictionary<FaxFilterType, object> criteria);

    IList<UserStatusActivity> GetFaxStatusGroupByUser(IDictionary<FaxFilterType, object> criteria);

    IList<LineStatusActivity> GetFaxStatusGroupByLine(IDictionary<FaxFilterType, object> criteria);


    IList<DailyTrafficActivity> GetSMSTrafficGroupByDay(IDictionary<SMSFilterType, object> criteria);

    IList<WeeklyTrafficActivity> GetSMSTrafficGroupByWeek(IDictionary<SMSFilterType, object> criteria);

    IList<UserTrafficActivity> GetSMSTrafficGroupByUser(IDictionary<SMSFilterType, object> criteria);
    #endregion

    #region Schema verification methods
    /// <summary>
    /// Creates tables in the database using hardcoded create tables 
    /// SQL statements.
    /// </summary>
    /// <returns>
    ///   True if tables were created, false otherwise.
    /// </returns>
    bool CreateTables();

    /// <summary>
    /// Checks if the tables in the current database are updated with the
    /// latest schema version.
    /// </summary>
    /// <returns>
    ///   True if current schema version is up-to-date, false otherwise.
    /// </returns>
    bool ValidateSchema();

    /// <summary>
    /// Gets the current schema version of the current database in use.
    /// </summary>
    /// <returns>
    ///   The schema version number
    /// </returns>
    int GetSchemaVersion();


    #endregion

    #endregion




  }
}
