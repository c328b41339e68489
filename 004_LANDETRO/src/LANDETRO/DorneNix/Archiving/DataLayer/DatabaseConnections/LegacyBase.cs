using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Interfaces;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Utilities.Extensions;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    /// <summary>
    /// LegacyBase is the base class for all of our legacy based services
    /// Exposes methods for handling:
    /// * Does basic logic of getting type of table, flipping to correct queries, and getting 
    /// * records from the correct tables as well
    /// * To expand support to new DorneNix generations, simply inherit from this class
    /// * Inherits BaseDAL, and implements IDataSource
    /// </summary>
    public abstract class LegacyBase : BaseDAL, IDataSource
    {
        /// <summary>
        /// Callback used by the duplicate scans. It runs once per record while the data reader is
        /// still open, and it receives the same transaction as the scan.
        /// </summary>
        public delegate void BaseFaxCallBack(BaseFax item,LegacyBase context, string path, IDbTransaction transaction);

        /// <summary>
        /// Maps each source table enum to its physical table name. Every query below indexes this
        /// map, so an enum value missing here throws KeyNotFoundException before any SQL runs.
        /// </summary>
        protected static readonly Dictionary<EnumSourceTables, string> TableMapping = new Dictionary<EnumSourceTables, string>()
        {
            {EnumSourceTables.FaxIn, "fm_faxin"},
            {EnumSourceTables.FaxIn_Attachment, "fm_faxin_att"},
            {EnumSourceTables.FaxOut, "fm_faxout"},
            {EnumSourceTables.FaxOut_Attachment, "fm_faxout_att"},
            {EnumSourceTables.SmsIn, "fm_smsin"},
            {EnumSourceTables.SmsOut, "fm_smsout"}
        };

        public LegacyBase(string connectionStr) : base(connectionStr)
        {
        }

        /// <summary>
        /// Gets the underlying correct Service Provider
        /// </summary>
        public abstract EnumDataStoreType GetUnderlyingStorageType { get; }

        /// <summary>
        /// Returns each id that occurs in more than one row of the table, one entry per id no
        /// matter how many copies it has. For example, rows 5, 5, 5, 7 give [5]. An empty array
        /// means no duplicates.
        /// </summary>
        public double[] GetDuplicates(EnumSourceTables tableType, IDbTransaction trans)
        {
            var duplicates = new List<double>();
            // Grouping by id gives one result row per duplicated id; only the "id" column is read.
            string sqlQuery = String.Format("SELECT id, COUNT(*), Max(ID) AS dupes FROM {0} GROUP BY id HAVING (COUNT(*) > 1);", TableMapping[tableType]);            
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = trans;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            double dRecordID = reader.GetDBValue<double>("id");
                            duplicates.Add(dRecordID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetDuplicates: exception, failed to get list of duplicate IDs from [{0}]", tableType.ToString());
                throw;
            }

            return duplicates.ToArray();
        }

        /// <summary>
        /// Streams the parent fax rows whose id has more than one attid = 0 row in the matching
        /// attachment table, and hands each parsed fax to the callback. The returned count includes
        /// every row read, even one whose parse result is null and skipped.
        /// </summary>
        public long GetInvalidDuplicateMetaData(EnumSourceTables tableType, BaseFaxCallBack callback, string path, IDbTransaction transaction)
        {
            long processedCount = 0;

            // FaxIN is checked against the inbound attachment table; every other table type is
            // checked against the outbound one.
            string sqlQuery = String.Format("SELECT * FROM {0} WHERE id IN ( SELECT id FROM {1} WHERE (attid = 0) GROUP BY id HAVING (COUNT(id) > 1));", TableMapping[tableType], tableType == EnumSourceTables.FaxIn ? TableMapping[EnumSourceTables.FaxIn_Attachment] : TableMapping[EnumSourceTables.FaxOut_Attachment]);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            processedCount++;
                            var queueItem = ParseFaxFromDataReader(reader, tableType);
                            if (queueItem != null)
                            {
                                callback(queueItem, this, path, transaction);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetInvalidDuplicateMetaData: exception, failed to get list of duplicate invalid fax records from [{0}]", tableType.ToString());
                throw;
            }

            return processedCount;
        }

        /// <summary>
        /// Streams inbound fax rows and merges each run of rows that share an OldID into one fax,
        /// whose RoutedTo values are comma-joined. Returns the number of merged faxes passed to the
        /// callback, not the number of rows read.
        /// </summary>
        public long GetValidDuplicateMetaData(BaseFaxCallBack callback, string path, IDbTransaction transaction)
        {            
            long processedCount = 0;

            // Grouping only detects a change between consecutive rows, so this query must return
            // rows with the same id next to each other. Otherwise one id would be split into
            // several merged faxes.
            string sqlQuery = GetValidDuplicateQuery();
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;                    
                    using(var reader = cmd.ExecuteReader())
                    {
                        var oldId = (double?)null;
                        var items = new List<InboundFax>();
                        while (reader.Read())
                        {
                            // The rows are always parsed as FaxIN, so the cast to InboundFax holds
                            // for every row.
                            var queueItem = (InboundFax)ParseFaxFromDataReader(reader, EnumSourceTables.FaxIn);
                            // A new OldID closes the previous run. The run is flushed before the
                            // current row is added, so the current row starts the next group.
                            if(oldId != queueItem.OldID && items.Count > 0)
                            {
                                processedCount++;
                                // Merge clears the list, so after this call items holds only the
                                // rows of the next group.
                                callback(this.Merge(items), this, path, transaction);
                            }
                            oldId = queueItem.OldID;
                            items.Add(queueItem);
                        }
                        // The last run has no following row to trigger the flush, so it is emitted
                        // here. If the query returned no rows, this is skipped and the result is
                        // 0.
                        if(items.Count > 0)
                        {
                            processedCount++;
                            callback(this.Merge(items), this, path, transaction);        
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetValidDuplicateMetaData: exception, failed to get list of duplicate valid fax records from Inbound Fax source.");
                throw;
            }

            return processedCount;
        }

        /// <summary>
        /// The caller owns the returned transaction and must commit or roll it back and dispose it.
        /// </summary>
        public IDbTransaction CreateTransaction()
        {
            return this.Connection.BeginTransaction();
        }

        /// <summary>
        /// Returns one page of fax rows. The page size and the last processed id are handed to the
        /// subclass query, which decides how the paging works. Only FaxIN and FaxOUT are accepted.
        /// </summary>
        public IList<BaseFax> GetFaxRecords(long pagingSize, string lastProccessedID, EnumSourceTables tableType)
        {
            try
            {
                IList<BaseFax> faxList = new List<BaseFax>();

                using (var cmd = this.Connection.CreateCommand())
                {
                    string selectSql;
                    switch (tableType)
                    {
                        case EnumSourceTables.FaxIn:
                            selectSql = this.GetFaxINQuery(pagingSize, lastProccessedID);
                            break;
                        case EnumSourceTables.FaxOut:
                            selectSql = GetFaxOutQuery(pagingSize, lastProccessedID);
                            break;
                        default:
                            {
                                // Attachment and SMS tables have their own readers, so they are
                                // rejected here.
                                throw new ArgumentException("Invalid fax table type supplied {0}", tableType.ToString());
                            }
                    }
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = selectSql;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var queueItem = ParseFaxFromDataReader(reader, tableType);
                            faxList.Add(queueItem);
                        }
                    }
                }

                return faxList;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetFaxRecords: failed {0}]", ex.Message.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Returns one page of SMS rows. Only SmsIN and SmsOUT are accepted; any other value throws
        /// ArgumentException.
        /// </summary>
        public IList<BaseSMS> GetSMSRecords(long pagingSize, string last_id, EnumSourceTables tableType)
        {
            try
            {
                IList<BaseSMS> smsList = new List<BaseSMS>();

                using (var cmd = this.Connection.CreateCommand())
                {
                    string smsScript;
                    switch (tableType)
                    {
                        case EnumSourceTables.SmsIn:
                            smsScript = this.GetSMSInQuery(pagingSize, last_id);
                            break;
                        case EnumSourceTables.SmsOut:
                            smsScript = GetSMSOutQuery(pagingSize, last_id);
                            break;
                        default:
                            {
                                throw new ArgumentException("Invalid SMS table type supplied {0}", tableType.ToString());
                            }
                    }
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = smsScript;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var ret = ParseSMSfromDataReader(reader, tableType);
                            smsList.Add(ret);
                        }
                    }
                }

                return smsList;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetSMSRecords: failed {0}]", ex.Message.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Loads all attachments of the given fax, using the fax's OldID as the key in the subclass
        /// query. tableType must be an attachment table so that the parser builds the right
        /// attachment type.
        /// </summary>
        public IList<BaseFaxAttachment> GetFaxAttachments(EnumSourceTables tableType, BaseFax fax)
        {
            try
            {
                IList<BaseFaxAttachment> attachmentList = new List<BaseFaxAttachment>();

                string dorneNixQuery = this.GetFaxAttachmentQuery(TableMapping[tableType], fax.OldID.ToString());

                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = dorneNixQuery;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var att = this.ParseAttachmentFromDataReader(fax, reader, tableType);
                            attachmentList.Add(att);
                        }
                    };
                }

                return attachmentList;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetFaxAttachments: failed {0}]", ex.Message.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Maps each record id to its number of rows, in ascending id order. A count above 1 marks
        /// a duplicate. GROUP BY makes each id unique, so ToDictionary never meets a repeated key.
        /// </summary>
        public Dictionary<double, int> RetrieveRecordIdentifiers(EnumSourceTables table)
        {
            try
            {
                StringBuilder query = new StringBuilder("SELECT id, COUNT(id) as counts FROM ", 100);
                query.Append(TableMapping[table]);
                query.Append(" GROUP BY id ORDER BY id;");

                System.Data.DataTable dt = this.GetRequestedData(query.ToString());
                var dictionary = dt.AsEnumerable().ToDictionary<DataRow, double, int>(row => row.Field<double>(0),
                                                                row => row.Field<int>(1)); //RecordID, Count of results

                return dictionary;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::RetrieveRecordIdentifiers: failed {0}]", ex.Message.ToString());
                throw ex;
            }
        }

        public IList<BaseFaxAttachment> GetAttachments(BaseFax fax, EnumSourceTables table, IDbTransaction transaction)
        {
            IList<BaseFaxAttachment> result = new List<BaseFaxAttachment>();
            string sqlQuery = String.Format("SELECT * FROM {0} WHERE id = @id;", TableMapping[table]);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;
                    AddParameter(cmd, "@id", fax.OldID);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var attachment = ParseAttachmentFromDataReader(fax, reader, table);
                            if (attachment != null)
                            {
                                result.Add(attachment);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("BaseDAL::GetAttachments: exception, failed to get attachments for item: [{0}] from [{1}]", fax.OldID, table.ToString());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns a list because a duplicated id can match several rows; the list is empty if the
        /// id is absent.
        /// </summary>
        public IList<BaseFax> GetFaxItem(double ID, EnumSourceTables table, IDbTransaction transaction)
        {
            IList<BaseFax> result = new List<BaseFax>();
            string sqlQuery = String.Format("SELECT * FROM {0} WHERE id = @id;", TableMapping[table]);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;
                    AddParameter(cmd, "@id", ID);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var fax = ParseFaxFromDataReader(reader, table);
                            if (fax != null)
                            {
                                result.Add(fax);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("BaseDAL::GetFaxItem: exception, failed to delete get fax item: [{0}] from [{1}]", ID, table.ToString());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns every SMS row with this id. More than one row means the id is duplicated.
        /// </summary>
        public IList<BaseSMS> GetSMSItem(double ID, EnumSourceTables table, IDbTransaction transaction)
        {
            IList<BaseSMS> result = new List<BaseSMS>();
            string sqlQuery = String.Format("SELECT * FROM {0} WHERE id = @id;", TableMapping[table]);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;
                    AddParameter(cmd, "@id", ID);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var sms = ParseSMSfromDataReader(reader, table);
                            if (sms != null)
                            {
                                result.Add(sms);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("BaseDAL::GetSMSItem: exception, failed to delete get SMS item: [{0}] from [{1}]", ID, table.ToString());
                throw;
            }
            return result;
        }

        /// <summary>
        /// Removes every row with this id, so all copies of a duplicated id go at once.
        /// </summary>
        public void DeleteRow(double ID, EnumSourceTables table, IDbTransaction transaction)
        {
            string sqlQuery = String.Format("DELETE FROM {0} WHERE id = @id;", TableMapping[table]);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sqlQuery;
                    cmd.Transaction = transaction;
                    AddParameter(cmd, "@id", ID);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("BaseDAL::DeleteRow: exception, failed to delete row [{0}] from [{1}]", ID, table.ToString());
                throw;
            }
        }

        /// <summary>
        /// Counts all rows when lastID is null; otherwise counts the rows with id &lt;= lastID. For
        /// example, ids 1, 2, 4 with lastID "2" give 2.
        /// </summary>
        public long RetrieveRecordCount(EnumSourceTables table, string lastID)
        {
            try
            {
                long recordCount = 0;

                StringBuilder query = new StringBuilder("SELECT COUNT(*) FROM ", 100);
                query.Append(TableMapping[table]);
                if(lastID == null)
                {
                    query.Append(";");
                }
                else
                {
                    query.Append(" WHERE id <= @lastId");
                    query.Append(";");
                }

                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = query.ToString();
                    if (lastID != null)
                    {
                        AddParameter(cmd, "@lastId", lastID);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        // COUNT(*) always returns exactly one row, so this single Read is enough.
                        reader.Read();
                        recordCount = Int64.Parse(reader[0].ToString());
                    }
                }
                return recordCount;
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::RetrieveRecordCount: failed {0}]", ex.Message.ToString());
                throw ex;
            }
        }

        #region Abstract

        /// <summary>
        /// Subclasses supply dialect-specific SQL and the existence check for their database.
        /// </summary>
        protected abstract bool TableExists(string table);

        protected abstract string GetValidDuplicateQuery();

        protected abstract string GetFaxAttachmentQuery(string tableName, string lastId);

        protected abstract string GetFaxINQuery(long pagingSize, string lastId);

        protected abstract string GetFaxOutQuery(long pagingSize, string lastId);

        protected abstract string GetSMSInQuery(long pagingSize, string lastId);

        protected abstract string GetSMSOutQuery(long pagingSize, string lastId);

        public abstract bool InsertFax(BaseFax fax, IDbTransaction transcation);

        #endregion
        #region Support

        /// <summary>
        /// Will merge our InboundFaxValid items into 1 and return
        /// </summary>
        /// <param name="Items"></param>
        /// <returns></returns>
        private InboundFax Merge(List<InboundFax> Items)
        {
            // Builds a comma-joined list of every item's RoutedTo, in list order. For example,
            // "a", "b", "c" give "a,b,c".
            string COMMA = "";            
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                {
                    COMMA += ',';
                }
                COMMA += Items[i].RoutedTo;
            }
            // The first item of the run is kept as the merged fax; the other items contribute only
            // their RoutedTo values.
            var retVal = Items.First();
            // The joined list is capped at 4000 characters. Any longer value is cut to exactly
            // 4000 characters, which may split an entry.
            if (COMMA.Length >= 4000)
            {
                Logger.Instance.ErrorFormat("Fax {0} has more then 4000 charcters trancuating ...", retVal.OldID);
                COMMA = COMMA.Substring(0, 4000);
            }
            retVal.RoutedTo = COMMA;
            // Clearing the caller's list is part of the contract: GetValidDuplicateMetaData relies
            // on it to start each new group empty.
            Items.Clear();
            return retVal;
        }

        /// <summary>
        /// Gets the proper StatusCodeFax
        /// </summary>
        /// <param name="sResult"></param>
        /// <returns></returns>
        protected StatusCodeFax GetResultFax(string sResult)
        {
            // A missing status is treated as a failure.
            if (null == sResult)
            {
                return StatusCodeFax.Failure_Generic;
            }
            // The match ignores surrounding whitespace and letter case. Only the four listed words
            // count as success, and anything else is Failed.
            sResult = sResult.Trim();

            if (sResult.ToUpperInvariant().Equals("SUCCESS") || sResult.ToUpperInvariant().Equals("ERFOLGREICH")
                || sResult.ToUpperInvariant().Equals("COMPLETATO") || sResult.ToUpperInvariant().Equals("CORRECTOS"))
            {
                return StatusCodeFax.Success;
            }
            return StatusCodeFax.Failure_Generic;
        }

        /// <summary>
        /// Uses the same success words and rules as GetResultFax.
        /// </summary>
        protected StatusCodeSMS GetResultSMS(string sResult)
        {
            if (null == sResult)
            {
                return StatusCodeSMS.Failure_Generic;
            }
            sResult = sResult.Trim();

            if (sResult.ToUpperInvariant().Equals("SUCCESS") || sResult.ToUpperInvariant().Equals("ERFOLGREICH")
                || sResult.ToUpperInvariant().Equals("COMPLETATO") || sResult.ToUpperInvariant().Equals("CORRECTOS"))
            {
                return StatusCodeSMS.Success;
            }
            return StatusCodeSMS.Failure_Generic;
        }

        /// <summary>
        /// Classifies an attachment by substrings of its trimmed file name, with the checks applied
        /// in order. Null or unmatched names give the value -1.
        /// </summary>
        protected AttachmentType GetAttachmentType(string sFileName)
        {
            if (null == sFileName)
            {
                return ((AttachmentType)(-1));
            }
            sFileName = sFileName.Trim();
            // A ".fax" name, or a ".tif" name without ".tg4", is a fax result. So ImageTiff is
            // returned only when a name contains both ".tif" and ".tg4".
            if ((sFileName.IndexOf(".fax") != -1) || ((sFileName.IndexOf(".tif") != -1)
                && (sFileName.IndexOf(".tg4") == -1)))
            {
                return AttachmentType.TIF3;
            }
            if (sFileName.IndexOf(".tif") != -1)
            {
                return AttachmentType.TIF4;
            }
            if (sFileName.IndexOf(".pdf") != -1)
            {
                return AttachmentType.PDF;
            }
            if (sFileName.IndexOf(".txt") != -1)
            {
                return AttachmentType.TXT;
            }
            return ((AttachmentType)(-1));
        }

        /// <summary>
        /// Parse the SMS from the DataReader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="tableType"></param>
        /// <returns></returns>
        protected BaseSMS ParseSMSfromDataReader(IDataReader reader, EnumSourceTables tableType)
        {
            BaseSMS item;
            if (tableType == EnumSourceTables.SmsIn)
            {
                item = new InboundSMS();
            }
            else
            {
                item = new OutboundSMS();
            }

            // Each parsed record gets a fresh Guid, while the table's id is kept as OldID.
            item.ID = Guid.NewGuid();
            item.OldID = reader.GetDBValue<double>("id");
            item.HostName = reader.GetDBValue<String>("host");
            item.MessageText = reader.GetDBValue<String>("message_text");
            item.ProcessedDate = reader.GetDBValue<DateTime>("date");
            item.TotalCharacters = reader.GetDBValue<int>("total_characters");
            item.TotalMessages = reader.GetDBValue<int>("total_messages");
            item.StatusCode = this.GetResultSMS(reader.GetDBValue<String>("status"));
            item.Sender = reader.GetDBValue<String>("sender");
            item.Recipient = reader.GetDBValue<String>("recipients");
            item.JobID = -1;

            // These defaults remain if phone parsing throws: null for the string and 0 for the
            // numbers.
            string sCountryCode = null;
            int nAreaCode = 0;
            int nRegionCode = 0;

            //Do Input-Specific calls
            if (item is InboundSMS)
            {
                var sms = item as InboundSMS;
                try
                {
                    // A number that cannot be parsed is logged at info level and does not fail the
                    // record.
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.Sender.Trim().Trim(), out sCountryCode, out nAreaCode, out nRegionCode);
                }
                catch (Exception ex)
                {
                    Logger.Instance.InfoFormat("LegacyBase::GetSMSRecords({0}): {1}", item.OldID, ex.Message);
                }
                sms.SenderAreaCode = nAreaCode;
                sms.SenderRegionCode = sCountryCode;
                sms.SenderCountryCode = nRegionCode;
            }
            else //Do Out-Specific calls
            {
                var sms = item as OutboundSMS;
                try
                {
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(item.Recipient.Trim().Trim(), out sCountryCode, out nAreaCode, out nRegionCode);
                }
                catch (Exception ex)
                {
                    Logger.Instance.InfoFormat("LegacyBase::GetSMSRecords({0}): {1}", item.OldID, ex.Message);
                }
                sms.RecipientRegionCode = sCountryCode;
                sms.RecipientCountryCode = nRegionCode;
                sms.RecipientAreaCode = nAreaCode;
            }

            // Clean runs last, after every field has been set.
            item.Clean();

            return item;
        }

        /// <summary>
        /// Parses the DataReader to create the correct fax type 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="tableType"></param>
        /// <returns></returns>
        protected BaseFax ParseFaxFromDataReader(IDataReader reader, EnumSourceTables tableType)
        {
            BaseFax item;
            if (tableType == EnumSourceTables.FaxIn)
            {
                item = new InboundFax();
            }
            else
            {
                item = new OutboundFax();
            }

            // Each parsed fax gets a fresh Guid; the source id is kept as OldID.
            item.ID = Guid.NewGuid();
            item.ProcessedDate = reader.GetDBValue<DateTime>("date");
            item.StatusCode = GetResultFax(reader.GetDBValue<String>("result"));
            item.OldID = reader.GetDBValue<double>("id");
            item.HostName = reader.GetDBValue<String>("host");
            item.Line = reader.GetDBValue<int>("line");
            item.PagesTransferred = reader.GetDBValue<int>("pages_transferred");
            item.AttachmentsCount = reader.GetDBValue<int>("attach_count");
            item.CallDuration = reader.GetDBValue<int>("call_duration");
            // The info column is read guarded. If the read throws, Information becomes an empty
            // string instead of failing the whole row.
            try
            {
                item.Information = reader.GetDBValue<String>("info");
            }
            catch (Exception)
            {
                item.Information = "";
            }
            // -1 is stored for enum fields that have no value in these tables.
            item.LineType = ((LineType)(-1)); //DorneNix Type Field is not supported from these generations likely
            item.Resolution = ((Resolution)(-1)); //Unavailable from DorneNix Type Field is not supported from these generations likely
            item.FaxName = null; //Not supported by legacy
            item.JobID = -1; //Unavailable from DorneNix
            item.Speed = 0; //Not supported

            string sCountryCode = null;
            int nAreaCode = 0;
            int nRegionCode = 0;

            //Do Input-Specific calls
            if (item is InboundFax)
            {
                var fax = item as InboundFax;
                fax.CallerCSID = reader.GetDBValue<String>("remote_id");                                
                fax.Subject = reader.GetDBValue<String>("full_subject");
                fax.RoutedTo = reader.GetDBValue<String>("routed_to");
                fax.CalledDtmfDID = reader.GetDBValue<String>("dtmf_did");

                fax.RoutedOCRText = null; //Not support by DorneNix
                fax.CalledFaxNumber = null; //Not supported by DorneNix
                fax.CallerRegionCode = null;//Not supported by DorneNix
                fax.CallerCountryCode = 0;//Not supported by DorneNix
                fax.CallerAreaCode = 0;//Not supported by DorneNix
                // This overwrites the remote_id value read just above, so CallerCSID ends up null.
                fax.CallerCSID = null;//Not supported by DorneNix
                fax.RoutingMechanism = 0;//Not supported by DorneNix
            }
            else //Do Out-Specific calls
            {
                var fax = item as OutboundFax;

                fax.CalledCSID = reader.GetDBValue<String>("remote_id");
                fax.FullSubject = reader.GetDBValue<String>("full_subject");
                fax.Subject = reader.GetDBValue<String>("clean_subject");

                fax.BillingCode = reader.GetDBValue<String>("billing_code");
                fax.CallerEmail = reader.GetDBValue<String>("sender_email");
                fax.CallerName = reader.GetDBValue<String>("sender_name");
                fax.CalledName = reader.GetDBValue<String>("recipient_name");
                fax.CalledCompany = reader.GetDBValue<String>("recipient_company");
                fax.CalledNumber = reader.GetDBValue<String>("recipient_number");
                fax.TotalPages = reader.GetDBValue<int>("total_pages");
                try
                {
                    // A parse failure is logged and the called-number fields keep their defaults.
                    IL.PhoneNumberLib.PhoneLibWrapper.ProcessNumber(fax.CalledNumber.Trim(), out sCountryCode, out nAreaCode, out nRegionCode);
                }
                catch (Exception ex)
                {
                    Logger.Instance.InfoFormat("LegacyBase::GetFaxRecords({0}): {1}", item.OldID, ex.Message);
                }
                fax.CalledRegionCode = sCountryCode;
                fax.CalledAreaCode = nAreaCode;
                fax.CalledCountryCode = nRegionCode;
                fax.SubmissionType = ((SubmissionType)(-1));
                fax.SenderClip = null; //Not supported
                fax.Attempts = 0; //Not supported
                fax.FaxPages = 0; //Not Supported
            }

            item.Clean();

            return item;
        }

        /// <summary>
        /// Handles processing our legacy attachments
        /// </summary>
        /// <returns></returns>
        protected BaseFaxAttachment ParseAttachmentFromDataReader(BaseFax fax, IDataReader reader, EnumSourceTables tableType)
        {
            BaseFaxAttachment attachment = null;

            if (tableType == EnumSourceTables.FaxIn_Attachment)
            {
                attachment = new InboundFaxAttachment();
            }
            else
            {
                attachment = new OutboundFaxAttachment();
            }

            // The attachment takes the parent fax's new Guid, which links it to that fax. oldID
            // keeps the source row id.
            attachment.ID = fax.ID;
            attachment.oldID = reader.GetDBValue<double>("id");
            attachment.Filename = reader.GetDBValue<String>("filename");
            attachment.Size = (int)reader.GetDBValue<int>("attsize");
            // The attdata column is cast straight to a byte array.
            attachment.Data = (byte[])reader.GetDBValue<Object>("attdata");
            attachment.AttachmentType = this.GetAttachmentType(attachment.Filename);

            attachment.Clean();

            return attachment;
        }

        /// <summary>
        /// Will Validate our Schema to source tables
        /// </summary>
        /// <returns></returns>
        public bool ValidateSchema(EnumSourceTables tableType)
        {
            bool isValid = false;
            if(this.TableExists(TableMapping[tableType]) == false)
            {
                Logger.Instance.WarnFormat("ValidateSchema: [{0}] does not exist!!", TableMapping[tableType]);
                return isValid; //Store not valid!
            }

            var neededColumns = new List<string>();

            switch (tableType)
            {
                case EnumSourceTables.FaxIn_Attachment:
                case EnumSourceTables.FaxOut_Attachment:
                    {
                        neededColumns.Add("id");
                        neededColumns.Add("filename");
                        neededColumns.Add("attdata");
                        neededColumns.Add("attsize");
                        neededColumns.Add("attid");
                    }
                    break;
                case EnumSourceTables.FaxIn:
                    {
                        neededColumns.Add("date");
                        neededColumns.Add("routed_to");
                        neededColumns.Add("full_subject");
                        neededColumns.Add("clean_subject");

                        neededColumns.Add("remote_id");
                        neededColumns.Add("result");
                        neededColumns.Add("info");
                        neededColumns.Add("dtmf_did");

                        neededColumns.Add("call_duration");
                        neededColumns.Add("pages_transferred");
                        neededColumns.Add("line");
                        neededColumns.Add("attach_count");
                        neededColumns.Add("id");
                    }
                    break;
                case EnumSourceTables.FaxOut:
                    {
                        neededColumns.Add("date");
                        neededColumns.Add("sender_email");
                        neededColumns.Add("sender_name");
                        neededColumns.Add("recipient_name");
                        neededColumns.Add("recipient_company");
                        neededColumns.Add("recipient_number");
                        neededColumns.Add("full_subject");
                        neededColumns.Add("clean_subject");
                        neededColumns.Add("billing_code");

                        neededColumns.Add("remote_id");
                        neededColumns.Add("result");
                        neededColumns.Add("info");

                        neededColumns.Add("call_duration");
                        neededColumns.Add("total_pages");
                        neededColumns.Add("pages_transferred");
                        neededColumns.Add("line");
                        neededColumns.Add("attach_count");
                        neededColumns.Add("id");
                    }
                    break;
                case EnumSourceTables.SmsIn:
                case EnumSourceTables.SmsOut:
                    {
                        neededColumns.Add("date");
                        neededColumns.Add("sender");
                        neededColumns.Add("recipients");
                        neededColumns.Add("status");                        
                        neededColumns.Add("total_characters");
                        neededColumns.Add("total_messages");
                        neededColumns.Add("message_text");
                        neededColumns.Add("details");
                        neededColumns.Add("id");
                    }
                    break;
                default:
                    break;
            }

            // Column names must match the schema's ColumnName exactly, including case.
            if (ValidateTableSchema(TableMapping[tableType], neededColumns) == false)
            {
                Logger.Instance.WarnFormat("ValidateSchema: [{0}] failed to get table schema!!", TableMapping[tableType]);
                return isValid; //Store not valid!
            }

            isValid = true;
            return isValid;
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Returns false at the first required column that is absent from the table. An empty list
        /// returns true.
        /// </summary>
        private bool ValidateTableSchema(string tableName, List<String> mustColomns)
        {
            var result = true;
            var query = string.Format("SELECT * FROM {0}", tableName);
            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = query;
                    cmd.CommandType = CommandType.Text;

                    // SchemaOnly returns the column metadata without reading any data rows.
                    using (var reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        var schemaTable = reader.GetSchemaTable();

                        foreach (string mustCol in mustColomns)
                        {
                            var isFound = false;

                            foreach (DataRow dr in schemaTable.Rows)
                            {
                                var name = dr["ColumnName"] as string;

                                if (mustCol != name)
                                    continue;

                                isFound = true;
                                break;
                            }

                            if (isFound == false)
                            {
                                result = false;
                                Logger.Instance.WarnFormat("ValidateTableSchema: table {0} does not have column {1}", tableName, mustCol);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::ValidateTableSchema: {0}", ex.Message);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Helper to allow us to get a DataTable back from a SQL Select query
        /// </summary>
        /// <param name="sSQL"></param>
        /// <returns></returns>
        private System.Data.DataTable GetRequestedData(string sSQL)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            try
            {
                using (IDbCommand query = this.Connection.CreateCommand())
                {
                    query.CommandType = CommandType.Text;
                    query.CommandText = sSQL;

                    using (IDataReader reader = query.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("LegacyBase::GetRequestedData: {0}", ex.Message);
                throw ex;
            }
            return table;
        }

        /// <summary>
        /// Adds a named parameter with the given value to the command
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            cmd.Parameters.Add(parameter);
        }

        #endregion
    }
}
