using System;

namespace LANDETRO.FM.ML.WSAPI.Base
{
    ////////////////////////////////////////////////////////////////////////
    // FAXSENDSTATUS
    // Represents a status (Pending, Sent, and Error) for all outgoing fax.
    ////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// enumerator of all the possible statuses of a fax being sent
    /// </summary>
    /// <remarks>
    /// This enum has been defined by DorneNix's client side(Outlook Add in, FormServer), and 
    /// can be changed when needed(we can add error codes for example) as the translation to LANDETRO.OM ones will be crated in SendFax.cs
    /// object.
    /// </remarks>
    public enum SendStatus
    {
        /// <summary>
        /// Values are explicit because statuses are stored and exchanged as numbers; new codes need
        /// new numbers, not reuse of existing ones.
        /// </summary>
        Pending         = 0,
        Sent            = 1,
        Unread          = 2,
        Read            = 3,
        Failed          = 4,
        Queued          = 5,
        Working         = 6,
        Cancelled       = 7,
        Sending         = 8,
        Blocked         = 9,
        Received        = 10,
        Done            = 11,
        Requeued    	= 12,
        Convertattachment  = 13,
        Preparing          = 14,
        NotDorneNixUser    = 15,
        NoRecipients       = 16,
        InvalidDemandLine  = 17,
        InvalidBillingCode = 18,
        NotSet          = 19
    }

    public class DBFaxSendStatus
    {
        public DBFaxSendStatus()
        {
            // NotSet, with -1 for both page counts, marks a status that has not been filled in
            // yet, as distinct from a real page 0.
            Status = SendStatus.NotSet;
            CurrentPage = -1;
            TotalPages = -1;
            // RemoteID starts empty rather than null, so callers can read it before any update
            // without a null check.
            RemoteID = String.Empty;
        }
        public Int64 ID { get; set; }
        public SendStatus Status
        {
            get;
            set;
        }

        public int CurrentPage
        {
            get;
            set;
        }

        public int TotalPages
        {
            get;
            set;
        }

        public string RemoteID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Interface containing the methods to manipulate the fax status.  
    /// </summary>
    public interface IDBSendingFaxes
    {
        /// <summary>
        /// The new ID comes back through FaxID; the return value reports only whether it could be
        /// obtained. username is the web-service user that owns the job.
        /// </summary>
        bool GetSendFaxID(string username, out Int64 FaxID);

        bool updateSendingFaxStatus(Int64 FaxID, DBFaxSendStatus status);

        /// <summary>
        /// Only a job that username owns is found.
        /// </summary>
        bool getSendingFaxStatus(string username, Int64 FaxID, out DBFaxSendStatus faxstatus);

        bool deleteSendingStatusOlderThan(DateTime when);
    }
}
