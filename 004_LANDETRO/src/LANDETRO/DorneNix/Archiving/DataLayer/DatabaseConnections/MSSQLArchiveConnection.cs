using LANDETRO.DorneNix.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

//SQL client connection to MSSQL
using System.Data.SqlClient;

using LANDETRO.DorneNix.Utilities;
using System.Data;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using LANDETRO.DorneNix.Archiving.DataLayer.Exceptions;

using LANDETRO.DorneNix.Archiving.DataLayer.Other;

namespace LANDETRO.DorneNix.Archiving.DataLayer.DatabaseConnections
{
  /// <summary>
  /// SQL Server implementation of the archive connection; queries use "@" parameters and TOP-based
  /// keyset paging on ID.
  /// </summary>
  internal sealed class MSSQLArchiveConnection : BaseArchiveConnection
  {
    #region constructor and destructor, Initialization

    public MSSQLArchiveConnection(string connectionString)
      : base(connectionString)
    {
      InitConnection(connectionString);
    }

    #endregion

    #region Properties
    public override EnumDataStoreType GetUnderlyingStorageType
    {
      get
      {
        return EnumDataStoreType.MSSQL;
      }
    }


    #endregion

    #region private and protected methods
    /// <summary>
    /// Splits the connection string so DataSource, Username and Password are available without
    /// reparsing; an invalid string throws from the SqlConnection constructor and is logged then
    /// rethrown.
    /// </summary>
    protected override void InitConnection(string connectionString)
    {
      try
      {
        Connection = new SqlConnection(connectionString);
        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Connection.ConnectionString);
        DataSource = builder.DataSource;
        Username = builder.UserID;
        Password = builder.Password;
        base.InitConnection(connectionString);

      }
      catch (Exception ex)
      {
        Logger.Instance.ErrorFormat("MSSQLArchiveConnection::InitConnection: failed to create connection [{0}]", ex.Message.ToString());
        throw ex;
      }
    }

    /// <summary>
    /// Error 2627 is a unique key violation; it is turned into ItemSignatureFoundException so
    /// callers can treat a duplicate fax or attachment as already archived instead of as a failure.
    /// </summary>
    protected override bool Execute(IDbCommand command)
    {
      try
      {
        command.ExecuteNonQuery();

      }
      catch (SqlException ex)
      {
        //2627 if the attachments already exist.
        if (ex.Number != 2627)
        {
          Logger.Instance.ErrorFormat("MSSQLArchiveConnection::Execute::SqlException: {0} ", ex.Number);
          throw ex;
        }
        else
        {
          Logger.Instance.ErrorFormat("MSSQLArchiveConnection::Execute::SqlException: key already exists. [{0}]", ex.Message);
          throw new ItemSignatureFoundException("Key already Exists");
        }
      }
      return true;
    }

    /// <summary>
    /// SQL Server named parameters use the "@" prefix; the base class builds parameter names with
    /// this.
    /// </summary>
    protected override string GetParameterPrefix()
    {
      return "@";
    }

