using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Other;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.Utilities.Extensions.DataExtensions;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections.DataStores
{
    /// <summary>
    /// Reads from and writes to the older SQL Server fm_* tables. Opening it changes the schema: it
    /// widens fm_faxin.routed_to.
    /// </summary>
    public sealed class SQLLegacyConnector : LegacyBase
    {
        /// <summary>
        /// True when fm_faxin has a host column. It decides which INSERT and duplicate-grouping
        /// column lists are used.
        /// </summary>
        private bool host_name = false;

        public SQLLegacyConnector(string connectionStr) : base(connectionStr)
        {
            InitConnection(connectionStr);
        }

        protected override void InitConnection(string connectionString)
        {
            try
            {
                // Appended without a leading separator, so the connection string passed in must
                // already end with ';'.
                connectionString += "MultipleActiveResultSets=True;";
                {
                    Connection = new SqlConnection(connectionString);
                    Connection.Open();
                    using (IDbCommand command = Connection.CreateCommand())
                    {
                        if (command == null)
                            throw new Exception("Invald check host name command");

                        command.CommandType = CommandType.Text;
                        // Returns 1 when the host column exists and 0 when it is absent; the check
                        // runs once per connector instance.
                        command.CommandText = "if COL_LENGTH('fm_faxin','host') IS NULL Begin select 0 END else select 1;";
                        host_name = Convert.ToBoolean(command.ExecuteScalar());
                        Logger.Instance.InfoForce(">> Database host name {0}", host_name);
                    }
                    // change routed_to to nvarchar(4000)
                    using (IDbCommand command = Connection.CreateCommand())
                    {
                        if (command == null)
                            throw new Exception("Invalid change routed_to size command");

                        command.CommandType = CommandType.Text;
                        command.CommandText = "ALTER TABLE fm_faxin ALTER COLUMN routed_to NVARCHAR(4000);";
                        // No timeout, because altering a column on a large fm_faxin table can take
                        // long.
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                        Logger.Instance.InfoForce(">> Changed routed_to to 4000");
                    }
                    // Closed here after the one-off checks, before the base class initialises the
                    // connection.
                    Connection.Close();
                    base.InitConnection(connectionString);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat("SQLLegacyConnector::InitConnection: failed to create connection [{0}]", ex.Message.ToString());
                throw ex;
            }
        }

        public override EnumDataStoreType GetUnderlyingStorageType { get { return EnumDataStoreType.MSSQL; } }


        protected override string GetValidDuplicateQuery()
        {
            // Selects faxes whose id is repeated with identical values in every listed column,
            // leaving out ids that have more than one attachment with attid 0. The host column
            // joins the grouping only when it exists.
            return "Select * from fm_faxin where id not in (SELECT id FROM fm_faxin_att WHERE attid = 0 GROUP BY id HAVING(COUNT(id) > 1)) and id in (Select id from fm_faxin where id not IN (Select id from [fm_faxin] group by id Having COUNT(id) = 1) group by " +
                "[attach_count],[call_duration] ,[clean_subject],[date],[dtmf_did],[full_subject],[id],[info],[line],[pages_transferred],[remote_id],[result]" +
                (host_name ? ",[host]" : "") +
                " having COUNT(id) > 1) ORDER BY id ASC;";
        }

        protected override string GetFaxAttachmentQuery(string tableName, string lastId)
        {
            // The id is placed into the SQL unquoted, so lastId must be numeric text.
            return string.Format("SELECT * FROM {0} WHERE id = {1} ORDER BY filename;", tableName, lastId);
        }

        protected override string GetFaxINQuery(long pagingSize, string lastId)
        {
            // Keyset paging: up to pagingSize rows with id greater than lastId, in ascending id
            // order. The id of the last row returned is the next lastId.
            return string.Format("SELECT TOP {0} * FROM fm_faxin WHERE id > {1} ORDER BY id ASC;", pagingSize, lastId);
        }

        protected override string GetFaxOutQuery(long pagingSize, string lastId)
        {
            return string.Format("SELECT TOP {0} * FROM fm_faxout WHERE id > {1} ORDER BY id ASC;", pagingSize, lastId);
        }

        protected override string GetSMSInQuery(long pagingSize, string lastId)
        {
            return string.Format("SELECT TOP {0} * FROM fm_smsin WHERE id > {1} ORDER BY id ASC;", pagingSize, lastId);
        }

        protected override string GetSMSOutQuery(long pagingSize, string lastId)
        {
            return string.Format("SELECT TOP {0} * FROM fm_smsout WHERE id > {1} ORDER BY id ASC;", pagingSize, lastId);
        }

        string InsertFaxInQuery_HostName()
        {
            return @"INSERT INTO fm_faxin
           ([attach_count]
           ,[call_duration]
           ,[clean_subject]
           ,[date]
           ,[dtmf_did]
           ,[full_subject]
           ,[id]
           ,[info]
           ,[line]
           ,[pages_transferred]
           ,[remote_id]
           ,[result]
           ,[routed_to]
           ,[host])
     VALUES
           (@attach_count 
           ,@call_duration
           ,@clean_subject
           ,@date
           ,@dtmf_did
           ,@full_subject
           ,@id
           ,@info
           ,@line
           ,@pages_transferred
           ,@remote_id
           ,@result
           ,@routed_to
           ,@host);";
        }

        string InsertFaxInQuery_NoHostName()
        {
            return @"INSERT INTO fm_faxin
           ([attach_count]
           ,[call_duration]
           ,[clean_subject]
           ,[date]
           ,[dtmf_did]
           ,[full_subject]
           ,[id]
           ,[info]
           ,[line]
           ,[pages_transferred]
           ,[remote_id]
           ,[result]
           ,[routed_to])
     VALUES
           (@attach_count 
           ,@call_duration
           ,@clean_subject
           ,@date
           ,@dtmf_did
           ,@full_subject
           ,@id
           ,@info
           ,@line
           ,@pages_transferred
           ,@remote_id
           ,@result
           ,@routed_to);";
        }

        /// <summary>
        /// Always reports the table as present; no database lookup is made.
        /// </summary>
        protected override bool TableExists(string table)
        {
            return true;
        }

        /// <summary>
        /// The transaction is supplied by the caller. Any failure is logged and rethrown, so a
        /// normal return always means the row was inserted.
        /// </summary>
        public override bool InsertFax(BaseFax fax, IDbTransaction transcation)
        {
            if (fax == null)
            {
                Logger.Instance.Error("SQLLegacyConnector::InsertFax: invalid arguments.");
                throw new System.ArgumentException();
            }

            bool bRes = false;
            using (IDbCommand command = CreateInsertFaxCommand(fax))
            {
                command.Transaction = transcation;
                try
                {
                    command.ExecuteNonQuery();
                    bRes = true;
                }
                catch (Exception )
                {
                    Logger.Instance.ErrorFormat("SQLLegacyConnector::InsertFax: Execute() exception. [Dump: {0}] [command: [{1}]",fax.Dump(), command.CommandText);
                    throw;
                }
                if (!bRes)
                {
                    Logger.Instance.ErrorFormat("SQLLegacyConnector::InsertFax: failed to insert fax 'Execute' returned false. [{0}] [command: [{1}]", 
                        fax.Dump(), command.ToString());
                }
            }
            return true;
        }
        /// <summary>
        /// Only InboundFax is supported; any other fax type throws NotSupportedException. The
        /// caller owns and must dispose the command that is returned.
        /// </summary>
        public IDbCommand CreateInsertFaxCommand(BaseFax fax)
        {
            IDbCommand command = this.Connection.CreateCommand();
            if (command == null)
            {
                Logger.Instance.ErrorFormat("SQLLegacyConnector::InsertFaxCommand: failed to create to create command.");
                throw new System.Exception("Insert command is invalid");
            }
            command.CommandType = System.Data.CommandType.Text;

            if (fax is InboundFax)
            {
                InboundFax fl = fax as InboundFax;
                if (host_name)
                {
                    command.CommandText = InsertFaxInQuery_HostName();
                    AddCommandParameter(command, "@host", DbType.String, fl.HostName);
                }
                else
                    command.CommandText = InsertFaxInQuery_NoHostName();

                // The id is written from OldID as a double, to match the old numeric id column.
                AddCommandParameter(command, "@id", DbType.Double, fl.OldID);
                AddCommandParameter(command, "@attach_count", DbType.Int64, fl.AttachmentsCount);
                AddCommandParameter(command, "@call_duration", DbType.Int64, fl.CallDuration);
                AddCommandParameter(command, "@clean_subject", DbType.String, fl.Subject);
                AddCommandParameter(command, "@date", DbType.DateTime, fl.ProcessedDate);
                AddCommandParameter(command, "@dtmf_did", DbType.String, fl.CalledDtmfDID);
                AddCommandParameter(command, "@full_subject", DbType.String, fl.Subject);
                AddCommandParameter(command, "@line", DbType.Int64, fl.Line);
                AddCommandParameter(command, "@pages_transferred", DbType.Int64, fl.PagesTransferred);
                AddCommandParameter(command, "@remote_id", DbType.String, fl.CallerCSID);
                // Any status other than Success is written as "FAILURE".
                AddCommandParameter(command, "@result", DbType.String, fl.StatusCode == StatusCodeFax.Success ? "SUCCESS" : "FAILURE");
                AddCommandParameter(command, "@routed_to", DbType.String, fl.RoutedTo);
                AddCommandParameter(command, "@info", DbType.String, fl.Information);
            }
            else
            {
                throw new System.NotSupportedException(); 
            }
            return command;
        }


        #region

        /// <summary>
        /// False: rows are inserted one at a time. All other insert overloads throw
        /// NotImplementedException.
        /// </summary>
        public bool SupportBulkInserts
        {
            get { return false; }
        }

        public bool InsertFaxAttachment(IList<BaseFaxAttachment> attachments)
        {
            throw new NotImplementedException();
        }

        public bool InsertSMS(BaseSMS sms)
        {
            throw new NotImplementedException();
        }

        public bool InsertSMS(IList<BaseSMS> smsList)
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

        public  bool InsertFaxAttachment(BaseFaxAttachment attachment)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
