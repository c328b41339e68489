using System;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using System.Data.SqlClient;
using System.Data;
using LANDETRO.Common.Logging;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.Common;

namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// SQL Server archive. Data and fax images share one lazily opened connection.
    /// </summary>
    class MSSQLArchiveConnection : BaseArchiveConnection,IArchiveConnection
    {
        private String m_connectionstring;
        private SqlConnection m_connection = null;

        public MSSQLArchiveConnection(string ConnectionString)
        {
            m_connectionstring = ConnectionString;
        }

        public bool CloseConnection()
        {
            if (m_connection != null)
            {
                m_connection.Close();
            }
            _log.Info("MSSQLArchive: Connection Closed");
            return true;
        }

        protected override DbConnection Connection
        {
            get 
            {
                try
                {
                    if (m_connection == null)
                    {
                        // Passing the string through the builder validates its keywords, so a
                        // malformed string fails here on first use.
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(m_connectionstring);
                        m_connection = new SqlConnection();
                        m_connection.ConnectionString = builder.ConnectionString;
                    }

                    // A closed connection is reopened on the next access, so CloseConnection does
                    // not end the object's use.
                    if (m_connection.State != ConnectionState.Open)
                    {
                        m_connection.Open();
                        _log.Info("MSSQLArchive: Archive Connection Opened");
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
                return this.Connection;
            }
        }
        protected override string getProviderDateFormat(DateTime time)
        {
            // The "/" in the custom format is replaced by the current culture's date separator.
            // For example, 5 March 2024 becomes '03/05/24' under a "/" culture.
            return @"'" + time.ToString("MM/dd/yy") + "'";
        }

        protected override string AsCloseParenthesis
        {
            get { return @"]"; }
        }

        /// <summary>
        /// SQL Server accepts bracketed identifiers just like Access.
        /// </summary>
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
