namespace Exchange.COM
{
    /// <summary>
    /// COM contract for contact data; the implementing class must keep these property names
    /// unchanged for existing callers.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F0361875-E37B-437D-87C0-9CEDDEC0511F")]
    public interface IPersonalInfo
    {


        string firstname { get; set; }
        string lastname { get; set; }
        string displayname { get; set; }
        string company { get; set; }
        string department { get; set; }
        string faxnumber { get; set; }
        string smsnumber { get; set; }
        string voicenumber { get; set; }
        string emailaddress { get; set; }
    }
}
