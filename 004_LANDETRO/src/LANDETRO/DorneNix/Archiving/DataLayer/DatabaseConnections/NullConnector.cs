using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.DatabaseManagment.Interfaces;
using System;
using System.Collections.Generic;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Placeholder store: every member throws NotImplementedException, including Dispose and the
    /// property getters, so a using block around it throws when it ends.
    /// </summary>
    class NullConnector : IDataSource, IDataDestination
    {
        #region IDataStore Members

        public EnumDataStoreType GetUnderlyingStorageType
        {
            // Reading any property also throws, so callers cannot probe this type for its storage
            // kind or capabilities.
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IDataSource Members

        public bool LimitExceeded
        {
            get { throw new NotImplementedException(); }
        }

        public void AddMigrationAudit(DataItem fax, bool metaData, bool data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Dispose throws as well, so this object must not be disposed by generic cleanup code.
        /// </summary>
        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public void EnableSizeExceedCallback(DataStoreSizeCallback cb, int size = 0)
        {
            throw new NotImplementedException();
        }

        public void EnableSizeWarningCallback(DataStoreSizeCallback cb, int size = 0)
        {
            throw new NotImplementedException();
        }

        public IList<BaseFaxAttachment> GetFaxAttachments(EnumSourceTables tableType, BaseFax fax)
        {
            throw new NotImplementedException();
        }

        public IList<BaseFax> GetFaxRecords(long pagingSize, string lastID, EnumSourceTables tableType)
        {
            throw new NotImplementedException();
        }

        public IList<BaseSMS> GetSMSRecords(long pagingSize, string lastID, EnumSourceTables tableType)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IDataDestination Members

        public bool InsertFax(BaseFax fax)
        {
            throw new NotImplementedException();
        }

        public bool InsertFax(IList<BaseFax> faxList)
        {
            throw new NotImplementedException();
        }

        public bool InsertFax(BaseFax fax, IList<BaseFaxAttachment> attachments, out Exception attachmentError)
        {
            throw new NotImplementedException();
        }

        public bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            throw new NotImplementedException();
        }

        public bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            throw new NotImplementedException();
        }

        public bool InsertSMS(IList<BaseSMS> smsList)
        {
            throw new NotImplementedException();
        }

        public bool InsertSMS(BaseSMS sms)
        {
            throw new NotImplementedException();
        }

        public bool SupportBulkInserts
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IDataStore Members


        /// <summary>
        /// The IDataStore members throw too, so record counts and identifier lookups are not
        /// available from this type.
        /// </summary>
        public long RetrieveRecordCount(EnumSourceTables tableType, string lastID)
        {
            throw new NotImplementedException();
        }

        public Dictionary<double, int> RetrieveRecordIdentifiers(EnumSourceTables tableType)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IDataSource Members


        /// <summary>
        /// Both schema checks throw rather than return false, so a caller cannot treat this store
        /// as failing validation.
        /// </summary>
        public bool ValidateSchema()
        {
            throw new NotImplementedException();
        }

        public bool ValidateSchema(EnumSourceTables tableType)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
