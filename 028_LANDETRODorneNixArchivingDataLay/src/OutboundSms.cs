using System;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    public class OutboundSMS : BaseSMS
    {
        [DataStoreMap(Name = "SUBMISSION_TYPE")]
        public SubmissionType SubmissionType { get; set; }

        [DataStoreMap(Name = "RECIPIENT_REGION_CODE")]
        public string RecipientRegionCode { get; set; }

        [DataStoreMap(Name = "RECIPIENT_AREA_CODE")]
        public int RecipientAreaCode { get; set; }

        [DataStoreMap(Name = "RECIPIENT_COUNTRY_CODE")]
        public int RecipientCountryCode { get; set; }

        /// <summary>
        /// Built from the status and recipient on every read; the base setter still exists, but a
        /// stored value is never returned here.
        /// </summary>
        public override string Subject
        {
            get
            {
                // Only Failure_Generic counts as failure; None also produces the sent wording.
                if (StatusCode == StatusCodeSMS.Failure_Generic)
                    return string.Format("Failed to send SMS to {0}", Recipient);
                else
                    return string.Format("SMS sent to {0} ", Recipient);
            }
        }

        public override void Clean()
        {
            // Shared fields are trimmed first, then this class's own field.
            base.Clean();
            if (RecipientRegionCode != null)
                RecipientRegionCode = RecipientRegionCode.Trim();
        }


    }
}
