using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Data.Common;
using System.IO;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;

//
// DB Provider Classes
//
namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// This is the shared query logic for the fax archive. Subclasses provide the open connections
    /// and the provider-specific SQL pieces: identifier quotes and the trim function.
    /// </summary>
    internal abstract class BaseArchiveConnection
    {
        protected BaseArchiveConnection() { }

        protected static ILogger _log = LogManager.GetLogger("ArchiveViewer");

        #region Connection Members
        /// <summary>
        /// Returns a true if the connection to database can be opened, otherwise returns false
        /// </summary>
        public bool TestConnection()
        {
            // Getting Connection opens the database if needed, so an open failure is reported as
            // false instead of being thrown.
            try
            {
                DbConnection _conn = this.Connection;
                return (_conn.State == ConnectionState.Open);
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("TestConnection Opening failed with: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns all outbound fax transmissions as a datatable object
        /// </summary>
        public System.Data.DataTable GetOutboundRecords(IDictionary<FMArchiveColumnHeaders, string> TableColumnNames, IDictionary<FilterType, object> criteria)
        {
            if (TableColumnNames == null)
                throw new ArgumentNullException("TableColumnNames");
            if (criteria == null)
                throw new ArgumentNullException("Criteria");

            _log.Info(">> getOutboundRecords");

            try
            {
                DbConnection _conn = Connection;
                DbCommand _command = _conn.CreateCommand();
                StringBuilder _query = new StringBuilder();
               
                // Each alias is wrapped in the provider's identifier quotes, so display names with
                // spaces or mixed case are valid. Every header used here must be in
                // TableColumnNames, or the dictionary lookup throws.
                _query.Append("SELECT 'OUT' AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Direction] +
                    AsCloseParenthesis + ", ID AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.ID] + AsCloseParenthesis + 
                    ", PROCESS_DATE AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Date] + AsCloseParenthesis + ", ");
                _query.Append("CALLER_NAME AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.SenderName] + 
                    AsCloseParenthesis + ", CALLED_NAME AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.RecipientName] + AsCloseParenthesis + ", ");
                _query.Append("SUBJECT AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Subject] + AsCloseParenthesis + ", ");
                _query.Append("TOTAL_PAGES AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.TotalPages] + AsCloseParenthesis + 
                    ", STATUS_CODE AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Result] + AsCloseParenthesis + " , ");
                _query.Append("INFO AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Info] + AsCloseParenthesis + " ");
                _query.Append("FROM FM_FAXOUT");

                // Add filters for query string
                bool _hasInsertedCond = false;
                StringBuilder _sbTemp = new StringBuilder();
                foreach (KeyValuePair<FilterType, object> item in criteria)
                {
                     // " AND " goes before every condition after the first. The flag is set only
                     // after the switch, so an unknown filter throws before any separator is
                     // added.
                     if( _hasInsertedCond) _sbTemp.Append(" AND ");

                    switch (item.Key)
                    {
                        case FilterType.DateFrom:
                            
                            _sbTemp.Append(" (FM_FAXOUT.PROCESS_DATE>=@DATEFROM) ");
                            DbParameter _paramFrom = _command.CreateParameter();
                            // The value must be a boxed DateTime; any other type throws
                            // InvalidCastException, which is logged and rethrown below.
                            DateTime _dateFrom = (DateTime)item.Value;
                            // The start date is cut to midnight so the whole first day is
                            // included; for example 2010-03-05 14:30 becomes 2010-03-05 00:00:00.
                            _dateFrom = new DateTime(_dateFrom.Year, _dateFrom.Month, _dateFrom.Day, 0, 0, 0);
                            _paramFrom.ParameterName = "@DATEFROM";
                            _paramFrom.Value = _dateFrom;
                            _paramFrom.DbType = DbType.DateTime;
                            _command.Parameters.Add(_paramFrom);
                            break;

                        case FilterType.DateTo:
                            _sbTemp.Append(" (FM_FAXOUT.PROCESS_DATE<=@DATETO) ");
                            DbParameter _paramDateTo = _command.CreateParameter();
                            DateTime _dateTo = (DateTime)item.Value;
                            // The end date is moved to 23:59:59 of the same day so faxes sent
                            // later that day still match; for example 2010-03-05 09:00 becomes
                            // 2010-03-05 23:59:59.
                            _dateTo = new DateTime(_dateTo.Year,_dateTo.Month,_dateTo.Day,23,59,59);
                            _paramDateTo.ParameterName = "@DATETO";
                            _paramDateTo.Value = _dateTo;
                            _paramDateTo.DbType = DbType.DateTime;
                            _command.Parameters.Add(_paramDateTo);
                            break;

                        case FilterType.Subject:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.SUBJECT) LIKE @SUBJECT) ");
                            // Both the column and the pattern are upper-cased, so the match is a
                            // case-insensitive substring search; for example "inv" becomes
                            // "%INV%". Any % or _ typed by the user also acts as a wildcard.
                            AddParameter(_command, "@SUBJECT", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.LineNumber:
                            _sbTemp.Append(" (FM_FAXOUT.LINE=@LINE) ");
                            AddParameter(_command, "@LINE", (string)item.Value);
                            break;

                        case FilterType.RemoteID:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLED_CSID) LIKE @REMOTEID) ");
                            AddParameter(_command, "@REMOTEID", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.Result:
                            // The value must be a boxed int. It is written into the SQL as a
                            // number rather than bound as a parameter.
                            _sbTemp.Append(" (FM_FAXOUT.STATUS_CODE=" + (int)item.Value + ") ");
                            break;

                        case FilterType.RecipientCompany:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLED_COMPANY) LIKE @RECIPIENTCOMPANY) ");
                            AddParameter(_command, "@RECIPIENTCOMPANY", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.RecipientName:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLED_NAME) LIKE @RECIPIENTNAME) ");
                            AddParameter(_command, "@RECIPIENTNAME", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.RecipientNumber:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLED_NUMBER) LIKE @RECIPIENTNUMBER) ");
                            AddParameter(_command, "@RECIPIENTNUMBER", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.SenderEmail:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLER_EMAIL) LIKE @SENDEREMAIL) ");
                            AddParameter(_command, "@SENDEREMAIL", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.SenderName:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.CALLER_NAME) LIKE @SENDERNAME) ");
                            AddParameter(_command, "@SENDERNAME", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.BillingCode:
                            _sbTemp.Append(" (UPPER(FM_FAXOUT.BILLING_CODE) LIKE @BILLINGCODE) ");
                            AddParameter(_command, "@BILLINGCODE", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        default:
                            // The outbound table has its own set of filters; RoutedTo and DTMF_DID
                            // are rejected here.
                            throw new Exception("Invalid search criteria");
                    }

                    _hasInsertedCond = true;
                }
                // WHERE is added only when at least one filter was given, so an empty criteria
                // dictionary returns every row.
                if (_sbTemp.Length > 0)
                {
                    _query.Append(" WHERE ");
                    _query.Append(_sbTemp);
                }

                // Rows are returned oldest first by process date.
                _query.Append(" ORDER BY FM_FAXOUT.PROCESS_DATE ");


                _command.CommandText = _query.ToString();

                // Execute query and read data
                _log.Info("getOutboundRecords invoking datareader to fill data table: " + _query.ToString());
                DataTable _result_table = new DataTable();
                _result_table.Load(_command.ExecuteReader());
                _result_table.TableName = "Outbound";

                _log.Info(string.Format("<< getOutboundRecords {0} records", _result_table.Rows.Count));

                return _result_table;
            }
            catch (ArgumentNullException anex )
            {
                _log.Info(string.Format("Could not find column header in dictionary, exception: '{0}'", anex.Message));
                throw new Exception("Coloumn header string value not set in paramater TableColumnNames, please make sure that all columns are being set");
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("Get Outbound Records failed with: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns all inbound fax transmissions as a datatable object
        /// </summary>
        public System.Data.DataTable GetInboundRecords(IDictionary<FMArchiveColumnHeaders, string> TableColumnNames, IDictionary<FilterType, object> criteria)
        {
            if (TableColumnNames == null)
                throw new ArgumentNullException("TableColumnNames");
            if (criteria == null)
                throw new ArgumentNullException("Criteria");

            _log.Info(">> getInboundRecords");
            try
            {
                DbConnection _conn = Connection;
                DbCommand _command = _conn.CreateCommand();
                StringBuilder _query = new StringBuilder();

                // The constant 'IN' or 'OUT' in the Type column lets rows from both tables be told
                // apart once they are shown together.
                _query.Append("SELECT 'IN' AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Direction] +
                    AsCloseParenthesis + ", ID AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.ID] + AsCloseParenthesis +
                    ", PROCESS_DATE AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Date] + AsCloseParenthesis + ", ");
                // Inbound text columns are trimmed in SQL, so padded CHAR values show without
                // trailing blanks. The outbound select returns them as stored.
                _query.Append(TrimFunction + "(CALLER_CSID) AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.SenderName] +
                    AsCloseParenthesis + ", " + TrimFunction + "(ROUTED_TO) AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.RecipientName] + AsCloseParenthesis + ", ");
                _query.Append(TrimFunction + "(SUBJECT) AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Subject] + AsCloseParenthesis + ", ");
                _query.Append("PAGES_TRANSFERRED AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.TotalPages] +
                    AsCloseParenthesis + ", STATUS_CODE AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Result] + AsCloseParenthesis + " , ");
                _query.Append("INFO AS " + AsOpenParenthesis + TableColumnNames[FMArchiveColumnHeaders.Info] + AsCloseParenthesis + " ");
                _query.Append("FROM FM_FAXIN");

                // Add filters for query string
                bool _hasInsertedCond = false;
                StringBuilder _sbTemp = new StringBuilder();
                foreach (KeyValuePair<FilterType, object> item in criteria)
                {
                    if (_hasInsertedCond) _sbTemp.Append(" AND ");
                    switch (item.Key)
                    {
                        case FilterType.DateFrom:

                            _sbTemp.Append(" (FM_FAXIN.PROCESS_DATE>=@DATEFROM) ");
                            DbParameter _paramFrom = _command.CreateParameter();
                            DateTime _dateFrom = (DateTime)item.Value;
                            _dateFrom = new DateTime(_dateFrom.Year, _dateFrom.Month, _dateFrom.Day, 0, 0, 0);
                            _paramFrom.ParameterName = "@DATEFROM";
                            _paramFrom.Value = _dateFrom;
                            _paramFrom.DbType = DbType.DateTime;
                            _command.Parameters.Add(_paramFrom);
                            break;

                        case FilterType.DateTo:
                            _sbTemp.Append(" (FM_FAXIN.PROCESS_DATE<=@DATETO) ");
                            DbParameter _paramDateTo = _command.CreateParameter();
                            DateTime _dateTo = (DateTime)item.Value;
                            _dateTo = new DateTime(_dateTo.Year, _dateTo.Month, _dateTo.Day, 23, 59, 59);
                            _paramDateTo.ParameterName = "@DATETO";
                            _paramDateTo.Value = _dateTo;
                            _paramDateTo.DbType = DbType.DateTime;
                            _command.Parameters.Add(_paramDateTo);
                            break;

                        case FilterType.Subject:
                            _sbTemp.Append(" (UPPER(FM_FAXIN.SUBJECT) LIKE @SUBJECT) ");
                            AddParameter(_command, "@SUBJECT", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.LineNumber:
                            _sbTemp.Append(" (FM_FAXIN.LINE=@LINE) ");
                            AddParameter(_command, "@LINE", (string)item.Value);
                            break;

                        case FilterType.RemoteID:
                            _sbTemp.Append(" (UPPER(FM_FAXIN.CALLER_CSID) LIKE @REMOTEID) ");
                            AddParameter(_command, "@REMOTEID", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.Result:
                            _sbTemp.Append(" (FM_FAXIN.STATUS_CODE = " + (int)item.Value + ") ");
                            break;

                        case FilterType.RoutedTo:
                            _sbTemp.Append(" (UPPER(FM_FAXIN.ROUTED_TO) LIKE @ROUTEDTO) ");
                            AddParameter(_command, "@ROUTEDTO", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        case FilterType.DTMF_DID:
                            _sbTemp.Append(" (UPPER(FM_FAXIN.CALLED_DTMF_DID) LIKE @DTMFDID) ");
                            AddParameter(_command, "@DTMFDID", "%" + ((string)item.Value).ToUpper() + "%");
                            break;

                        default:
                            // The inbound table has its own set of filters; company, name, number,
                            // email and billing code filters are rejected here.
                            throw new Exception("Invalid search criteria");
                    }

                    _hasInsertedCond = true;
                }
                if (_sbTemp.Length > 0)
                {
                    _query.Append(" WHERE ");
                    _query.Append(_sbTemp);
                }

                // Rows are returned oldest first by process date.
                _query.Append(" ORDER BY FM_FAXIN.PROCESS_DATE ");


                _command.CommandText = _query.ToString();

                // Execute query and read data
                _log.Info("getInboundRecords invoking datareader to fill data table: " + _query.ToString());
                DataTable _result_table = new DataTable();
                _result_table.Load(_command.ExecuteReader());
                _result_table.TableName = "Inbound";

                _log.Info(string.Format("<< getInboundRecords {0} records", _result_table.Rows.Count));

                return _result_table;
            }
            catch (ArgumentNullException anex)
            {
                _log.Info(string.Format("Could not find column header in dictionary, exception: '{0}'", anex.Message));
                throw new Exception("Coloumn header string value not set in paramater TableColumnNames, please make sure that all columns are being set");
            }
            catch (Exception ex)
            {
                _log.Info(string.Format("Get Inbound Records failed with: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns an inbound fax object for the given fax id
        /// </summary>
        public IDatabase.InboundFaxDetails GetInboundRecord(string FaxID)
        {
            try
            {
                DbConnection _conn = Connection;
                InboundFaxDetails _fax = null;
                DbCommand _command = _conn.CreateCommand();
                _command.CommandText = "SELECT PROCESS_DATE, ROUTED_TO, SUBJECT, CALLER_CSID, STATUS_CODE, INFO, CALLED_DTMF_DID, CALL_DURATION, PAGES_TRANSFERRED, LINE, ATTACH_COUNT FROM FM_FAXIN WHERE ID=@ID";
                AddParameter(_command, "@ID", FaxID);

                DbDataReader _reader = _command.ExecuteReader();
                // At most one row is read. When the ID matches nothing, null is returned.
                if (_reader.Read())
                {
                    _fax = new InboundFaxDetails();
                    _fax.ID = FaxID;
                    // PROCESS_DATE is read without a null check, so a row with a null date throws
                    // here.
                    _fax.Date = _reader.GetDateTime(0);
                    if (!_reader.IsDBNull(1)) _fax.RoutedTo = _reader.GetString(1).Trim();
                    if (!_reader.IsDBNull(2)) _fax.Subject = _reader.GetString(2).Trim();
                    if (!_reader.IsDBNull(3)) _fax.RemoteID = _reader.GetString(3).Trim();
                    // The stored status integer is cast directly to StatusCodeFax.
                    if (!_reader.IsDBNull(4)) _fax.Result = (StatusCodeFax)_reader.GetInt32(4);
                    // Information is kept exactly as stored, without trimming.
                    if (!_reader.IsDBNull(5)) _fax.Information = _reader.GetString(5);
                    if (!_reader.IsDBNull(6)) _fax.DTMF_DID = _reader.GetString(6).Trim();
                    if (!_reader.IsDBNull(7)) _fax.CallDuraction = _reader.GetInt32(7);
                    if (!_reader.IsDBNull(8)) _fax.PagesTransferred = _reader.GetInt32(8);
                    if (!_reader.IsDBNull(9)) _fax.Line = _reader.GetInt32(9);
                    if (!_reader.IsDBNull(10)) _fax.AttachmentsCount = _reader.GetInt32(10);

                    _log.Info("Inbound fax retrieved");
                }
                else
                {
                    _log.Info(String.Format("No inbound fax found with ID: {0}",FaxID));
                }

                _reader.Close();
                return _fax;
            }
            catch (Exception ex)
            {
                _log.Info(String.Format("Get Inbound fax details failed with: {0}", ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns an outbound fax object for the given fax id
        /// </summary>
        public OutboundFaxDetails GetOutboundRecord(string FaxID)
        {
            try
            {
                DbConnection _conn = Connection;
                OutboundFaxDetails _fax = null;
                DbCommand _command = _conn.CreateCommand();
                _command.CommandText = "SELECT PROCESS_DATE, CALLER_EMAIL, CALLER_NAME, CALLED_NAME, CALLED_COMPANY, CALLED_NUMBER, SUBJECT, BILLING_CODE, STATUS_CODE, INFO, CALL_DURATION, TOTAL_PAGES, PAGES_TRANSFERRED, LINE, HOST_NAME, CALLED_CSID FROM FM_FAXOUT WHERE ID=@ID";
                AddParameter(_command, "@ID", FaxID);

                DbDataReader _reader = _command.ExecuteReader();
                if (_reader.Read())
                {
                    _fax = new OutboundFaxDetails();
                    _fax.ID = FaxID;
                    // PROCESS_DATE is read without a null check, so a row with a null date throws
                    // here.
                    _fax.Date = _reader.GetDateTime(0);
                    if (!_reader.IsDBNull(1)) _fax.SenderEmail = _reader.GetString(1).Trim();
                    if (!_reader.IsDBNull(2)) _fax.SenderName = _reader.GetString(2).Trim();
                    if (!_reader.IsDBNull(3)) _fax.RecipientName = _reader.GetString(3).Trim();
                    if (!_reader.IsDBNull(4)) _fax.RecipientCompany = _reader.GetString(4).Trim();
                    if (!_reader.IsDBNull(5)) _fax.RecipientNumber = _reader.GetString(5).Trim();
                    if (!_reader.IsDBNull(6)) _fax.Subject = _reader.GetString(6).Trim();
                    if (!_reader.IsDBNull(7)) _fax.BillingCode = _reader.GetString(7).Trim();
                    if (!_reader.IsDBNull(8)) _fax.Result = (StatusCodeFax)_reader.GetInt32(8);
                    // Information is kept exactly as stored, without trimming.
                    if (!_reader.IsDBNull(9)) _fax.Information = _reader.GetString(9);
                    if (!_reader.IsDBNull(10)) _fax.CallDuraction = _reader.GetInt32(10);
                    if (!_reader.IsDBNull(11)) _fax.TotalPages = _reader.GetInt32(11);
                    if (!_reader.IsDBNull(12)) _fax.PagesTransferred = _reader.GetInt32(12);
                    if (!_reader.IsDBNull(13)) _fax.Line = _reader.GetInt32(13);
                    if (!_reader.IsDBNull(14)) _fax.Host = _reader.GetString(14).Trim();
                    if (!_reader.IsDBNull(15)) _fax.RemoteID = _reader.GetString(15).Trim();

                    _log.Info(String.Format("Outbound fax retrieved"));
                }
                else
                {
                    _log.Info(String.Format("No outbound fax found with ID: {0}", FaxID));
                }

                _reader.Close();
                return _fax;
            }
            catch (Exception ex)
            {
                _log.Info(String.Format("Get Outbound fax details failed with: {0}", ex.Message));
                throw;
            }
        }
        
        /// <summary>
        /// Returns the full path of the temporary image file stored from binary stream in the database.
        /// </summary>
        public bool GetFaxImage(string FaxID, FaxDirection Direction, out string ImageFilePath)
        {
            // The out value must be assigned before any return, so it starts as null and is set
            // only on success.
            ImageFilePath = null;
            try
            {
                DbConnection _conn = ArchiveFaxImagesConnection;
                DbCommand _command = _conn.CreateCommand();
                // The table name is one of two fixed literals chosen by direction, so only the fax
                // ID needs to be a bound parameter.
                _command.CommandText = String.Format("SELECT FILE_NAME, ATTACHMENT_DATA FROM {0} WHERE FAX_ID=@FAXID", Direction == FaxDirection.In ? "FM_FAXIN_ATT" : "FM_FAXOUT_ATT");
                AddParameter(_command, "@FAXID", FaxID);
                _log.Info("GetFaxImage: SQL Command: " + _command.CommandText);

                // The reader is disposed here even when writing the file fails.
                using (DbDataReader _reader = _command.ExecuteReader())
                {
                    
                    byte[] _buffer = new byte[4096];
                    
                    // Only the first attachment row is used. A missing row, a null file name or
                    // null data all return false.
                    if (_reader.Read() && !_reader.IsDBNull(0) && !_reader.IsDBNull(1))
                    {
                        string _fileName = _reader.GetString(0).Trim();
                        string _temPath = Path.GetTempPath();
                        // The file goes into the user's temp folder under its stored name.
                        // FileMode.Create overwrites any earlier file with that name, such as one
                        // saved by a previous call for the same fax.
                        _fileName = Path.Combine(_temPath, _fileName);
                        using (BinaryWriter bw = new BinaryWriter(new FileStream(_fileName, FileMode.Create)))
                        {
                            long _offset = 0;
                            long _size = 0;
                            do
                            {
                                // The blob is copied in 4096-byte chunks, and the offset moves
                                // forward by each chunk's size until GetBytes returns 0. For
                                // example, 10000 bytes are read as 4096, 4096, 1808 and then 0.
                                _size = _reader.GetBytes(1, _offset, _buffer, 0, 4096);
                                if (_size > 0)
                                {
                                    bw.Write(_buffer, 0, (int)_size);
                                }
                                _offset += _size;
                            } while (_size > 0);

                            bw.Flush();
                            bw.Close();
                        }

                        _log.Info("GetFaxImage: Fax Image retrieved");

                        ImageFilePath = _fileName;
                        return true;
                    }
                    else
                    {
                        _log.Info(String.Format("GetFaxImage: No fax image found for ID: {0} Direction {1}", FaxID, Direction.ToString()));
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(String.Format("GetFaxImage: failed with: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Adds a named parameter with the given value to the command.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter _param = command.CreateParameter();
            _param.ParameterName = name;
            // Null is bound as DBNull, because ADO.NET does not treat a null parameter value as
            // SQL NULL.
            _param.Value = value ?? (object)DBNull.Value;
            command.Parameters.Add(_param);
        }
        #endregion

        #region Protected Properties
        /// <summary>
        /// Returns the database connection.
        /// </summary>
        protected abstract DbConnection Connection {get;}

        /// <summary>
        /// Retunrs the archive fax image files database connection.
        /// </summary>
        protected abstract DbConnection ArchiveFaxImagesConnection{get;}
        #endregion

        #region Protected Methods
        /// <summary>
        /// Returns a string date query for the provider
        /// </summary>
        protected abstract string getProviderDateFormat(DateTime time);

        /// <summary>
        /// Returns the provider specific open parenthesis character
        /// </summary>
        protected abstract string AsOpenParenthesis
        {
            get;
        }

        /// <summary>
        /// Returns the provider specific close parenthesis character
        /// </summary>
        protected abstract string AsCloseParenthesis
        {
            get;
        }

        protected abstract string TrimFunction
        {
            get;
        }
        #endregion
    
    }// End class

    //
    // Firebird Access
    //
    internal class FirebirdArchiveConnection : BaseArchiveConnection ,IArchiveConnection
    {
        private FbConnection m_connection = null;
        private FbConnection m_archiveimagesconnection = null;
        private string m_reportingconnectionstring = null;
        private string m_archiveconnectionstring = null;

        /// <summary>
        /// Firebird ACCESS Initialization
        /// </summary>
        public FirebirdArchiveConnection(string ReportingConnectionString, string ArchivingConnectionString)
        {
            m_reportingconnectionstring = ReportingConnectionString;
            m_archiveconnectionstring = ArchivingConnectionString;
        }

        /// <summary>
        /// Closes the connection to the database
        /// </summary>
        public bool CloseConnection()
        {
            // Only the reporting connection is closed here. A later access to Connection reopens
            // it, and this method always returns true.
            if (m_connection != null)
                m_connection.Close();

            _log.Info("FirebirdArchiveConnection: Connection Closed");
            return true;
        }

        #region Connection Properties Implementations
        protected override DbConnection Connection
        {
            get
            {
                try
                {
                    // The connection is created once and reused across calls. If it has been
                    // closed, it is reopened on the next access.
                    if (m_connection == null)
                    {
                        m_connection = new FbConnection(m_reportingconnectionstring);
                    }
                    if (m_connection.State != System.Data.ConnectionState.Open)
                    {
                        m_connection.Open();

                        _log.Info("FirebirdArchiveConnection: Archive Connection Opened");
                    }
                    return m_connection;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("FirebirdArchiveConnection: Database Connection Opening failed with: {0}", ex.Message);
                    throw ex;
                }
            }
        }

        protected override DbConnection ArchiveFaxImagesConnection
        {
            get
            {
                try
                {
                    // The images connection is created once and reused across calls. If it has
                    // been closed, it is reopened on the next access.
                    if (m_archiveimagesconnection == null)
                    {
                        m_archiveimagesconnection = new FbConnection(m_archiveconnectionstring);
                    }
                    if (m_archiveimagesconnection.State != System.Data.ConnectionState.Open)
                    {
                        m_archiveimagesconnection.Open();

                        _log.Info("FirebirdArchiveConnection: Archive Images Connection Opened");
                    }
                    return m_archiveimagesconnection;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("FirebirdArchiveConnection: Connection Opening with archive images database failed with: {0}", ex.Message);
                    throw ex;
                }
            }
        }
        #endregion

        #region Helper Methods Implementations
        protected override string getProviderDateFormat(DateTime time)
        {

            return "DateValue(\"" + time.ToShortDateString() + "\")";
        }

        protected override string AsCloseParenthesis
        {
            get
            {
                // Firebird uses double quotes for delimited identifiers, which keeps the alias
                // text exactly as given.
                return "\"";
            }
        }

        protected override string AsOpenParenthesis
        {
            get
            {
                return "\"";
            }
        }

        protected override string TrimFunction
        {
            get
            {
                // TRIM is Firebird's built-in function that strips leading and trailing blanks.
                return "TRIM";
            }
        }
        #endregion
    }// End class

}// End namespace
