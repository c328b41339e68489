using System;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using System.Data;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.Common.Logging;
using System.Data.Common;

namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// Firebird archive using two separate databases: archive rows come from the archive
    /// connection, and fax images from the reporting connection.
    /// </summary>
    class FirebirdArchiveConnection : BaseArchiveConnection, IArchiveConnection
    {
        private String m_rulconnectionstring;
        private String m_archiveconnectionstring;
        private FbConnection m_archiveconnection = null;
        private FbConnection m_archiveFaxImagesconnection = null;

        public FirebirdArchiveConnection(string rulconnectionstring,string archiveconnectionstring)
        {
            m_rulconnectionstring = rulconnectionstring;
            m_archiveconnectionstring = archiveconnectionstring;
        }

        /// <summary>
        /// Closes both connections. Either one reopens lazily on its next use.
        /// </summary>
        public bool CloseConnection()
        {
            if (m_archiveconnection != null)
            {
                m_archiveconnection.Close();
            }
            if (m_archiveFaxImagesconnection != null)
            {
                m_archiveFaxImagesconnection.Close();
            }
            _log.Info("FirebirdArchiveConnection: Connection Closed");
            return true;
        }

        /// <summary>
        /// Unlike the other providers, open failures are not logged here and reach the caller
        /// directly.
        /// </summary>
        protected override DbConnection Connection
        {
            get
            {
                if (m_archiveconnection == null)
                {
                    m_archiveconnection = new FbConnection(m_archiveconnectionstring);
                }
                if (m_archiveconnection.State != ConnectionState.Open)
                {
                    m_archiveconnection.Open();
                }
                return m_archiveconnection;
            }
        }

        protected override DbConnection ArchiveFaxImagesConnection
        {
            get
            {
                if (m_archiveFaxImagesconnection == null)
                {
                    // Built from the reporting connection string, not the archive one, because the
                    // images live in that database.
                    m_archiveFaxImagesconnection = new FbConnection(m_rulconnectionstring);
                }
                if (m_archiveFaxImagesconnection.State != ConnectionState.Open)
                {
                    m_archiveFaxImagesconnection.Open();
                }
                return m_archiveFaxImagesconnection;
            }
        }

        protected override string getProviderDateFormat(DateTime time)
        {
            // Same culture-dependent separator rule as the SQL Server format, giving '03/05/24'
            // for 5 March 2024 under a "/" culture.
            return @"'" + time.ToString("MM/dd/yy") + "'";
        }

        protected override string AsCloseParenthesis
        {
            // Firebird quotes identifiers with double quotes, which also makes the quoted names
            // case-sensitive.
            get { return @"""";  }
        }

        protected override string AsOpenParenthesis
        {
            get { return @""""; }
        }

        protected override string TrimFunction
        {
            // Firebird has TRIM rather than the RTRIM used by the other providers.
            get { return @"TRIM"; }
        }
    }
}
