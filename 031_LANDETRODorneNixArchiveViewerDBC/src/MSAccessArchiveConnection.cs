using System;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using System.Data;
using LANDETRO.Common.Logging;
using System.Data.OleDb;
using System.Data.Common;

namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// Archive access through the Jet OLE DB provider. Both archive data and fax images come from
    /// the same file.
    /// </summary>
    class MSAccessArchiveConnection : BaseArchiveConnection, IArchiveConnection
    {

        private OleDbConnection m_connection = null;
        private string m_dbpath;

        public MSAccessArchiveConnection(string dbpath)
        {
            m_dbpath = dbpath;
        }

        public bool CloseConnection()
        {
            if (m_connection != null)
            {
                m_connection.Close();
            }
            _log.Info("MSAccessArchive: Connection Closed");
            return true;
        }

        /// <summary>
        /// Opens the connection lazily and reopens it after CloseConnection, so every access
        /// returns an open connection.
        /// </summary>
        protected override DbConnection Connection
        {
            get
            {
                try
                {
                    if (m_connection == null)
                    {
                        string connectionString = @"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + m_dbpath;
                        m_connection = new OleDbConnection(connectionString);
                    }
                    if (m_connection.State != ConnectionState.Open)
                    {
                        m_connection.Open();
                        _log.Info("MSAccessArchive: Archive Connection Opened");
                    }
                    return m_connection;
                }
                catch (Exception ex)
                {
                    _log.Info(string.Format("MSAccessArchive: Database Connection Opening failed with: {0}", ex.Message));
                    throw ex;
                }
            }
        }
        protected override DbConnection ArchiveFaxImagesConnection
        {
            get 
            {
                // Access keeps fax images in the same database, so the main connection is shared.
                return this.Connection;
            }
        }
        protected override string getProviderDateFormat(DateTime time)
        {
            // ToShortDateString follows the current culture, and DateValue parses the string in
            // the same way.
            return @"DateValue(""" + time.ToShortDateString() + @""")";
        }

        /// <summary>
        /// Access quotes identifiers with square brackets; the base class wraps column aliases with
        /// these.
        /// </summary>
        protected override string AsCloseParenthesis
        {
            get { return @"]"; }
        }

        protected override string AsOpenParenthesis
        {
            get { return @"["; }
        }

        protected override string TrimFunction
        {
            get { return @"RTRIM"; }
        }
    }
}
