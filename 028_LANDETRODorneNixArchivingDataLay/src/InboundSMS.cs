/*
 * Models a received SMS for archiving, adding store-mapped sender location codes, a subject that
 * depends on status, and region-code trimming after the base cleanup.
 */
using System;
using System.Linq;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    public class InboundSMS : BaseSMS
    {
        [DataStoreMap(Name = "SENDER_REGION_CODE")]
        public string SenderRegionCode { get; set; }

        [DataStoreMap(Name = "SENDER_AREA_CODE")]
        public int SenderAreaCode { get; set; }

        [DataStoreMap(Name = "SENDER_COUNTRY_CODE")]
        public int SenderCountryCode { get; set; }

        public override string Subject
        {
            get
            {
                // Only the generic failure status gets the failure text; every other status
                // reports the sender.
                if (StatusCode == StatusCodeSMS.Failure_Generic)
                    return string.Format("Failed to receive SMS.");
                else
                    return string.Format("SMS received from {0} ", Sender);
            }
        }

        public override void Clean()
        {
            base.Clean();
            // A null region code is left as it is, since Trim would throw on null.
            if (SenderRegionCode != null)
                SenderRegionCode = SenderRegionCode.Trim();
        }


    }
}
