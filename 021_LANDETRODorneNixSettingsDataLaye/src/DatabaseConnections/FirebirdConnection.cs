using FirebirdSql.Data.FirebirdClient;
using System.Data;

namespace LANDETRO.DorneNix.Settings.DataLayer.DatabaseConnections
{
    /// <summary>
    /// Firebird-backed connection; the base class drives setup and command execution through the
    /// overrides below.
    /// </summary>
    internal sealed class FirebirdConnection : BaseConnection, IReportOptionsData
    {
        public FirebirdConnection(string connectionString)
            : base(connectionString)
        {
            InitConnection(connectionString);
        }

        protected override void InitConnection(string connectionString)
        {
            // The FbConnection must exist before the builder reads its ConnectionString, so this
            // order is required.
            Connection = new FbConnection(connectionString);


            FbConnectionStringBuilder connectionStringBuilder = new FbConnectionStringBuilder(Connection.ConnectionString);

            Username = connectionStringBuilder.UserID;
            Password = connectionStringBuilder.Password;

            _log.Info("Initialized FireBird connection");
            base.InitConnection(connectionString);
        }

        /// <summary>
        /// Returns an empty prefix for parameter names on this connection.
        /// </summary>
        protected override string GetParameterPrefix()
        {
            return string.Empty;
        }

        /// <summary>
        /// Reports success whenever ExecuteNonQuery returns, whatever the affected row count; a
        /// failure surfaces as an exception.
        /// </summary>
        protected override bool Execute(IDbCommand command)
        {
            command.ExecuteNonQuery();
            return true;
        }
    }
}
