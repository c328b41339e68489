using System;
using System.Collections.Generic;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using LANDETRO.DorneNix.Utilities;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    /// <summary>
    /// The Firebird pair: the records' metadata goes to the reporting database (FM_REPORTING.FDB),
    /// records and attachments to the archive database. When the archive database can't be opened
    /// the error is handed out of the constructor and the pair keeps working on the reporting
    /// database alone (meta-data only). Reports read the reporting database; records, attachments,
    /// schema and size limits belong to the archive database.
    /// </summary>
    internal sealed class SpecialFBConnection : IArchiveConnection
    {
        private readonly FirebirdArchiveConnection _reporting;
        private readonly FirebirdArchiveConnection _archive;

        public SpecialFBConnection(IConnectionString reporting, IConnectionString archiving, out Exception innerArchiveException)
        {
            innerArchiveException = null;
            // The reporting database is opened outside the try, so a failure there leaves the
            // constructor. Only the archive's failure is caught. innerArchiveException stays null
            // when both databases open.
            _reporting = new FirebirdArchiveConnection(reporting.ConnectionString, reporting.URI);
            try
            {
                _archive = new FirebirdArchiveConnection(archiving.ConnectionString, archiving.URI);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("SpecialFBConnection: failed to open the archive database [{0}]", ex.Message);
                // The pair stays usable with _archive null. Every member below either checks for
                // it or goes through Store.
                innerArchiveException = ex;
            }
        }

        /// <summary>
        /// The archive database, or the reporting database when the archive could not be opened.
        /// </summary>
        private FirebirdArchiveConnection Store
        {
            // With the archive open, the reporting database is never reached through this
            // property. Record reads, schema and size limits then use the archive alone.
            get { return _archive ?? _reporting; }
        }

        #region IDataStore, IDisposable

        public EnumDataStoreType GetUnderlyingStorageType
        {
            get { return EnumDataStoreType.FireBird; }
        }

        /// <summary>
        /// Both connections are owned and disposed here. _archive is null after a failed open,
        /// while _reporting is always set once the constructor returns.
        /// </summary>
        public void Dispose()
        {
            _reporting.Dispose();
            if (_archive != null)
            {
                _archive.Dispose();
            }
        }

        #endregion

        #region IDataDestination

        public bool SupportBulkInserts
        {
            get { return true; }
        }

        public bool InsertSMS(BaseSMS sms)
        {
            // The reporting insert always runs first. Its result is kept and combined afterwards,
            // so the result is true only when every open database accepted the record.
            bool result = _reporting.InsertSMS(sms);
            // The archive call sits left of the &&, so it runs even when the reporting insert
            // returned false.
            return _archive == null ? result : _archive.InsertSMS(sms) && result;
        }

        public bool InsertSMS(IList<BaseSMS> smsList)
        {
            bool result = _reporting.InsertSMS(smsList);
            return _archive == null ? result : _archive.InsertSMS(smsList) && result;
        }

        public bool InsertFax(IList<BaseFax> faxList)
        {
            bool result = _reporting.InsertFax(faxList);
            return _archive == null ? result : _archive.InsertFax(faxList) && result;
        }

        public bool InsertFax(BaseFax fax)
        {
            bool result = _reporting.InsertFax(fax);
            return _archive == null ? result : _archive.InsertFax(fax) && result;
        }

        public bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentError)
        {
            attachmentError = null;
            // The reporting database takes the fax without its attachments, which go to the
            // archive alone. With no archive they are not stored and attachmentError stays null.
            bool result = _reporting.InsertFax(fax);
            return _archive == null ? result : _archive.InsertFax(fax, attachments, out attachmentError) && result;
        }

        public bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            // Attachments have no place in the reporting database. Without the archive this
            // returns false and stores nothing.
            return _archive != null && _archive.InsertFaxAttachment(attachment);
        }

        public bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            return _archive != null && _archive.InsertFaxAttachment(attachments);
        }

        #endregion

        #region IDataSource

        /// <summary>
        /// Record reads follow Store: the archive when it is open, otherwise the reporting database
        /// and the meta-data it holds.
        /// </summary>
        public Dictionary<double, int> RetrieveRecordIdentifiers(EnumSourceTables tableType)
        {
            return Store.RetrieveRecordIdentifiers(tableType);
        }

        public long RetrieveRecordCount(EnumSourceTables tableType, string lastID = null)
        {
            return Store.RetrieveRecordCount(tableType, lastID);
        }

        public IList<BaseFax> GetFaxRecords(long pagingSize, string lastID, EnumSourceTables tableType)
        {
            return Store.GetFaxRecords(pagingSize, lastID, tableType);
        }

        public IList<BaseSMS> GetSMSRecords(long pagingSize, string lastID, EnumSourceTables tableType)
        {
            return Store.GetSMSRecords(pagingSize, lastID, tableType);
        }

        public IList<BaseFaxAttachment> GetFaxAttachments(EnumSourceTables tableType, BaseFax fax)
        {
            return Store.GetFaxAttachments(tableType, fax);
        }

        public bool ValidateSchema(EnumSourceTables tableType)
        {
            return Store.ValidateSchema(tableType);
        }

        #endregion

        #region IArchiveConnection

        public DatabaseConnection DatabaseConnection
        {
            get { return Store.DatabaseConnection; }
        }

        public bool LimitExceeded
        {
            get { return Store.LimitExceeded; }
        }

        /// <summary>
        /// While the archive is open, the size callbacks watch the archive database, never the
        /// reporting one.
        /// </summary>
        public void EnableSizeWarningCallback(DataStoreSizeCallback cb, int size = 0)
        {
            Store.EnableSizeWarningCallback(cb, size);
        }

        public void EnableSizeExceedCallback(DataStoreSizeCallback cb, int size = 0)
        {
            Store.EnableSizeExceedCallback(cb, size);
        }

        public IList<InboundFax> GetInboundFaxes(IDictionary<FaxFilterType, object> criteria)
        {
            // Reports always read the reporting database, whether or not the archive opened.
            return _reporting.GetInboundFaxes(criteria);
        }

        public IList<OutboundFax> GetOutboundFaxes(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetOutboundFaxes(criteria);
        }

        public IList<InboundSMS> GetInboundSMS(IDictionary<SMSFilterType, object> criteria)
        {
            return _reporting.GetInboundSMS(criteria);
        }

        public IList<OutboundSMS> GetOutboundSMS(IDictionary<SMSFilterType, object> criteria)
        {
            return _reporting.GetOutboundSMS(criteria);
        }

        public FaxActivitySummary GetFaxTrafficSummary(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficSummary(criteria);
        }

        public IList<DailyTrafficActivity> GetFaxTrafficGroupByDay(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByDay(criteria);
        }

        public IList<WeeklyTrafficActivity> GetFaxTrafficGroupByWeek(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByWeek(criteria);
        }

        public IList<UserTrafficActivity> GetFaxTrafficGroupByUser(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByUser(criteria);
        }

        public IList<LineTrafficActivitySummary> GetFaxTrafficGroupByLineSummary(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByLineSummary(criteria);
        }

        public IList<LineAndDayTrafficActivity> GetFaxTrafficGroupByLineAndDay(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByLineAndDay(criteria);
        }

        public IList<LineAndWeekTrafficActivity> GetFaxTrafficGroupByLineAndWeek(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByLineAndWeek(criteria);
        }

        public IList<LineAndUserTrafficActivity> GetFaxTrafficGroupByLineAndUser(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByLineAndUser(criteria);
        }

        public IList<LineAndStatusTrafficActivity> GetFaxTrafficGroupByLineAndStatus(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxTrafficGroupByLineAndStatus(criteria);
        }

        public IList<DailyStatusActivity> GetFaxStatusGroupByDay(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxStatusGroupByDay(criteria);
        }

        public IList<WeeklyStatusActivity> GetFaxStatusGroupByWeek(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxStatusGroupByWeek(criteria);
        }

        public IList<UserStatusActivity> GetFaxStatusGroupByUser(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxStatusGroupByUser(criteria);
        }

        public IList<LineStatusActivity> GetFaxStatusGroupByLine(IDictionary<FaxFilterType, object> criteria)
        {
            return _reporting.GetFaxStatusGroupByLine(criteria);
        }

        public IList<DailyTrafficActivity> GetSMSTrafficGroupByDay(IDictionary<SMSFilterType, object> criteria)
        {
            return _reporting.GetSMSTrafficGroupByDay(criteria);
        }

        public IList<WeeklyTrafficActivity> GetSMSTrafficGroupByWeek(IDictionary<SMSFilterType, object> criteria)
        {
            return _reporting.GetSMSTrafficGroupByWeek(criteria);
        }

        public IList<UserTrafficActivity> GetSMSTrafficGroupByUser(IDictionary<SMSFilterType, object> criteria)
        {
            return _reporting.GetSMSTrafficGroupByUser(criteria);
        }

        /// <summary>
        /// Tables are created in the one database Store returns. While the archive is open, the
        /// reporting database is left as it is here.
        /// </summary>
        public bool CreateTables()
        {
            return Store.CreateTables();
        }

        public bool ValidateSchema()
        {
            return Store.ValidateSchema();
        }

        public int GetSchemaVersion()
        {
            return Store.GetSchemaVersion();
        }

        #endregion
    }
}