    /// <summary>
    /// Runs an embedded .sql resource batch by batch. The schema version argument is not read here.
    /// Any type other than Verify or Create returns false without touching the database.
    /// </summary>
    protected bool ExecuteScript(EnumScriptExecutionType scripttype, int currentSchemaVersion)
    {
      bool retValue = false;
      string executionScript = "";
      Stream verifyScriptStream = null;

      string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
      if (scripttype == EnumScriptExecutionType.Verify)
      {
        verifyScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.MSSQL_archiving_check.sql");
      }
      else if (scripttype == EnumScriptExecutionType.Create)
      {
        verifyScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.MSSQL_archiving_create.sql");
      }
      else
      {
        return false;
      }

      // A missing resource name leaves the stream null and the reader constructor throws here.
      StreamReader streamReader = new StreamReader(verifyScriptStream);

      executionScript = streamReader.ReadToEnd();

      // GO is a client-side batch separator that the server rejects, so the script is split on
      // lines holding only GO, matched case-insensitively.
      IEnumerable<string> lines = Regex.Split(executionScript, "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

      try
      {
        foreach (string line in lines)
        {
          // Splitting leaves empty or whitespace-only pieces, such as before a leading GO; sending
          // them would fail, so they are skipped.
          if (line.Trim() != "") // Because the regex seems to generate first item empty in my case
          {
            using (SqlCommand setProperties = new SqlCommand(line, (SqlConnection)Connection))
            {
              setProperties.ExecuteNonQuery();
            }
          }
        }
        retValue = true;
      }
      catch (Exception)
      {
        throw;
      }

      return retValue;
    }

    /// <summary>
    /// Returns true only when every batch of the check script ran; a failing batch throws rather
    /// than returning false.
    /// </summary>
    public override bool ValidateSchema()
    {
      bool retValue = false;
      retValue = ExecuteScript(EnumScriptExecutionType.Verify, 0);
      return retValue;
    }

    public override bool CreateTables()
    {
      bool retValue = false;
      retValue = ExecuteScript(EnumScriptExecutionType.Create, 0);
      return retValue;
    }

    /// <summary>
    /// Creates the database named by the connection string's Initial Catalog, connecting through
    /// master because the target does not exist yet, then runs the create script inside it.
    /// </summary>
    public static bool CreateDatabase(string ConnectionString)
    {
      bool retValue = false;

      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
      builder.InitialCatalog = "master";
      // BeginExecuteNonQuery requires asynchronous processing to be enabled on the connection
      // string.
      builder.AsynchronousProcessing = true;

      SqlConnectionStringBuilder newBuilder = new SqlConnectionStringBuilder(ConnectionString);

      try
      {
        using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
        {
          if (connection == null)
          {
            return false;
          }
          connection.Open();
          // A closing bracket is doubled inside a bracketed identifier, so a catalog named a]b
          // becomes [a]]b].
          string sql = "CREATE DATABASE [" + newBuilder.InitialCatalog.Replace("]", "]]") + "]";
          SqlCommand command = new SqlCommand(sql, connection);
          IAsyncResult result = null;
          using (command)
          {
            result = command.BeginExecuteNonQuery();
            // Polls once a second until CREATE DATABASE finishes; EndExecuteNonQuery then surfaces
            // any server error.
            while (!result.IsCompleted)
            {
              System.Threading.Thread.Sleep(1000);
            }
            command.EndExecuteNonQuery(result);
            retValue = true;
          }
          string executionScript = "";
          Stream verifyScriptStream = null;

          string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

          verifyScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LANDETRO.DorneNix.Archiving.DataLayer.Scripts.MSSQL_archiving_create.sql");

          StreamReader streamReader = new StreamReader(verifyScriptStream);
          using (streamReader)
          {

            // The USE line joins the first script batch, so every later batch runs against the new
            // database instead of master.
            executionScript  = "USE [" + newBuilder.InitialCatalog.Replace("]", "]]") + "]";
            executionScript += streamReader.ReadToEnd();

            IEnumerable<string> lines = Regex.Split(executionScript, "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            foreach (string line in lines)
            {
              if (line.Trim() != "") // Because the regex seems to generate first item empty in my case
              {
                using (SqlCommand setProperties = new SqlCommand(line, connection))
                {
                  setProperties.ExecuteNonQuery();
                }
              }
            }
            retValue = true;

          }

        }

      }
      catch (Exception)
      {
        throw;
      }

      return retValue;
    }

    /// <summary>
    /// Returns the size of the database's files in whole MB (file sizes are counted in 8 KB pages).
    /// </summary>
    public override int GetDBSize()
    {
      using (IDbCommand command = Connection.CreateCommand())
      {
        command.CommandText = "SELECT SUM(CAST(size AS BIGINT)) * 8 / 1024 FROM sys.database_files";
        return Convert.ToInt32(command.ExecuteScalar());
      }
    }

    /// <summary>
    /// Doubles single quotes so a value such as O'Neil stays inside its string literal.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    protected override string GetFaxAttachmentQuery(string tableName, string ID)
    {
      return string.Format("SELECT * FROM {0} WHERE FAX_ID = '{1}' ORDER BY FILE_NAME;", tableName, EscapeLiteral(ID));
    }

    /// <summary>
    /// Keyset paging: each page returns up to pagingSize rows with ID greater than the last one
    /// read, so passing the last ID of one page fetches the next.
    /// </summary>
    protected override string GetFaxINQuery(long pagingSize, string ID)
    {
      return string.Format("SELECT TOP {0} * FROM FM_FAXIN WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, EscapeLiteral(ID));
    }

    protected override string GetFaxOutQuery(long pagingSize, string ID)
    {
      return string.Format("SELECT TOP {0} * FROM FM_FAXOUT WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, EscapeLiteral(ID));
    }

    protected override string GetSMSInQuery(long pagingSize, string ID)
    {
      return string.Format("SELECT TOP {0} * FROM FM_SMSIN WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, EscapeLiteral(ID));
    }

    protected override string GetSMSOutQuery(long pagingSize, string ID)
    {
      return string.Format("SELECT TOP {0} * FROM FM_SMSOUT WHERE ID > '{1}' ORDER BY ID ASC;", pagingSize, EscapeLiteral(ID));
    }

    /// <summary>
    /// Maps every column by its lower-case name; the "old_id" column is left unmapped and so never
    /// written.
    /// </summary>
    private bool BulkInsert(string sTableName, DataTable dTable)
    {
      using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)Connection))
      {
        bulkCopy.DestinationTableName = sTableName;
        for (int i = 0; i < dTable.Columns.Count; i++)
        {
          //special case and we don't need to use it.
          if (!dTable.Columns[i].ColumnName.Equals("old_id"))
          {
            bulkCopy.ColumnMappings.Add(dTable.Columns[i].ColumnName.ToLowerInvariant(), dTable.Columns[i].ColumnName.ToLowerInvariant());
          }
        }
        bulkCopy.WriteToServer(dTable);
      }
      return true;
    }
    #endregion
  }
}
