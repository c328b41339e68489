using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using System;
using System.Collections.Generic;
using System.Data;

namespace LANDETRO.DorneNix.ArchiveViewer.IDatabase
{
    public enum FaxDirection{ In, Out };
    
    /// <summary>
    /// Connection contract for the archive viewer; each method works against a single archive back
    /// end.
    /// </summary>
    public interface IArchiveConnection
    {
        // perform necessary operations to ensure that the connection can be established
        bool TestConnection();
        // perform necessary operations to close the connection
        bool CloseConnection();

        // Get a list of the Outbound faxes according to the provided criteria
        DataTable GetOutboundRecords(IDictionary<FMArchiveColumnHeaders, string> TableColumnNames, IDictionary<FilterType, object> criteria);

        // Get a list of the Inbound faxes according to the provided criteria
        DataTable GetInboundRecords(IDictionary<FMArchiveColumnHeaders, string> TableColumnNames, IDictionary<FilterType, object> criteria);

        // Get the Inbound details related to a specified record
        InboundFaxDetails GetInboundRecord(string FaxID);
        // Get the Outbound details related to a specified record
        OutboundFaxDetails GetOutboundRecord(string FaxID);

        // Returns the required image related to a specified record
        bool GetFaxImage(string FaxID, FaxDirection Direction, out string ImageFilePath);

    }

    /// <summary>
    /// Keys of the criteria dictionary; DateFrom and DateTo are separate keys, so a date range
    /// needs both entries and either may be omitted.
    /// </summary>
    public enum FilterType
    {
        Direction,
        RoutedTo,
        RemoteID,
        LineNumber,
        Result,
        DTMF_DID,
        SenderEmail,
        SenderName,
        RecipientName,
        RecipientCompany,
        RecipientNumber,
        Subject,
        BillingCode,
        DateFrom,
        DateTo
    }


    /// <summary>
    /// Keys mapping each logical column to the table's own column name when listing records.
    /// </summary>
    public enum FMArchiveColumnHeaders
    {
        ID,
        Direction,
        Date,
        SenderEmail,
        SenderName,
        RecipientName,
        RecipientCompany,
        RecipientNumber,
        Subject,
        BillingCode,
        Result,
        Info,
        CallDuration,
        TotalPages,
        PagesTransferred,
        Line,
        AttachmentCount
    }

    public class InboundFaxDetails
    {
        public string ID { get; set; }
        public DateTime Date { get; set; }
        public string RoutedTo { get; set; }
        public string Subject { get; set; }
        public string RemoteID { get; set; }
        public StatusCodeFax Result { get; set; }
        public string Information { get; set; }
        public string DTMF_DID { get; set; }
        public int CallDuraction { get; set; }
        public int PagesTransferred { get; set; }
        public int Line { get; set; }
        public int AttachmentsCount { get; set; }

        /// <summary>
        /// Text fields start as empty strings so the viewer can bind or concatenate them without
        /// null checks; ID is left null until a record is loaded.
        /// </summary>
        public InboundFaxDetails()
        {
            // Date stays DateTime.MinValue until set; callers can treat that as "no date" since a
            // real fax date is never that value.
            Date = default(DateTime);
            RoutedTo = String.Empty;
            Subject = String.Empty;
            RemoteID = String.Empty;
            // Result starts as Success, not the enum's zero value, so a record whose
            // result column is never read reports success.
            Result = StatusCodeFax.Success;
            Information = String.Empty;
            DTMF_DID = String.Empty;
        }
    }

    public class OutboundFaxDetails
    {
        public string ID { get; set; }
        public DateTime Date { get; set; }
        public string SenderEmail { get; set; }
        public string SenderName{ get; set; }
        public string RecipientName{ get; set; }
        public string RecipientCompany{ get; set; }
        public string RecipientNumber{ get; set; }
        public string RemoteID{ get; set; }
        public string Subject{ get; set; }
        public string BillingCode { get; set; }
        public StatusCodeFax Result{ get; set; }
        public string Information { get; set; }
        public int CallDuraction { get; set; }
        public int TotalPages { get; set; }
        public int PagesTransferred { get; set; }
        public int Line { get; set; }
        public string Host { get; set; }

        /// <summary>
        /// Every string except ID starts empty, so unset outbound fields show blank rather than
        /// null.
        /// </summary>
        public OutboundFaxDetails()
        {
            Date = default(DateTime);
            SenderEmail = String.Empty;
            SenderName = String.Empty;
            RecipientName = String.Empty;
            RecipientCompany = String.Empty;
            RecipientNumber = String.Empty;
            RemoteID = String.Empty;
            Subject = String.Empty;
            BillingCode = String.Empty;
            // Result starts as Success, not the enum's zero value, so an unread result
            // column reports success.
            Result = StatusCodeFax.Success;
            Information = String.Empty;
            Host = String.Empty;
        }
    }

}
