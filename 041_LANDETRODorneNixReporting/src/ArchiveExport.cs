using System;

namespace LANDETRO.DorneNix.Reporting
{
    /// <summary>
    /// Class used to keep SMS/Fax data while exporting in a report.
    /// Columns: Type, Direction, Date, Time, Machine/Computer Name, Routing Mechanism, Billing Code, Sender Clip, Sender Identity, Recipient Number, Recipient Name, Recipient Company, Line, Fax Pages (no cover page), Total Pages (with cover page) / Total Messages (for SMS), Pages Transferred, Resolution, Speed, Retries, Call Duration, Status, Information.
    /// </summary>
    public class ArchiveExport
    {
        /// <summary>
        /// Get/Set Export Type (Fax/SMS )
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Get/Set Export Direction (Inbound/Outbound)
        /// </summary>
        public string Direction { get; set; }

        /// <summary>
        /// Get/Set Date
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Get/Set Day
        /// </summary>
        public string Day { get; set; }

        /// <summary>
        /// Get/Set Month
        /// </summary>
        public string Month { get; set; }

        /// <summary>
        /// Get/Set Year
        /// </summary>
        public string Year { get; set; }

        /// <summary>
        /// Get/Set Time
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// Get/Set Hour
        /// </summary>
        public string Hour { get; set; }

        /// <summary>
        /// Get/Set Minute
        /// </summary>
        public string Minute { get; set; }

        /// <summary>
        /// Get/Set Processing Host Name
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Get/Set Routing Method Submitted
        /// </summary>
        public string MethodSubmitted { get; set; }

        /// <summary>
        /// Get/Set Fax Billing Code
        /// </summary>
        public string BillingCode { get; set; }

        /// <summary>
        /// Get/Set Sender Clip
        /// </summary>
        public string SenderClip { get; set; }

        /// <summary>
        /// Get/Set Sender (Fax number/Device Id)
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// Get/Set Called Number
        /// </summary>
        public string RecipientNumber { get; set; }

        /// <summary>
        /// Get/Set Called Name
        /// </summary>
        public string RecipientName { get; set; }

        /// <summary>
        /// Get/Set Called Company
        /// </summary>
        public string RecipientCompany { get; set; }

        /// <summary>
        /// Get/Set Line
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// Get/Set Fax Pages (Not including cover page)
        /// </summary>
        public string FaxPages { get; set; }

        /// <summary>
        /// Get/Set Total Pages (Including cover page) or Total SMS Messages
        /// </summary>
        public string TotalPagesSMS { get; set; }

        /// <summary>
        /// Get/Set Pages Transferred
        /// </summary>
        public string PagesTransferred { get; set; }

        /// <summary>
        /// Get/Set Resolution
        /// </summary>
        public string Resolution { get; set; }

        /// <summary>
        /// Get/Set Speed
        /// </summary>
        public string Speed { get; set; }

        /// <summary>
        /// Get/Set Retries
        /// </summary>
        public string Retries { get; set; }

        /// <summary>
        /// Get/Set Duration
        /// </summary>
        public string Duration { get; set; }

        /// <summary>
        /// Get/Set Status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Get/Set Information
        /// </summary>
        public string Information { get; set; }
    }
}
