using System;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    public class OutboundFax : BaseFax
    {

        [DataStoreMap(Name = "SUBMISSION_TYPE")]
        public SubmissionType SubmissionType { get; set; }

        [DataStoreMap(Name = "FULL_SUBJECT")]
        public string FullSubject { get; set; }

        [DataStoreMap(Name = "BILLING_CODE")]
        public string BillingCode { get; set; }

        [DataStoreMap(Name = "SENDER_CLIP")]
        public string SenderClip { get; set; }

        [DataStoreMap(Name = "CALLER_EMAIL")]
        public string CallerEmail { get; set; }

        [DataStoreMap(Name = "CALLER_NAME")]
        public string CallerName { get; set; }

        [DataStoreMap(Name = "CALLED_NAME")]
        public string CalledName { get; set; }

        [DataStoreMap(Name = "CALLED_COMPANY")]
        public string CalledCompany { get; set; }

        [DataStoreMap(Name = "CALLED_NUMBER")]
        public string CalledNumber { get; set; }



        [DataStoreMap(Name = "CALLED_CSID")]
        public string CalledCSID { get; set; }


        [DataStoreMap(Name = "CALLED_REGION_CODE")]
        public string CalledRegionCode { get; set; }



        [DataStoreMap(Name = "CALLED_COUNTRY_CODE")]
        public int CalledCountryCode { get; set; }



        [DataStoreMap(Name = "CALLED_AREA_CODE")]
        public int CalledAreaCode { get; set; }



        [DataStoreMap(Name = "TOTAL_PAGES")]
        public int TotalPages { get; set; }



        [DataStoreMap(Name = "ATTEMPTS")]
        public int Attempts { get; set; }
        [DataStoreMap(Name = "FAX_PAGES")]
        public int FaxPages { get; set; }
        /// <summary>
        /// Trims this class's text fields after the shared ones; null fields stay null.
        /// </summary>
        public override void Clean()
        {
            base.Clean();
            if (FullSubject != null)
                FullSubject = FullSubject.Trim();
            if (BillingCode != null)
                BillingCode = BillingCode.Trim();
            if (SenderClip != null)
                SenderClip = SenderClip.Trim();
            if (CallerEmail != null)
                CallerEmail = CallerEmail.Trim();
            if (CallerName != null)
                CallerName = CallerName.Trim();
            if (CalledName != null)
                CalledName = CalledName.Trim();
            if (CalledCompany != null)
                CalledCompany = CalledCompany.Trim();
            if (CalledNumber != null)
                CalledNumber = CalledNumber.Trim();
            if (CalledRegionCode != null)
                CalledRegionCode = CalledRegionCode.Trim();
            if (CalledCSID != null)
                CalledCSID = CalledCSID.Trim();
        }

    }
}
