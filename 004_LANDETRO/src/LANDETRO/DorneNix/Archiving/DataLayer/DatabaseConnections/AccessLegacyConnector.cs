using LANDETRO.DorneNix.Archiving.DataLayer.Common;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
    public sealed class AccessLegacyConnector : LegacyBase
    {
        public AccessLegacyConnector(string connectionString)
            : base(connectionString)
        {
            this.InitConnection(connectionString);
        }

        protected override void InitConnection(string connectionString)
        {
            try
            {
                // The OleDb connection is assigned before the base initialisation runs.
                base.Connection = new System.Data.OleDb.OleDbConnection(connectionString);
                base.InitConnection(connectionString);
            }
            catch (System.Exception ex)
            {
                LANDETRO.DorneNix.Archiving.DataLayer.Other.Logger.Instance.ErrorFormat("AccessLegacyConnector::InitConnection: failed to create connection [{0}]", new object[] { ex.Message.ToString() });
                // The message is logged first, then the exception is thrown again to the caller.
                throw ex;
            }
        }
        public override LANDETRO.DorneNix.Common.EnumDataStoreType GetUnderlyingStorageType
        {
            get
            {
                return LANDETRO.DorneNix.Common.EnumDataStoreType.MSAccess;
            }
        }
        protected override string GetValidDuplicateQuery()
        {
            // Picks fm_faxin rows whose id occurs more than once and whose copies match on every
            // listed column. It leaves out any id that has more than one attachment row with attid
            // 0. Results are ordered by id.
            return "Select * from fm_faxin where id not in (SELECT id FROM fm_faxin_att WHERE attid = 0 GROUP BY id HAVING(COUNT(id) > 1)) and id in (Select id from fm_faxin where id not IN (Select id from [fm_faxin] group by id Having COUNT(id) = 1) group by [attach_count],[call_duration] ,[clean_subject],[date],[dtmf_did],[full_subject],[id],[info],[line],[pages_transferred],[remote_id],[result] having COUNT(id) > 1) ORDER BY id ASC;";
        }
        protected override string GetFaxAttachmentQuery(string tableName, string ID)
        {
            System.Text.StringBuilder qryFaxAttachment = new System.Text.StringBuilder(100);
            qryFaxAttachment.Append("SELECT * FROM ");
            qryFaxAttachment.Append(tableName);
            qryFaxAttachment.Append(" WHERE id = ");
            qryFaxAttachment.Append(ID);
            // Ordering by filename keeps the attachment order the same on every load.
            qryFaxAttachment.Append(" ORDER BY filename;");

            return qryFaxAttachment.ToString();

        }
        /// <summary>
        /// Keyset paging: each call returns up to pagingSize rows with id greater than lastId. The
        /// caller passes the highest id of the previous page, and lastId is inserted as a literal,
        /// so it must be numeric text. For example, with pagingSize 500 and lastId "1200", the next
        /// page starts at the first id above 1200.
        /// </summary>
        protected override string GetFaxINQuery(long pagingSize, string lastId)
        {
            System.Text.StringBuilder qry = new System.Text.StringBuilder(100);
            qry.Append("SELECT TOP ");
            qry.Append(pagingSize);
            qry.Append(" * FROM fm_faxin");
            qry.Append(" WHERE id >");
            qry.Append(lastId);
            qry.Append(" ORDER BY id ASC;");
            return qry.ToString();
        }
        protected override string GetFaxOutQuery(long pagingSize, string lastId)
        {
            System.Text.StringBuilder qry = new System.Text.StringBuilder(100);
            qry.Append("SELECT TOP ");
            qry.Append(pagingSize);
            qry.Append(" * FROM fm_faxout");
            qry.Append(" WHERE id >");
            qry.Append(lastId);
            qry.Append(" ORDER BY id ASC;");
            return qry.ToString();
        }
        protected override string GetSMSInQuery(long pagingSize, string lastId)
        {
            System.Text.StringBuilder qry = new System.Text.StringBuilder(100);
            qry.Append("SELECT TOP ");
            qry.Append(pagingSize);
            qry.Append(" * FROM fm_smsin");
            qry.Append(" WHERE id >");
            qry.Append(lastId);
            qry.Append(" ORDER BY id ASC;");
            return qry.ToString();
        }
        protected override string GetSMSOutQuery(long pagingSize, string lastId)
        {
            System.Text.StringBuilder qry = new System.Text.StringBuilder(100);
            qry.Append("SELECT TOP ");
            qry.Append(pagingSize);
            qry.Append(" * FROM fm_smsout");
            qry.Append(" WHERE id >");
            qry.Append(lastId);
            qry.Append(" ORDER BY id ASC;");
            return qry.ToString();
        }

        /// <summary>
        /// Writes an inbound fax back into fm_faxin inside the caller's transaction (OleDb takes
        /// its parameters by position). Other fax types are not kept in this store.
        /// </summary>
        public override bool InsertFax(BaseFax fax, System.Data.IDbTransaction transcation)
        {
            InboundFax fl = fax as InboundFax;
            if (fl == null)
            {
                throw new System.NotSupportedException();
            }
            using (System.Data.IDbCommand command = this.Connection.CreateCommand())
            {
                command.Transaction = transcation;
                command.CommandText = "INSERT INTO fm_faxin ([id],[attach_count],[call_duration],[clean_subject],[date],[dtmf_did],[full_subject],[info],[line],[pages_transferred],[remote_id],[result],[routed_to]) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?);";
                AddCommandParameter(command, "id", System.Data.DbType.Double, fl.OldID);
                AddCommandParameter(command, "attach_count", System.Data.DbType.Int64, fl.AttachmentsCount);
                AddCommandParameter(command, "call_duration", System.Data.DbType.Int64, fl.CallDuration);
                AddCommandParameter(command, "clean_subject", System.Data.DbType.String, fl.Subject);
                AddCommandParameter(command, "date", System.Data.DbType.DateTime, fl.ProcessedDate);
                AddCommandParameter(command, "dtmf_did", System.Data.DbType.String, fl.CalledDtmfDID);
                AddCommandParameter(command, "full_subject", System.Data.DbType.String, fl.Subject);
                AddCommandParameter(command, "info", System.Data.DbType.String, fl.Information);
                AddCommandParameter(command, "line", System.Data.DbType.Int64, fl.Line);
                AddCommandParameter(command, "pages_transferred", System.Data.DbType.Int64, fl.PagesTransferred);
                AddCommandParameter(command, "remote_id", System.Data.DbType.String, fl.CallerCSID);
                AddCommandParameter(command, "result", System.Data.DbType.String, fl.StatusCode == StatusCodeFax.Success ? "SUCCESS" : "FAILURE");
                AddCommandParameter(command, "routed_to", System.Data.DbType.String, fl.RoutedTo);
                command.ExecuteNonQuery();
            }
            return true;
        }

        protected override bool TableExists(string table)
        {
            bool tableExist = false;
            System.Data.OleDb.OleDbConnection accessConn = this.Connection as System.Data.OleDb.OleDbConnection;
            if (accessConn != null)
            {
                // The restriction order is catalog, schema, table name, type. "TABLE" limits the
                // match to user tables, so views and system tables do not count.
                tableExist = accessConn.GetSchema("Tables", new[] { null, null, table, "TABLE" }).Rows.Count > 0;

            }
            else
            {
                // GetSchema is only reached through an OleDbConnection, so any other connection
                // type is rejected here.
                throw new System.Exception("AccessLegacyConnector::TableExists: expecting connection to be OleDbConnection.");
            }
            return tableExist;
        }
    }
}
