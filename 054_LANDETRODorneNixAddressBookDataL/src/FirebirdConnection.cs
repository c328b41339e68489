using LANDETRO.Common.Logging;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.DorneNix.Utilities.Extensions;
using LANDETRO.DorneNix.AddressBook.DataLayer;

namespace LANDETRO.DorneNix.AddressBook.DataLayer
{
    /// <summary>
    /// Firebird-backed data layer; all address book SQL is inherited from BaseConnection.
    /// </summary>
    public sealed class FirebirdConnection : BaseConnection
    {
        #region Constructors
        public FirebirdConnection(string connectionString)
            : base(connectionString)
        {
            // Creates the FbConnection only after the base constructor has run, so Connection is
            // unset during base construction.
            InitConnection(connectionString);
        }
        #endregion

        #region Protected Methods
        protected override void InitConnection(string connectionString)
        {
            Connection = new FbConnection(connectionString);

            // Credentials are read back from the connection string so the base layer can expose
            // them separately.
            FbConnectionStringBuilder builder = new FbConnectionStringBuilder(Connection.ConnectionString);
            Username = builder.UserID;
            Password = builder.Password;

            _log.Info("Initialized FireBird connection");
            // Calls the base implementation last so that Connection and the credentials are
            // already set when it runs.
            base.InitConnection(connectionString);
        }
        #endregion
    }
}
