namespace Exchange.COM
{
    /// <summary>
    /// Plain property bag returned to COM callers; GetContact fills every field except smsnumber,
    /// and voicenumber and faxnumber only when the contact has one.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("6671FA72-1A01-4530-90F8-506F9479E382")]
    public class PersonalInfo : IPersonalInfo
    {
        #region IPersonalInfo Members

        public string firstname { get; set; }
        public string lastname { get; set; }
        public string displayname { get; set; }
        public string company { get; set; }
        public string department { get; set; }
        public string faxnumber { get; set; }
        public string smsnumber { get; set; }
        public string voicenumber { get; set; }
        public string emailaddress { get; set; }

        #endregion
    }
}
