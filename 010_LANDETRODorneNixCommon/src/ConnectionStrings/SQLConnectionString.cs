using System;
using System.Data.SqlClient;

namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// SQL Server settings. The server address, database, user and password must all be non-null.
    /// </summary>
    public class SQLConnectionString : IConnectionString
    {
        private string _serverAddress;

        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Locked { get; set; }
        public int NextWarningSize { get; set; }

        public SQLConnectionString(string serverAddress, string database, string userName, string password)
        {
            if (database == null || userName == null || password == null)
            {
                throw new ArgumentException();
            }
            URI = serverAddress;
            Database = database;
            UserName = userName;
            Password = password;
        }

        public SQLConnectionString(string con)
        {
            if (!Parse(con))
            {
                throw new Exception("failed to pass connection string.");
            }
        }
        public override string ToString()
        {
            return ConnectionString;
        }
        public EnumDataStoreType DataStoreType
        {
            get { return EnumDataStoreType.MSSQL; }
        }
        public string ConnectionString
        {
            // Persist Security Info is always False, so the password is not exposed through the
            // opened connection's own connection string.
            get
            {
                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = URI;
                builder.InitialCatalog = Database;
                builder.PersistSecurityInfo = false;
                builder.UserID = UserName;
                builder.Password = Password;
                return builder.ConnectionString;
            }
        }

        public string URI
        {
            get { return _serverAddress; }
            set { if (value == null)
                {
                    throw new ArgumentException();
                }
                _serverAddress = value; }
        }

        /// <summary>
        /// Only data source, initial catalog, user ID and password are kept. Other keywords, such
        /// as integrated security, are dropped, so a Windows-auth string comes back with an empty
        /// user. Always returns true; bad input throws from SqlConnectionStringBuilder.
        /// </summary>
        public bool Parse(string connectionstring)
        {
            var sqlCon = new SqlConnectionStringBuilder(connectionstring);

            Password = sqlCon.Password;
            UserName = sqlCon.UserID;
            URI = sqlCon.DataSource;
            Database = sqlCon.InitialCatalog;
            return true;
        }
    }
}
