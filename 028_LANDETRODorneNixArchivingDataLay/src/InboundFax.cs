using System;
using LANDETRO.DorneNix.Common;
namespace LANDETRO.DorneNix.Archiving.DataLayer.Common
{
    public class InboundFax : BaseFax
    {
        [DataStoreMap(Name = "ROUTED_TO")]
        public string RoutedTo { get; set; }

        [DataStoreMap(Name = "ROUTED_OCR_TEXT")]
        public string RoutedOCRText { get; set; }

        [DataStoreMap(Name = "CALLED_FAX_NUMBER")]
        public string CalledFaxNumber { get; set; }

        [DataStoreMap(Name = "CALLED_DTMF_DID")]
        public string CalledDtmfDID { get; set; }

        [DataStoreMap(Name = "CALLER_FAX_NUMBER")]
        public string CallerFaxNumber { get; set; }

        [DataStoreMap(Name = "CALLER_REGION_CODE")]
        public string CallerRegionCode { get; set; }


        [DataStoreMap(Name = "CALLER_CSID")]
        public string CallerCSID { get; set; }
        [DataStoreMap(Name = "ROUTING_MECHANISM")]
        public int RoutingMechanism { get; set; }
        [DataStoreMap(Name = "CALLER_AREA_CODE")]
        public int CallerAreaCode { get; set; }

        [DataStoreMap(Name = "CALLER_COUNTRY_CODE")]
        public int CallerCountryCode { get; set; }

        /// <summary>
        /// Trims this class's text fields after the shared ones; CallerFaxNumber is not trimmed
        /// here.
        /// </summary>
        public override void Clean()
        {
            base.Clean();
            if (RoutedTo != null)
                RoutedTo = RoutedTo.Trim();
            if (RoutedOCRText != null)
                RoutedOCRText = RoutedOCRText.Trim();
            if (CalledFaxNumber != null)
                CalledFaxNumber = CalledFaxNumber.Trim();
            if (CalledDtmfDID != null)
                CalledDtmfDID = CalledDtmfDID.Trim();
            if (CallerCSID != null)
                CallerCSID = CallerCSID.Trim();
            if (CallerRegionCode != null)
                CallerRegionCode = CallerRegionCode.Trim();
        }
    }
}
