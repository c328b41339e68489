using System;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common


{
    /// <summary>
    /// Common fields of inbound and outbound text messages.
    /// </summary>
    public abstract class BaseSMS : DataItem
    {

        [DataStoreMap(Name = "STATUS_CODE")]
        public StatusCodeSMS StatusCode { get; set; }



        [DataStoreMap(Name = "TOTAL_CHARACTERS")]
        public int TotalCharacters { get; set; }

        [DataStoreMap(Name = "TOTAL_MESSAGES")]
        public int TotalMessages { get; set; }

        [DataStoreMap(Name = "INFO")]
        public string Information { get; set; }

        [DataStoreMap(Name = "MESSAGE_TEXT")]
        public string MessageText { get; set; }

        [DataStoreMap(Name = "SENDER")]
        public string Sender { get; set; }

        [DataStoreMap(Name = "RECIPIENTS")]
        public string Recipient { get; set; }


        /// <summary>
        /// Derived from StatusCode and read-only; Success stores 1 and Failure_Generic stores 0.
        /// </summary>
        [DataStoreMap(Name = "ERROR_CODE")]
        public int ErrorCode { get { return (int)StatusCode; } }

        /// <summary>
        /// Any status other than Success, None included, is reported as "Generic Error".
        /// </summary>
        [DataStoreMap(Name = "ERROR_DESCRIPTION")]
        public string ErrorDescription
        {
            get
            {
                if (StatusCode == StatusCodeSMS.Success)
                    return "Success";
                return "Generic Error";
            }
        }

        /// <summary>
        /// Text messages always report false here.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Trims surrounding white space from the message text fields; null fields stay null.
        /// </summary>
        public virtual void Clean()
        {
            if (MessageText != null)
                MessageText = MessageText.Trim();
            if (HostName != null)
                HostName = HostName.Trim();
            if (Sender != null)
                Sender = Sender.Trim();
            if (Recipient != null)
                Recipient = Recipient.Trim();
            if (Information != null)
                Information = Information.Trim();

        }
    }
}
