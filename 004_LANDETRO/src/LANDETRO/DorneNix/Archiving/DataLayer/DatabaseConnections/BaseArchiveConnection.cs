using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    internal abstract class BaseArchiveConnection : BaseDAL, IArchiveConnection
    {

        #region Fields

        /// <summary>
        /// The size is measured only after this many attachments have been inserted since the last
        /// check, unless a check is forced, so GetDBSize is not queried on every insert.
        /// </summary>
        private const int _CHECK_INTERVAL = 5;
        /// <summary>
        /// This applies to every report procedure and the schema reads. Insert commands keep the
        /// provider default.
        /// </summary>
        private const int CommandTimeoutInSeconds = 120; // default value for new 'SqlCommand' objects is 30 but GetFaxActivity or any other reading queries might need a longer timeout
        private bool _limitWarningEnabled;
        private bool _limitExceededEnabled;
        private bool _limitExceeded;
        private bool _limitWarningExceeded;
        private int _limitWarning_Size;
        private int _limitExceeded_Size;
        private int _archiveCounter;
        private event DataStoreSizeCallback _limitWarningEvent;
        private event DataStoreSizeCallback _limitExceededEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// Base Archive connection
        /// </summary>
        /// <param name="connectionString"></param>
        protected BaseArchiveConnection(string connectionString)
            : base(connectionString)
        {
            // The limits are in MB, the same unit GetDBSize returns: 7 * 1024 = 7168 MB for the
            // warning and 10 * 1024 = 10240 MB for the maximum. A caller can replace either one
            // through the Enable...Callback methods.
            _limitWarning_Size = 7 * 1024; // 7GB
            _limitExceeded_Size = 10 * 1024; // 10GB
        }

        #endregion

        /// <summary>
        /// Gets the underlying storage type
        /// </summary>
        public abstract EnumDataStoreType GetUnderlyingStorageType { get; }

        /// <summary>
        /// Gets the underlying database file size in MB
        /// </summary>
        /// <returns></returns>
        public abstract Int32 GetDBSize();

        /// <summary>
        /// Gets the query to Get Inbound Fax Attachment Information
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        protected abstract string GetFaxAttachmentQuery(string tableName, string ID);

        /// <summary>
        /// Gets the query to Get Inbound Faxes from a table
        /// </summary>
        /// <param name="pagingSize"></param>
        /// <param name="lastremainingID"></param>
        /// <returns></returns>
        protected abstract string GetFaxINQuery(Int64 pagingSize, string lastremainingID);

        /// <summary>
        /// Gets the query to Get Outbound Faxes from a table
        /// </summary>
        /// <param name="pagingSize"></param>
        /// <param name="lastremainingID"></param>
        /// <returns></returns>
        protected abstract string GetFaxOutQuery(Int64 pagingSize, string lastremainingID);

        /// <summary>
        /// Gets the query to Get Inbound SMS from a table
        /// </summary>
        /// <param name="pagingSize"></param>
        /// <param name="lastremainingID"></param>
        /// <returns></returns>
        protected abstract string GetSMSInQuery(Int64 pagingSize, string lastremainingID);

        /// <summary>
        /// Gets the query to Get Outbound SMS from a table
        /// </summary>
        /// <param name="pagingSize"></param>
        /// <param name="lastremainingID"></param>
        /// <returns></returns>
        protected abstract string GetSMSOutQuery(Int64 pagingSize, string lastremainingID);

        #region Helper Methods

        /// <summary>
        /// Prepended to every parameter name this class adds, so each provider gets the name form
        /// it expects.
        /// </summary>
        protected abstract string GetParameterPrefix();

        /// <summary>
        /// Executes a command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>Success or failure</returns>
        protected abstract bool Execute(IDbCommand command);

        /// <summary>
        /// Returns null for an absent key, and AddCommandParameter receives that null for the
        /// filter.
        /// </summary>
        private object GetDictionaryValue(IDictionary<FaxFilterType, Object> criteria, FaxFilterType key)
        {
            if (criteria.ContainsKey(key))
            {
                return criteria[key];
            }

            return null;
        }

        private object GetDictionaryValue(IDictionary<SMSFilterType, Object> criteria, SMSFilterType key)
        {
            if (criteria.ContainsKey(key))
            {
                return criteria[key];
            }

            return null;
        }

        /// <summary>
        /// Called only while _limitExceeded is set. It measures the size again and throws if the
        /// store is still above the maximum. Otherwise a forced check refreshes the flags and
        /// raises the callbacks, so an insert can go ahead once space has been freed.
        /// </summary>
        private void ThrowExceededException()
        {
            int dbSize = GetDBSize();

            // The comparison is strictly greater than, so a store exactly at the limit does not
            // throw.
            if (dbSize > _limitExceeded_Size)
            {
                throw new DataStoreLimitException("Size limit exceeded for data-store", _limitExceeded_Size, dbSize);
            }

            // force a check limit since the content of the DB
            // might be below the size but other flags might be set
            CheckLimit(true);
        }

        /// <summary>
        /// Both events are only ever assigned together with their Enabled flag, and never to null,
        /// so each event is raised only when its flag proves a handler exists.
        /// </summary>
        private void CheckLimit(bool force = false)
        {
            if (!_limitWarningEnabled && !_limitExceededEnabled)
            {
                return;
            }

            // Unforced calls return until _archiveCounter reaches _CHECK_INTERVAL. With the
            // interval of 5, a batch of 3 attachments followed by one of 2 triggers the check.
            if (!force && _archiveCounter < _CHECK_INTERVAL)
            {
                return;
            }

            // The counter is reset before measuring, so the next unforced check waits a full
            // interval again even if GetDBSize throws.
            _archiveCounter = 0;
            int dbSize = GetDBSize();

            if (_limitExceeded)
            {
                Logger.Instance.InfoFormat("BaseArchiveConnection::CheckLimit: DB Size {0} MB. [MAX SIZE: {1}][WARNING SIZE: {2}]", dbSize, _limitExceeded_Size, _limitWarning_Size);
            }

            if (_limitExceededEnabled)
            {
                var lastState = _limitExceeded;
                _limitExceeded = dbSize > _limitExceeded_Size;

                // An unforced check raises the exceeded callback only when the state flips, in
                // either direction. A forced check always raises it, so the callback also reports
                // a return below the limit.
                if (force || lastState != _limitExceeded)
                {
                    _limitExceededEvent(dbSize, _limitExceeded_Size);
                }
            }

            // The warning is evaluated only while the store is below the maximum. Above the
            // maximum, _limitWarningExceeded keeps its last value.
            if (!_limitExceeded && _limitWarningEnabled)
            {
                _limitWarningExceeded = dbSize > _limitWarning_Size;

                // Unlike the exceeded callback, the warning is raised on every check while the
                // store stays above the warning size, not only on a change of state.
                if (force || _limitWarningExceeded)
                {
                    _limitWarningEvent(dbSize, _limitWarning_Size);
                }
            }
        }

        /// <summary>
        /// Cuts a string parameter to the column length. For example, a 300-character subject
        /// becomes its first 255 characters. Null, empty and short strings pass through unchanged.
        /// The name argument is used only in the log line.
        /// </summary>
        private string TruncateString(string data, int maxChars, string name)
        {
            // this limitation only applies to Sql Server and Firebird stored procedures
            if (GetUnderlyingStorageType != EnumDataStoreType.MSSQL
                && GetUnderlyingStorageType != EnumDataStoreType.FireBird)
            {
                return data;
            }

            if (string.IsNullOrEmpty(data) || data.Length <= maxChars)
            {
                return data;
            }

            Logger.Instance.WarnFormat("BaseArchiveConnection::TruncateString: '{0}' is to large [Size: {1}] [MaxSize: {2}], truncating ... ", name, data.Length, maxChars);
            return data.Substring(0, maxChars);
        }

        #endregion

        #region IArchiveConnection

        #region IAbstractDataConnection

        /// <summary>
        /// The base implementation accepts every table. Subclasses override this to check the
        /// actual schema.
        /// </summary>
        public virtual bool ValidateSchema(EnumSourceTables tableType)
        {
            return true;
        }

        /// <summary>
        /// Every filter key missing from criteria is sent as a null parameter. The columns and
        /// their order are decided by the INBOUNDFAXACTIVITY procedure, and Helper maps the rows.
        /// </summary>
        public IList<InboundFax> GetInboundFaxes(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<InboundFax> result = new List<InboundFax>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "INBOUNDFAXACTIVITY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetInboundFaxes:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetInboundFaxesFromReader(reader);
                }
            }

            return result;
        }

        public IList<OutboundFax> GetOutboundFaxes(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<OutboundFax> result = new List<OutboundFax>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "OUTBOUNDFAXACTIVITY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetOutboundFaxes:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetOutboundFaxesFromReader(reader);
                }
            }

            return result;
        }

        public IList<InboundSMS> GetInboundSMS(IDictionary<SMSFilterType, Object> criteria)
        {
            IList<InboundSMS> result = new List<InboundSMS>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "INBOUNDSMSACTIVITY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateTo));

                Logger.Instance.Info("GetInboundSMS:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetInboundSMSFromReader(reader);
                }
            }

            return result;
        }

        public IList<OutboundSMS> GetOutboundSMS(IDictionary<SMSFilterType, Object> criteria)
        {
            IList<OutboundSMS> result = new List<OutboundSMS>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "OUTBOUNDSMSACTIVITY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateTo));

                Logger.Instance.Info("GetOutboundSMS:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetOutboundSMSFromReader(reader);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs RPT_FAXTRAFFIC_SUMMARY once for each status in statusArray. Only the Success and
        /// Failed results are stored. A result for any other status is read and then discarded, so
        /// result keeps its default members.
        /// </summary>
        public FaxActivitySummary GetFaxTrafficSummary(IDictionary<FaxFilterType, Object> criteria)
        {
            FaxActivitySummary result = new FaxActivitySummary();
            var prefix = GetParameterPrefix();
            FaxTrafficSummary tmpSum = null;
            var unwantedStatus = GetDictionaryValue(criteria, FaxFilterType.StatusCode);
            // A null status expands to Success and Failed. A value that does not parse yields the
            // enum's default value.
            var statusArray = GetStatusForStoredProcedures(unwantedStatus);

            // since we need to select specific status codes that are calculated depending on the direction used
            // for example status code 1 (success) for inbound and status code 1101 for outbound
            // and also building a query or a stored procedure to take care of this might result in a lower 
            // performance or will make it not-generic enough we will have to call the same stored procedure multiple 
            // times and concatenate the result
            foreach (var status in statusArray)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "RPT_FAXTRAFFIC_SUMMARY";
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = CommandTimeoutInSeconds;
                    // These overloads add no DbType, so the parameter type follows from the value
                    // or the provider.
                    AddCommandParameter(command, prefix + "DATEFROM", GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                    AddCommandParameter(command, prefix + "DATETO", GetDictionaryValue(criteria, FaxFilterType.DateTo));
                    AddCommandParameter(command, prefix + "HOSTNAME", GetDictionaryValue(criteria, FaxFilterType.HostName));
                    AddCommandParameter(command, prefix + "BILLINGCODE", GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                    AddCommandParameter(command, prefix + "LINENO", GetDictionaryValue(criteria, FaxFilterType.Line));
                    // This overrides any Status filter in criteria with the status value of the
                    // current loop pass.
                    AddCommandParameter(command, prefix + "STATUSCODE", (int)status);
                    AddCommandParameter(command, prefix + "USEREMAIL", GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                    Logger.Instance.Info("GetFaxActivitySummary:: Execute command to get records from database");

                    using (var reader = command.ExecuteReader())
                    {
                        tmpSum = Helper.GetFaxActivitySummaryFromReader(reader);

                        if (status == StatusCodeFax.Success)
                        {
                            result.Success = tmpSum;
                        }
                        else if (status == StatusCodeFax.Failure_Generic)
                        {
                            result.Failed = tmpSum;
                        }
                    }
                }
            }

            return result;
        }

        public IList<DailyTrafficActivity> GetFaxTrafficGroupByDay(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<DailyTrafficActivity> result = new List<DailyTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_DAY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetDailyFaxActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByDayFromReader(reader);
                }
            }

            return result;
        }

        public IList<WeeklyTrafficActivity> GetFaxTrafficGroupByWeek(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<WeeklyTrafficActivity> result = new List<WeeklyTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_WEEK";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetWeeklyFaxActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByWeekFromReader(reader);
                }
            }

            return result;
        }

        public IList<UserTrafficActivity> GetFaxTrafficGroupByUser(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<UserTrafficActivity> result = new List<UserTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_USER";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetUserFaxActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByUserFromReader(reader);
                }
            }

            return result;
        }

        public IList<LineTrafficActivitySummary> GetFaxTrafficGroupByLineSummary(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineTrafficActivitySummary> result = new List<LineTrafficActivitySummary>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_LINE_SUMMARY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetFaxTrafficGroupByLineSummary:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByLineSummary(reader);
                }
            }

            return result;
        }

        public IList<LineAndDayTrafficActivity> GetFaxTrafficGroupByLineAndDay(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineAndDayTrafficActivity> result = new List<LineAndDayTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_LINE_DAY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetFaxTrafficGroupByLineAndDay:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByLineAndDayFromReader(reader);
                }
            }

            return result;
        }

        public IList<LineAndWeekTrafficActivity> GetFaxTrafficGroupByLineAndWeek(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineAndWeekTrafficActivity> result = new List<LineAndWeekTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_LINE_WEEK";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetFaxTrafficGroupByLineAndWeek:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByLineAndWeekFromReader(reader);
                }
            }

            return result;
        }

        public IList<LineAndUserTrafficActivity> GetFaxTrafficGroupByLineAndUser(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineAndUserTrafficActivity> result = new List<LineAndUserTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_LINE_USER";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetFaxTrafficGroupByLineAndUser:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByLineAndUserFromReader(reader);
                }
            }

            return result;
        }

        public IList<LineAndStatusTrafficActivity> GetFaxTrafficGroupByLineAndStatus(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineAndStatusTrafficActivity> result = new List<LineAndStatusTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_FAXTRAFFIC_GRP_LINE_STATUS";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, FaxFilterType.StatusCode));
                AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));

                Logger.Instance.Info("GetFaxTrafficGroupByLineAndStatus:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByLineAndStatusFromReader(reader);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the procedure once per direction and merges the rows on Date. Matching days have
        /// their success and fail totals summed, and days returned by only one direction are added
        /// as they are. The order follows first appearance.
        /// </summary>
        public IList<DailyStatusActivity> GetFaxStatusGroupByDay(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<DailyStatusActivity> result = new List<DailyStatusActivity>();
            IList<DailyStatusActivity> resultPerDirection;
            DailyStatusActivity matchItem;
            var prefix = GetParameterPrefix();
            var unwantedDirection = GetDictionaryValue(criteria, FaxFilterType.Direction);
            var directionArray = GetDirectionForStoredProcedures(unwantedDirection);

            // since we need to select specific status codes that are calculated depending on the direction used
            // for example status code 1 (success) for inbound and status code 1101 for outbound
            // and also building a query or a stored procedure to take care of this might result in a lower 
            // performance or will make it not-generic enough we will have to call the same stored procedure multiple 
            // times and concatenate the result
            foreach (var direction in directionArray)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "RPT_FAXSTATUS_GRP_DAY";
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = CommandTimeoutInSeconds;
                    AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                    AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                    AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                    AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                    AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                    AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));
                    AddCommandParameter(command, prefix + "DIRECTION", System.Data.DbType.Int32, (int)direction);

                    Logger.Instance.Info("GetFaxStatusGroupByDay:: Execute command to get records from database");

                    using (var reader = command.ExecuteReader())
                    {
                        resultPerDirection = Helper.GetStatusGroupByDayFromReader(reader);

                        foreach (var tmpActivity in resultPerDirection)
                        {
                            // This is a linear search of result for every row, so the merge costs
                            // O(n*m) for n days already collected and m new rows.
                            matchItem = result.Where(x => x.Date == tmpActivity.Date).FirstOrDefault();

                            // add the result if there is no match
                            if (matchItem == null)
                            {
                                result.Add(tmpActivity);
                            }
                            else
                            {
                                // add the success and failed status per day
                                matchItem.TotalSuccess += tmpActivity.TotalSuccess;
                                matchItem.TotalFail += tmpActivity.TotalFail;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The same per-direction merge as the daily report, keyed on the week number and year
        /// together. Using both stops week 1 of different years from being merged.
        /// </summary>
        public IList<WeeklyStatusActivity> GetFaxStatusGroupByWeek(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<WeeklyStatusActivity> result = new List<WeeklyStatusActivity>();
            IList<WeeklyStatusActivity> resultPerDirection;
            WeeklyStatusActivity matchItem;
            var prefix = GetParameterPrefix();
            var unwantedDirection = GetDictionaryValue(criteria, FaxFilterType.Direction);
            var directionArray = GetDirectionForStoredProcedures(unwantedDirection);

            // since we need to select specific status codes that are calculated depending on the direction used
            // for example status code 1 (success) for inbound and status code 1101 for outbound
            // and also building a query or a stored procedure to take care of this might result in a lower 
            // performance or will make it not-generic enough we will have to call the same stored procedure multiple 
            // times and concatenate the result
            foreach (var direction in directionArray)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "RPT_FAXSTATUS_GRP_WEEK";
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = CommandTimeoutInSeconds;
                    AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                    AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                    AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                    AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                    AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                    AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));
                    AddCommandParameter(command, prefix + "DIRECTION", System.Data.DbType.Int32, (int)direction);

                    Logger.Instance.Info("GetFaxStatusGroupByWeek:: Execute command to get records from database");

                    using (var reader = command.ExecuteReader())
                    {
                        resultPerDirection = Helper.GetStatusGroupByWeekFromReader(reader);

                        foreach (var tmpActivity in resultPerDirection)
                        {
                            matchItem = result.Where(x => x.WeekNo == tmpActivity.WeekNo && x.Year == tmpActivity.Year).FirstOrDefault();

                            // add the result if there is no match
                            if (matchItem == null)
                            {
                                result.Add(tmpActivity);
                            }
                            else
                            {
                                // add the success and failed status per week
                                matchItem.TotalSuccess += tmpActivity.TotalSuccess;
                                matchItem.TotalFail += tmpActivity.TotalFail;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The same per-direction merge, keyed on User. Whether the comparison is case-sensitive
        /// depends on how the User type compares.
        /// </summary>
        public IList<UserStatusActivity> GetFaxStatusGroupByUser(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<UserStatusActivity> result = new List<UserStatusActivity>();
            IList<UserStatusActivity> resultPerDirection;
            UserStatusActivity matchItem;
            var prefix = GetParameterPrefix();
            var unwantedDirection = GetDictionaryValue(criteria, FaxFilterType.Direction);
            var directionArray = GetDirectionForStoredProcedures(unwantedDirection);

            // since we need to select specific status codes that are calculated depending on the direction used
            // for example status code 1 (success) for inbound and status code 1101 for outbound
            // and also building a query or a stored procedure to take care of this might result in a lower 
            // performance or will make it not-generic enough we will have to call the same stored procedure multiple 
            // times and concatenate the result
            foreach (var direction in directionArray)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "RPT_FAXSTATUS_GRP_USER";
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = CommandTimeoutInSeconds;
                    AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                    AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                    AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                    AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                    AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                    AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));
                    AddCommandParameter(command, prefix + "DIRECTION", System.Data.DbType.Int32, (int)direction);

                    Logger.Instance.Info("GetFaxStatusGroupByUser:: Execute command to get records from database");

                    using (var reader = command.ExecuteReader())
                    {
                        resultPerDirection = Helper.GetStatusGroupByUserFromReader(reader);

                        foreach (var tmpActivity in resultPerDirection)
                        {
                            matchItem = result.Where(x => x.User == tmpActivity.User).FirstOrDefault();

                            // add the result if there is no match
                            if (matchItem == null)
                            {
                                result.Add(tmpActivity);
                            }
                            else
                            {
                                // add the success and failed status per user
                                matchItem.TotalSuccess += tmpActivity.TotalSuccess;
                                matchItem.TotalFail += tmpActivity.TotalFail;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The same per-direction merge, keyed on Line.
        /// </summary>
        public IList<LineStatusActivity> GetFaxStatusGroupByLine(IDictionary<FaxFilterType, Object> criteria)
        {
            IList<LineStatusActivity> result = new List<LineStatusActivity>();
            IList<LineStatusActivity> resultPerDirection;
            LineStatusActivity matchItem;
            var prefix = GetParameterPrefix();
            var unwantedDirection = GetDictionaryValue(criteria, FaxFilterType.Direction);
            var directionArray = GetDirectionForStoredProcedures(unwantedDirection);

            // since we need to select specific status codes that are calculated depending on the direction used
            // for example status code 1 (success) for inbound and status code 1101 for outbound
            // and also building a query or a stored procedure to take care of this might result in a lower 
            // performance or will make it not-generic enough we will have to call the same stored procedure multiple 
            // times and concatenate the result
            foreach (var direction in directionArray)
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = "RPT_FAXSTATUS_GRP_LINE";
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = CommandTimeoutInSeconds;
                    AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateFrom));
                    AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, FaxFilterType.DateTo));
                    AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.HostName));
                    AddCommandParameter(command, prefix + "BILLINGCODE", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.BillingCode));
                    AddCommandParameter(command, prefix + "LINENO", System.Data.DbType.Int32, GetDictionaryValue(criteria, FaxFilterType.Line));
                    AddCommandParameter(command, prefix + "USEREMAIL", System.Data.DbType.String, GetDictionaryValue(criteria, FaxFilterType.UserEmail));
                    AddCommandParameter(command, prefix + "DIRECTION", System.Data.DbType.Int32, (int)direction);

                    Logger.Instance.Info("GetFaxStatusGroupByLine:: Execute command to get records from database");

                    using (var reader = command.ExecuteReader())
                    {
                        resultPerDirection = Helper.GetStatusGroupByLineFromReader(reader);

                        foreach (var tmpActivity in resultPerDirection)
                        {
                            matchItem = result.Where(x => x.Line == tmpActivity.Line).FirstOrDefault();

                            // add the result if there is no match
                            if (matchItem == null)
                            {
                                result.Add(tmpActivity);
                            }
                            else
                            {
                                // add the success and failed status per line
                                matchItem.TotalSuccess += tmpActivity.TotalSuccess;
                                matchItem.TotalFail += tmpActivity.TotalFail;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public IList<DailyTrafficActivity> GetSMSTrafficGroupByDay(IDictionary<SMSFilterType, Object> criteria)
        {
            IList<DailyTrafficActivity> result = new List<DailyTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_SMSTRAFFIC_GRP_DAY";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, SMSFilterType.HostName));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, SMSFilterType.StatusCode));

                Logger.Instance.Info("GetDailySMSActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByDayFromReader(reader);
                }
            }

            return result;
        }

        public IList<WeeklyTrafficActivity> GetSMSTrafficGroupByWeek(IDictionary<SMSFilterType, Object> criteria)
        {
            IList<WeeklyTrafficActivity> result = new List<WeeklyTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_SMSTRAFFIC_GRP_WEEK";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, SMSFilterType.HostName));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, SMSFilterType.StatusCode));

                Logger.Instance.Info("GetWeeklySMSActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByWeekFromReader(reader);
                }
            }

            return result;
        }

        public IList<UserTrafficActivity> GetSMSTrafficGroupByUser(IDictionary<SMSFilterType, Object> criteria)
        {
            IList<UserTrafficActivity> result = new List<UserTrafficActivity>();
            string prefix = GetParameterPrefix();

            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "RPT_SMSTRAFFIC_GRP_USER";
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandTimeout = CommandTimeoutInSeconds;
                AddCommandParameter(command, prefix + "DATEFROM", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateFrom));
                AddCommandParameter(command, prefix + "DATETO", System.Data.DbType.DateTime, GetDictionaryValue(criteria, SMSFilterType.DateTo));
                AddCommandParameter(command, prefix + "HOSTNAME", System.Data.DbType.String, GetDictionaryValue(criteria, SMSFilterType.HostName));
                AddCommandParameter(command, prefix + "STATUSCODE", System.Data.DbType.Int16, GetDictionaryValue(criteria, SMSFilterType.StatusCode));

                Logger.Instance.Info("GetUserSMSActivity:: Execute command to get records from database");

                using (IDataReader reader = command.ExecuteReader())
                {
                    result = Helper.GetTrafficGroupByUserFromReader(reader);
                }
            }

            return result;
        }

        /// <summary>
        /// A null value means both directions, so each report runs twice. Any other value goes
        /// through ToString and Enum.TryParse. If parsing fails, the default DirectionType value is
        /// used rather than an exception being thrown.
        /// </summary>
        private DirectionType[] GetDirectionForStoredProcedures(object direction)
        {
            DirectionType tmpDirection;

            // if the value was not provided use both directions
            if (direction == null)
            {
                return new DirectionType[] { DirectionType.Inbound, DirectionType.Outbound };
            }

            // convert the string to enum and return the selected direction
            Enum.TryParse(direction.ToString(), out tmpDirection);

            return new DirectionType[] { tmpDirection };
        }

        /// <summary>
        /// A null value means Success and Failed. Any other value is parsed the same way as
        /// direction, with the enum default used on failure.
        /// </summary>
        private StatusCodeFax[] GetStatusForStoredProcedures(object status)
        {
            StatusCodeFax tmpStatus;

            // if the value was not provided use both Success and Fail status codes
            if (status == null)
            {
                return new StatusCodeFax[] { StatusCodeFax.Success, StatusCodeFax.Failure_Generic };
            }

            // convert the string to enum and return the selected status code
            Enum.TryParse(status.ToString(), out tmpStatus);

            return new StatusCodeFax[] { tmpStatus };
        }

        #endregion

        /// <summary>
        /// Counts all rows when lastID is null. Otherwise it counts rows whose id is at or below
        /// lastID, and the comparison runs on the string parameter.
        /// </summary>
        public virtual long RetrieveRecordCount(EnumSourceTables tableType, string lastID)
        {
            long recordCount;
            var builder = new StringBuilder("SELECT COUNT(*) FROM ", 100);
            // Throws KeyNotFoundException for a table type that is not in TableMapping.
            builder.Append(TableMapping[tableType]);

            if (lastID == null)
            {
                builder.Append(";");
            }
            else
            {
                builder.Append(" WHERE id <= @LASTID;");
            }

            using (var command = Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = builder.ToString();

                if (lastID != null)
                {
                    AddCommandParameter(command, GetParameterPrefix() + "LASTID", DbType.String, lastID);
                }

                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Parsing from ToString accepts any integer type the provider returns for
                        // COUNT(*), such as Int32 or Int64.
                        recordCount = Int64.Parse(reader[0].ToString());
                    }
                    else
                        return 0;
                }
            }

            return recordCount;
        }

        /// <summary>
        /// Only FM_FAXIN selects the inbound reader. Every other table type, with the query built
        /// for FM_FAXOUT, is read as outbound.
        /// </summary>
        public virtual IList<BaseFax> GetFaxRecords(Int64 pagingSize, string lastID, EnumSourceTables tableType)
        {
            var result = new List<BaseFax>();
            string query = "";

            // Any table other than FM_FAXIN or FM_FAXOUT leaves the query as an empty string.
            if (tableType == EnumSourceTables.FaxIn)
            {
                query = GetFaxINQuery(pagingSize, lastID);
            }
            else if (tableType == EnumSourceTables.FaxOut)
            {
                query = GetFaxOutQuery(pagingSize, lastID);
            }

            using (var command = Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = query;

                using (var reader = command.ExecuteReader())
                {
                    if (tableType == EnumSourceTables.FaxIn)
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetInboundFaxesFromReader(reader));
                    }
                    else
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetOutboundFaxesFromReader(reader));
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Any table type other than FM_SMSIN is read with the outbound SMS reader.
        /// </summary>
        public virtual IList<BaseSMS> GetSMSRecords(Int64 pagingSize, string lastID, EnumSourceTables tableType)
        {
            var result = new List<BaseSMS>();
            string query = "";

            if (tableType == EnumSourceTables.SmsIn)
            {
                query = GetSMSInQuery(pagingSize, lastID);
            }
            else if (tableType == EnumSourceTables.SmsOut)
            {
                query = GetSMSOutQuery(pagingSize, lastID);
            }

            using (var command = Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = query;

                using (var reader = command.ExecuteReader())
                {
                    if (tableType == EnumSourceTables.SmsIn)
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetInboundSMSFromReader(reader));
                    }
                    else
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetOutboundSMSFromReader(reader));
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// The table name comes from TableMapping and the fax ID goes in as a string. Only
        /// FM_FAXIN_ATT is read as inbound attachments.
        /// </summary>
        public virtual IList<BaseFaxAttachment> GetFaxAttachments(EnumSourceTables tableType, BaseFax fax)
        {
            var result = new List<BaseFaxAttachment>();
            var query = this.GetFaxAttachmentQuery(TableMapping[tableType], fax.ID.ToString());
            using (var command = Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = query;

                using (var reader = command.ExecuteReader())
                {
                    if (tableType == EnumSourceTables.FaxIn_Attachment)
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetInboundFaxAttachmentsItemsFromReader(reader));
                    }
                    else
                    {
                        result.AddRange(LANDETRO.DorneNix.Archiving.DataLayer.Other.Helper.GetOutboundFaxAttachmentsItemsFromReader(reader));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Not supported in the base class. Subclasses that page by identifiers must override this.
        /// </summary>
        public virtual Dictionary<double, int> RetrieveRecordIdentifiers(EnumSourceTables tableType)
        {
            throw new NotSupportedException();
        }

        //---------------------------------------------
        // IArchiveConnection
        public bool LimitExceeded
        {
            get
            {
                return _limitExceeded;
            }
        }

        /// <summary>
        /// A size of 0 or less keeps the current maximum, which is 10240 MB unless set earlier. The
        /// forced check makes LimitExceeded correct immediately and raises the callback once with
        /// the current size.
        /// </summary>
        public virtual void EnableSizeExceedCallback(DataStoreSizeCallback cb, int size = 0)
        {
            if (cb == null)
            {
                throw new ArgumentException("Invalid 'DataStoreSizeCallback' delegate.");
            }

            // The callback is assigned, not added, so a second call replaces the first handler.
            _limitExceededEvent = cb;
            _limitExceededEnabled = true;

            if (size > 0)
            {
                _limitExceeded_Size = size;
            }

            // force limit check so we can report the proper 
            // status through LimitExceeded boolean flag
            CheckLimit(true);
        }

        /// <summary>
        /// A size of 0 or less keeps the current warning size, which is 7168 MB unless set earlier.
        /// The forced check raises the warning callback at once unless the maximum is already
        /// exceeded.
        /// </summary>
        public virtual void EnableSizeWarningCallback(DataStoreSizeCallback cb, int size = 0)
        {
            if (cb == null)
            {
                throw new ArgumentException("Invalid DataStoreSizeCallback' delegate.");
            }

            _limitWarningEnabled = true;
            _limitWarningEvent = cb;

            if (size > 0)
            {
                _limitWarning_Size = size;
            }

            // force limit check so we can report the 
            // proper status through _limitWarningExceeded
            CheckLimit(true);
        }

        public virtual Int32 GetSchemaVersion()
        {
            Int32 version = 0;

            try
            {
                string query = "SELECT DB_VERSION FROM FM_ARCHIVING_VERSION";

                using (var command = Connection.CreateCommand())
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = query;

                    using (var reader = command.ExecuteReader())
                    {
                        // The Read result is not checked, so an empty version table makes GetInt32
                        // throw.
                        reader.Read();
                        version = reader.GetInt32(0);
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }

            return version;
        }
        #endregion

        public bool SupportBulkInserts
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This is a single insert with no transaction and no size-limit check. A false result from
        /// Execute is logged and returned, not thrown.
        /// </summary>
        public bool InsertSMS(BaseSMS sms)
        {
            if (sms == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertSMS: invalid arguments.");
                throw new ArgumentException();
            }

            bool result = false;

            using (var command = InsertSMSCommand(sms, null))
            {
                try
                {
                    result = Execute(command);
                }
                catch (Exception)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertSMS: Execute() exception. [{0}] [command: [{1}]",
                                                sms.Dump(), command.ToString());
                    throw;
                }

                if (result == false)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertSMS: failed to insert sms 'Execute' returned false. [{0}] [command: [{1}]",
                                                sms.Dump(), command.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// All messages go into one transaction. The first exception rolls back and rethrows. The
        /// first false rolls back and stops the loop, so the commit runs only when every Execute
        /// returned true. An empty list returns false without opening a transaction.
        /// </summary>
        public virtual bool InsertSMS(IList<BaseSMS> smsList)
        {
            if (smsList == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertSMS: invalid arguments.");
                throw new ArgumentException();
            }

            int count = smsList.Count;

            if (count <= 0)
            {
                Logger.Instance.Warn("BaseArchiveConnection::InsertSMS: no items to insert.");
                return false;
            }

            bool result = false;

            using (var tran = Connection.BeginTransaction())
            {
                foreach (var sms in smsList)
                {
                    using (var command = InsertSMSCommand(sms, tran))
                    {
                        try
                        {
                            result = Execute(command);
                        }
                        catch (Exception)
                        {
                            tran.Rollback();

                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertSMS: Execute() exception. [{0}] [command: [{1}]",
                                                        sms.Dump(), command.ToString());

                            throw;
                        }

                        if (result == false)
                        {
                            tran.Rollback();

                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertSMS: Execute() returned false. [{0}] [command: [{1}]",
                                                        sms.Dump(), command.ToString());
                            break;
                        }

                    }
                }

                if (result)
                {
                    tran.Commit();
                    Logger.Instance.InfoFormat("BaseArchiveConnection::InsertSMS: committed transaction [Num: {0}]", smsList.Count);
                }
            }

            return result;
        }

        /// <summary>
        /// The single-fax insert runs outside any transaction and does not check the size limit
        /// itself. The three-argument overload does that.
        /// </summary>
        public virtual bool InsertFax(BaseFax fax)
        {
            if (fax == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFax: invalid arguments.");
                throw new ArgumentException();
            }

            bool result = false;

            using (var command = InsertFaxCommand(fax, null))
            {
                try
                {
                    result = Execute(command);
                }
                catch (Exception)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: Execute() exception. [Dump: {0}] [command: [{1}]",
                                                fax.Dump(), command.CommandText);
                    throw;
                }

                if (result == false)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: failed to insert fax 'Execute' returned false. [{0}] [command: [{1}]",
                                                fax.Dump(), command.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// One transaction covers all faxes, and it commits only when every Execute returned true.
        /// A false result rolls back and stops the loop. An empty list returns false.
        /// </summary>
        public virtual bool InsertFax(IList<BaseFax> faxList)
        {
            if (faxList == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFax: invalid arguments.");
                throw new ArgumentException();
            }

            int count = faxList.Count;

            if (count <= 0)
            {
                Logger.Instance.Warn("BaseArchiveConnection::InsertFax: no items to insert.");
                return false;
            }

            bool result = false;

            using (var tran = Connection.BeginTransaction())
            {
                foreach (var fax in faxList)
                {
                    using (var command = InsertFaxCommand(fax, tran))
                    {
                        try
                        {
                            result = Execute(command);
                        }
                        catch (Exception)
                        {
                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: Execute() exception. [{0}] [command: [{1}]",
                                                        fax.Dump(), command.ToString());
                            throw;
                        }

                        if (result == false)
                        {
                            tran.Rollback();

                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: Execute() returned false.  [{0}] [command: [{1}]",
                                                        fax.Dump(), command.ToString());
                            break;
                        }
                    }
                }

                if (result)
                {
                    tran.Commit();
                    Logger.Instance.InfoFormat("BaseArchiveConnection::InsertFax: committed transaction [Num: {0}]", faxList.Count);
                }
            }

            return result;
        }

        // insert fax
        public bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentsError)
        {
            // The limit is checked before the arguments. While the exceeded flag is set, this
            // either throws DataStoreLimitException or refreshes the flags so the insert can
            // continue.
            if (_limitExceeded)
            {
                ThrowExceededException();
            }

            if (fax == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFax: invalid arguments.");
                throw new ArgumentException();
            }

            attachmentsError = null;

            // insert fax, then try to insert the attachments if any
            if (this.InsertFax(fax))
            {
                if (attachments != null)
                {
                    try
                    {
                        // Attachment failures, whether thrown or a false result, are caught and
                        // logged here. They are not rethrown.
                        if (!this.InsertFaxAttachment(attachments))
                        {
                            throw new Exception("'InsertFaxAttachments' returned false");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: 'InsertFaxAttachment' generated exception. {0}", ex.Message);
                        attachmentsError = ex;
                    }
                }

                return true;
            }
            else
            {
                Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFax: returned false.");
            }

            return false;
        }


        private IDbCommand InsertFaxCommand(BaseFax fax, IDbTransaction transaction)
        {
            var prefix = GetParameterPrefix();
            // The ID is always bound as a string, whatever type fax.ID has.
            var faxID = fax.ID.ToString();
            var command = Connection.CreateCommand();

            if (command == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFaxCommand: failed to create to create command.");
                throw new Exception("Insert command is invalid");
            }

            // A null transaction leaves the command to run on its own.
            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            command.CommandType = CommandType.Text;
            AddCommandParameter(command, prefix + "ID", DbType.String, faxID);
            AddCommandParameter(command, prefix + "PROCESS_DATE", DbType.DateTime, fax.ProcessedDate);
            AddCommandParameter(command, prefix + "HOST_NAME", DbType.String, TruncateString(fax.HostName, 255, "HOST_NAME"));
            AddCommandParameter(command, prefix + "FAX_NAME", DbType.String, TruncateString(fax.FaxName, 255, "FAX_NAME"));
            AddCommandParameter(command, prefix + "SUBJECT", DbType.String, TruncateString(fax.Subject, 255, "SUBJECT"));
            AddCommandParameter(command, prefix + "PAGES_TRANSFERRED", DbType.Int64, fax.PagesTransferred);
            AddCommandParameter(command, prefix + "ATTACH_COUNT", DbType.Int64, fax.AttachmentsCount);
            AddCommandParameter(command, prefix + "CALL_DURATION", DbType.Int64, fax.CallDuration);
            AddCommandParameter(command, prefix + "RESOLUTION", DbType.Int64, fax.Resolution);
            AddCommandParameter(command, prefix + "SPEED", DbType.Int64, fax.Speed);
            AddCommandParameter(command, prefix + "LINE", DbType.Int64, fax.Line);
            AddCommandParameter(command, prefix + "LINE_TYPE", DbType.Int64, fax.LineType);
            AddCommandParameter(command, prefix + "ARCHIVE_TO", DbType.Int64, fax.ArchiveTo);
            AddCommandParameter(command, prefix + "STATUS_CODE", DbType.Int64, fax.StatusCode);
            AddCommandParameter(command, prefix + "INFO", DbType.String, TruncateString(fax.Information, 255, "INFO"));

            // outbound 
            if (fax is OutboundFax)
            {
                command.CommandText = InsertFaxOutQuery();
                var faxOut = fax as OutboundFax;
                AddCommandParameter(command, prefix + "CALLER_EMAIL", DbType.String, TruncateString(faxOut.CallerEmail, 255, "CALLER_EMAIL"));
                AddCommandParameter(command, prefix + "CALLER_NAME", DbType.String, TruncateString(faxOut.CallerName, 255, "CALLER_NAME"));
                AddCommandParameter(command, prefix + "CALLED_NAME", DbType.String, TruncateString(faxOut.CalledName, 255, "CALLED_NAME"));
                AddCommandParameter(command, prefix + "CALLED_COMPANY", DbType.String, TruncateString(faxOut.CalledCompany, 255, "CALLED_COMPANY"));
                AddCommandParameter(command, prefix + "CALLED_NUMBER", DbType.String, TruncateString(faxOut.CalledNumber, 255, "CALLED_NUMBER"));
                AddCommandParameter(command, prefix + "CALLED_CSID", DbType.String, TruncateString(faxOut.CalledCSID, 50, "CALLED_CSID"));
                AddCommandParameter(command, prefix + "CALLED_AREA_CODE", DbType.Int64, faxOut.CalledAreaCode);
                // The region code is cut to 2 characters to fit its column.
                AddCommandParameter(command, prefix + "CALLED_REGION_CODE", DbType.String, TruncateString(faxOut.CalledRegionCode, 2, "REGION_CODE"));
                AddCommandParameter(command, prefix + "CALLED_COUNTRY_CODE", DbType.Int64, faxOut.CalledCountryCode);
                AddCommandParameter(command, prefix + "FULL_SUBJECT", DbType.String, TruncateString(faxOut.FullSubject, 255, "FULL_SUBJECT"));
                AddCommandParameter(command, prefix + "TOTAL_PAGES", DbType.Int64, faxOut.TotalPages);
                AddCommandParameter(command, prefix + "SUBMISSION_TYPE", DbType.Int64, faxOut.SubmissionType);
                AddCommandParameter(command, prefix + "BILLING_CODE", DbType.String, TruncateString(faxOut.BillingCode, 255, "BILLING_CODE"));
                AddCommandParameter(command, prefix + "ATTEMPTS", DbType.Int64, faxOut.Attempts);
                AddCommandParameter(command, prefix + "SENDER_CLIP", DbType.String, TruncateString(faxOut.SenderClip, 255, "SENDER_CLIP"));
                AddCommandParameter(command, prefix + "FAX_PAGES", DbType.Int64, faxOut.FaxPages);
                AddCommandParameter(command, prefix + "WSAPI_JOBID", DbType.Int64, fax.JobID);
            }
            else if (fax is InboundFax)
            {
                // inbound
                command.CommandText = InsertFaxInQuery();
                var faxIn = fax as InboundFax;
                AddCommandParameter(command, prefix + "CALLER_FAX_NUMBER", DbType.String, TruncateString(faxIn.CallerFaxNumber, 50, "CALLED_FAX_NUMBER"));
                AddCommandParameter(command, prefix + "CALLER_AREA_CODE", DbType.Int64, faxIn.CallerAreaCode);
                AddCommandParameter(command, prefix + "CALLER_REGION_CODE", DbType.String, TruncateString(faxIn.CallerRegionCode, 2, "CALLER_REGION_CODE"));
                AddCommandParameter(command, prefix + "CALLER_COUNTRY_CODE", DbType.Int64, faxIn.CallerCountryCode);
                AddCommandParameter(command, prefix + "CALLER_CSID", DbType.String, TruncateString(faxIn.CallerCSID, 50, "CALLER_CSID"));
                AddCommandParameter(command, prefix + "CALLED_FAX_NUMBER", DbType.String, TruncateString(faxIn.CalledFaxNumber, 50, "CALLED_FAX_NUMBER"));
                AddCommandParameter(command, prefix + "CALLED_DTMF_DID", DbType.String, TruncateString(faxIn.CalledDtmfDID, 255, "CALLED_DTMF_DID"));
                // ROUTED_TO allows up to 4000 characters, unlike the 255 used for most text
                // fields.
                AddCommandParameter(command, prefix + "ROUTED_TO", DbType.String, TruncateString(faxIn.RoutedTo, 4000, "ROUTED_TO"));
                AddCommandParameter(command, prefix + "ROUTED_OCR_TEXT", DbType.String, TruncateString(faxIn.RoutedOCRText, 255, "ROUTED_OCR_TEXT"));
                AddCommandParameter(command, prefix + "ROUTING_MECHANISM", DbType.Int64, faxIn.RoutingMechanism);
            }
            else
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFax: invalid data type.");
                throw new Exception("Invalid (FAX) data type");
            }

            return command;
        }

        /// <summary>
        /// Works the same way as InsertFaxCommand for SMS. The shared parameters come first, then
        /// the subtype-specific parameters and the SQL.
        /// </summary>
        private IDbCommand InsertSMSCommand(BaseSMS sms, IDbTransaction transaction)
        {
            var prefix = GetParameterPrefix();
            var smsID = sms.ID.ToString();
            var command = Connection.CreateCommand();

            if (command == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertSMSCommand: failed to create to create command.");
                throw new Exception("Insert command is invalid");
            }

            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            command.CommandType = CommandType.Text;
            AddCommandParameter(command, prefix + "ID", DbType.String, smsID);
            AddCommandParameter(command, prefix + "PROCESS_DATE", DbType.DateTime, sms.ProcessedDate);
            AddCommandParameter(command, prefix + "HOST_NAME", DbType.String, TruncateString(sms.HostName, 255, "HOST_NAME"));
            AddCommandParameter(command, prefix + "SENDER", DbType.String, TruncateString(sms.Sender, 255, "SENDER"));
            AddCommandParameter(command, prefix + "RECIPIENTS", DbType.String, TruncateString(sms.Recipient, 255, "RECIPIENTS"));
            AddCommandParameter(command, prefix + "TOTAL_CHARACTERS", DbType.Int64, sms.TotalCharacters);
            AddCommandParameter(command, prefix + "TOTAL_MESSAGES", DbType.Int64, sms.TotalMessages);
            // MESSAGE_TEXT is limited to 4000 characters. The third argument only labels the log
            // entry.
            AddCommandParameter(command, prefix + "MESSAGE_TEXT", DbType.String, TruncateString(sms.MessageText, 4000, "4000"));
            AddCommandParameter(command, prefix + "STATUS_CODE", DbType.Int64, sms.StatusCode);
            AddCommandParameter(command, prefix + "INFO", DbType.String, TruncateString(sms.Information, 255, "INFO"));

            // outbound 
            if (sms is OutboundSMS)
            {
                command.CommandText = InsertSmsOutQuery();
                var smsOut = sms as OutboundSMS;
                AddCommandParameter(command, prefix + "RECIPIENT_AREA_CODE", DbType.Int64, smsOut.RecipientAreaCode);
                AddCommandParameter(command, prefix + "RECIPIENT_REGION_CODE", DbType.String, TruncateString(smsOut.RecipientRegionCode, 2, "RECPIENT_REGION_CDOE"));
                AddCommandParameter(command, prefix + "RECIPIENT_COUNTRY_CODE", DbType.Int64, smsOut.RecipientCountryCode);
                AddCommandParameter(command, prefix + "SUBMISSION_TYPE", DbType.Int64, smsOut.SubmissionType);
                AddCommandParameter(command, prefix + "WSAPI_JOBID", DbType.Int64, smsOut.JobID);
            }
            else if (sms is InboundSMS)
            {
                // inbound
                command.CommandText = InsertSmsInQuery();
                var smsIn = sms as InboundSMS;
                AddCommandParameter(command, prefix + "SENDER_AREA_CODE", DbType.Int64, smsIn.SenderAreaCode);
                AddCommandParameter(command, prefix + "SENDER_REGION_CODE", DbType.String, TruncateString(smsIn.SenderRegionCode, 2, "SENDER_REGION_CODE"));
                AddCommandParameter(command, prefix + "SENDER_COUNTRY_CODE", DbType.Int64, smsIn.SenderCountryCode);
            }
            else
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertSMSCommand: invalid data type.");
                throw new Exception("Invalid (SMS) data type");
            }

            return command;
        }

        /// <summary>
        /// Binds the attachment's ID as FAX_ID, which links the row to its fax. These parameters
        /// carry no DbType, so the binary data takes its type from the value.
        /// </summary>
        private IDbCommand InsertAttachmentCommand(BaseFaxAttachment attachment, IDbTransaction transaction)
        {
            var prefix = GetParameterPrefix();
            var faxID = attachment.ID.ToString();
            var command = Connection.CreateCommand();

            if (command == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertAttachmentCommand: failed to create to create command.");
                throw new Exception("Insert command is invalid");
            }

            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            command.CommandType = CommandType.Text;
            AddCommandParameter(command, prefix + "FAX_ID", faxID);
            AddCommandParameter(command, prefix + "ATTACHMENT_TYPE", attachment.AttachmentType);
            AddCommandParameter(command, prefix + "FILE_NAME", TruncateString(attachment.Filename, 255, "FILE_NAME"));
            AddCommandParameter(command, prefix + "ATTACHMENT_SIZE", attachment.Size);
            AddCommandParameter(command, prefix + "ATTACHMENT_DATA", attachment.Data);

            if (attachment is OutboundFaxAttachment)
            {
                command.CommandText = InsertFaxOutAttachmentsQuery();
            }
            else if (attachment is InboundFaxAttachment)
            {
                command.CommandText = InsertFaxInAttachmentsQuery();
            }
            else
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertAttachmentCommand: invalid data type.");
                throw new Exception("Invalid (Fax Attachment) data type");
            }

            return command;
        }

        /// <summary>
        /// The size limit is checked first. All attachments go into one transaction that commits
        /// only if every insert returned true. On an exception it rolls back before rethrowing. An
        /// empty list returns false.
        /// </summary>
        public virtual bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            if (_limitExceeded)
            {
                ThrowExceededException();
            }

            if (attachments == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFaxAttachment: invalid arguments.");
                throw new ArgumentException();
            }

            int count = attachments.Count;

            if (count <= 0)
            {
                Logger.Instance.Warn("BaseArchiveConnection::InsertFaxAttachment: no items to insert.");
                return false;
            }

            bool result = false;

            using (var tran = Connection.BeginTransaction())
            {
                foreach (var att in attachments)
                {
                    using (var command = InsertAttachmentCommand(att, tran))
                    {
                        try
                        {
                            result = Execute(command);
                        }
                        catch (Exception)
                        {
                            // roll back here
                            tran.Rollback();

                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFaxAttachment: Execute() generated exception. [{0}] [command: {1}]", att.Dump(), command.CommandText);
                            throw;
                        }

                        if (result == false)
                        {
                            tran.Rollback();

                            Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFaxAttachment: Execute() returned false  [{0}] [command: {1}]", att.Dump(), command.CommandText);
                            break;
                        }
                    }
                }

                if (result)
                {
                    tran.Commit();
                    Logger.Instance.InfoFormat("BaseArchiveConnection::InsertFaxAttachment: committed transaction [Num: {0}]", attachments.Count);
                }
            }

            if (result && _limitWarningEnabled || _limitExceededEnabled)
            {
                // The counter grows by the whole batch, so one large batch can reach the check
                // interval by itself.
                _archiveCounter += attachments.Count;
                CheckLimit();
            }

            return result;
        }

        /// <summary>
        /// A single attachment is inserted without a transaction. It counts as one toward the
        /// size-check interval.
        /// </summary>
        public bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            if (_limitExceeded)
            {
                ThrowExceededException();
            }

            if (attachment == null)
            {
                Logger.Instance.Error("BaseArchiveConnection::InsertFaxAttachment: invalid arguments.");
                throw new ArgumentException();
            }

            bool result = false;

            using (var command = InsertAttachmentCommand(attachment, null))
            {
                try
                {
                    result = Execute(command);
                }
                catch (Exception)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFaxAttachment: Execute() generated exception. [{0}] [command: {1}] ", attachment.Dump(), command.CommandText);
                    throw;
                }

                if (result == false)
                {
                    Logger.Instance.ErrorFormat("BaseArchiveConnection::InsertFaxAttachment: Execute() returned false.  [{0}] [command: {1}]", attachment.Dump(), command.CommandText);
                }
            }

            if (result && _limitWarningEnabled || _limitExceededEnabled)
            {
                _archiveCounter++;
                CheckLimit();
            }

            return result;
        }


        #region SQL queries

        /// <summary>
        /// The @ names must match the parameters added in InsertFaxCommand for OutboundFax. A
        /// provider with a different prefix overrides these queries.
        /// </summary>
        protected virtual string InsertFaxOutQuery()
        {
            string query = @"INSERT INTO FM_FAXOUT
(
    ID,
    PROCESS_DATE,
    HOST_NAME,
    CALLER_EMAIL,
    CALLER_NAME,
    CALLED_NAME,
    CALLED_COMPANY,
    CALLED_NUMBER,
    CALLED_CSID,
    CALLED_AREA_CODE,
    CALLED_REGION_CODE,
    CALLED_COUNTRY_CODE,
    FAX_NAME,
    FULL_SUBJECT,
    SUBJECT,
    TOTAL_PAGES,
    PAGES_TRANSFERRED,
    ATTACH_COUNT,
    CALL_DURATION,
    SUBMISSION_TYPE,
    RESOLUTION,
    SPEED,
    LINE,
    LINE_TYPE,
    BILLING_CODE,
    ATTEMPTS,
    ARCHIVE_TO,
    SENDER_CLIP,
    FAX_PAGES,
    STATUS_CODE,
    WSAPI_JOBID,
    INFO
)
VALUES
(
     @ID,
     @PROCESS_DATE,
     @HOST_NAME,
     @CALLER_EMAIL,
     @CALLER_NAME,
     @CALLED_NAME,
     @CALLED_COMPANY,
     @CALLED_NUMBER,
     @CALLED_CSID,
     @CALLED_AREA_CODE,
     @CALLED_REGION_CODE,
     @CALLED_COUNTRY_CODE,
     @FAX_NAME,
     @FULL_SUBJECT,
     @SUBJECT,
     @TOTAL_PAGES,
     @PAGES_TRANSFERRED,
     @ATTACH_COUNT,
     @CALL_DURATION,
     @SUBMISSION_TYPE,
     @RESOLUTION,
     @SPEED,
     @LINE,
     @LINE_TYPE,
     @BILLING_CODE,
     @ATTEMPTS,
     @ARCHIVE_TO,
     @SENDER_CLIP,
     @FAX_PAGES,
     @STATUS_CODE,
     @WSAPI_JOBID,
     @INFO
);";

            return query;
        }

        /// <summary>
        /// Each @ name must have a parameter added in InsertFaxCommand for InboundFax.
        /// </summary>
        protected virtual string InsertFaxInQuery()
        {
            string query = @"INSERT INTO FM_FAXIN
(
    ID,
    PROCESS_DATE,
    HOST_NAME,
    CALLER_FAX_NUMBER,
    CALLER_AREA_CODE,
    CALLER_REGION_CODE,
    CALLER_COUNTRY_CODE,
    CALLER_CSID,
    CALLED_FAX_NUMBER,
    CALLED_DTMF_DID,
    ROUTED_TO,
    FAX_NAME,
    SUBJECT,
    PAGES_TRANSFERRED,
    ATTACH_COUNT,
    CALL_DURATION,
    ROUTED_OCR_TEXT,
    ROUTING_MECHANISM,
    RESOLUTION,
    SPEED,
    LINE,
    LINE_TYPE,
    ARCHIVE_TO,
    STATUS_CODE,
    INFO
)
VALUES
(
     @ID,
     @PROCESS_DATE,
     @HOST_NAME,
     @CALLER_FAX_NUMBER,
     @CALLER_AREA_CODE,
     @CALLER_REGION_CODE,
     @CALLER_COUNTRY_CODE,
     @CALLER_CSID,
     @CALLED_FAX_NUMBER,
     @CALLED_DTMF_DID,
     @ROUTED_TO,
     @FAX_NAME,
     @SUBJECT,
     @PAGES_TRANSFERRED,
     @ATTACH_COUNT,
     @CALL_DURATION,
     @ROUTED_OCR_TEXT,
     @ROUTING_MECHANISM,
     @RESOLUTION,
     @SPEED,
     @LINE,
     @LINE_TYPE,
     @ARCHIVE_TO,
     @STATUS_CODE,
     @INFO
);";

            return query;
        }

        protected virtual string InsertFaxOutAttachmentsQuery()
        {
            string query = @"INSERT INTO FM_FAXOUT_ATT
(
    FAX_ID,
    ATTACHMENT_TYPE,
    FILE_NAME,
    ATTACHMENT_SIZE,
    ATTACHMENT_DATA
)
VALUES
(
     @FAX_ID,
     @ATTACHMENT_TYPE,
     @FILE_NAME,
     @ATTACHMENT_SIZE,
     @ATTACHMENT_DATA
);";

            return query;
        }

        protected virtual string InsertFaxInAttachmentsQuery()
        {
            string query = @"INSERT INTO FM_FAXIN_ATT
                        (
                            FAX_ID,
                            ATTACHMENT_TYPE,
                            FILE_NAME,
                            ATTACHMENT_SIZE,
                            ATTACHMENT_DATA
                        )
                        VALUES
                        (
                            @FAX_ID,
                            @ATTACHMENT_TYPE,
                            @FILE_NAME,
                            @ATTACHMENT_SIZE,
                            @ATTACHMENT_DATA
                        );";

            return query;
        }

        protected virtual string InsertSmsOutQuery()
        {
            string query = @"INSERT INTO FM_SMSOUT
(
    ID,
    PROCESS_DATE,
    HOST_NAME,
    SENDER,
    RECIPIENTS,
    RECIPIENT_AREA_CODE,
    RECIPIENT_REGION_CODE,
    RECIPIENT_COUNTRY_CODE,
    TOTAL_CHARACTERS,
    TOTAL_MESSAGES,
    MESSAGE_TEXT,
    SUBMISSION_TYPE,
    STATUS_CODE,
    WSAPI_JOBID,
    INFO
)
VALUES
(
    @ID,
    @PROCESS_DATE,
    @HOST_NAME,
    @SENDER,
    @RECIPIENTS,
    @RECIPIENT_AREA_CODE,
    @RECIPIENT_REGION_CODE,
    @RECIPIENT_COUNTRY_CODE,
    @TOTAL_CHARACTERS,
    @TOTAL_MESSAGES,
    @MESSAGE_TEXT,
    @SUBMISSION_TYPE,
    @STATUS_CODE,
    @WSAPI_JOBID,
    @INFO
);";

            return query;
        }

        protected virtual string InsertSmsInQuery()
        {
            string query = @"INSERT INTO FM_SMSIN
(
    ID,
    PROCESS_DATE,
    HOST_NAME,
    SENDER,
    SENDER_AREA_CODE,
    SENDER_REGION_CODE,
    SENDER_COUNTRY_CODE,
    RECIPIENTS,
    TOTAL_CHARACTERS,
    TOTAL_MESSAGES,
    MESSAGE_TEXT,
    STATUS_CODE,
    INFO
)
VALUES
(
    @ID,
    @PROCESS_DATE,
    @HOST_NAME,
    @SENDER,
    @SENDER_AREA_CODE,
    @SENDER_REGION_CODE,
    @SENDER_COUNTRY_CODE,
    @RECIPIENTS,
    @TOTAL_CHARACTERS,
    @TOTAL_MESSAGES,
    @MESSAGE_TEXT,
    @STATUS_CODE,
    @INFO
);";

            return query;
        }

        #endregion

        #region IArchiveConnection

        DatabaseConnection IArchiveConnection.DatabaseConnection
        {
            get { return DatabaseConnection; }
        }
        #endregion

        /// <summary>
        /// Maps each source-table enum to the table name used in the text queries. It is static and
        /// shared by every connection.
        /// </summary>
        protected static Dictionary<EnumSourceTables, string> TableMapping = new Dictionary<EnumSourceTables, string>()
        {
            { EnumSourceTables.FaxIn, "FM_FAXIN" },
            { EnumSourceTables.FaxIn_Attachment, "FM_FAXIN_ATT" },
            { EnumSourceTables.FaxOut, "FM_FAXOUT" },
            { EnumSourceTables.FaxOut_Attachment, "FM_FAXOUT_ATT" },
            { EnumSourceTables.SmsIn, "FM_SMSIN" },
            { EnumSourceTables.SmsOut, "FM_SMSOUT" },
        };
    }
}
