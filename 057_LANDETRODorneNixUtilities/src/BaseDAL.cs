using System;
using System.Data;

namespace LANDETRO.DorneNix.Utilities
{
    /// <summary>
    /// Base of the data layers that work on one ADO.NET connection. A subclass creates its
    /// provider's connection in its override of InitConnection, which its own constructor calls,
    /// and then calls the base InitConnection, which opens it; the connection stays open until
    /// Dispose.
    /// </summary>
    public abstract class BaseDAL : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Does not create or open the connection: the subclass constructor calls InitConnection
        /// once its own fields are set.
        /// </summary>
        /// <param name="connectionString">The connection string of the store.</param>
        protected BaseDAL(string connectionString)
        {
            DatabaseConnection = new DatabaseConnection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The provider connection, set by the subclass in InitConnection.
        /// </summary>
        protected IDbConnection Connection { get; set; }

        /// <summary>
        /// The data source, user name and password the subclass read from its connection string.
        /// </summary>
        public DatabaseConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// The data source (server or database file) of the connection.
        /// </summary>
        protected string DataSource
        {
            get { return DatabaseConnection.DataSource; }
            set { DatabaseConnection.DataSource = value; }
        }

        /// <summary>
        /// The user name of the connection.
        /// </summary>
        protected string Username
        {
            get { return DatabaseConnection.Username; }
            set { DatabaseConnection.Username = value; }
        }

        /// <summary>
        /// The password of the connection.
        /// </summary>
        protected string Password
        {
            get { return DatabaseConnection.Password; }
            set { DatabaseConnection.Password = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the connection. Overrides create Connection first and call this last.
        /// </summary>
        /// <param name="connectionString">The connection string of the store.</param>
        protected virtual void InitConnection(string connectionString)
        {
            Connection.Open();
        }

        /// <summary>
        /// Adds a parameter whose type the provider infers from the value; null is sent as
        /// DBNull.
        /// </summary>
        /// <param name="command">The command to add the parameter to.</param>
        /// <param name="name">The parameter name, with the provider's prefix.</param>
        /// <param name="value">The value.</param>
        protected void AddCommandParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Adds a parameter of the given type; null is sent as DBNull.
        /// </summary>
        /// <param name="command">The command to add the parameter to.</param>
        /// <param name="name">The parameter name, with the provider's prefix.</param>
        /// <param name="type">The database type of the parameter.</param>
        /// <param name="value">The value.</param>
        protected void AddCommandParameter(IDbCommand command, string name, DbType type, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Checks the schema of the store. The base has no schema to check and returns false; the
        /// archive stores override it.
        /// </summary>
        public virtual bool ValidateSchema()
        {
            return false;
        }

        /// <summary>
        /// Creates the tables of the store. The base has no tables to create and returns false; the
        /// archive stores override it.
        /// </summary>
        public virtual bool CreateTables()
        {
            return false;
        }

        /// <summary>
        /// Closes and releases the connection.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
            {
                Connection.Dispose();
            }
        }

        #endregion
    }
}
