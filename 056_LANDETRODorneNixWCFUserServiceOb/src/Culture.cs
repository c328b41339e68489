namespace LANDETRO.DorneNix.WCF.User.ServiceObjects
{
    using System.Resources;
    using LANDETRO.DorneNix.Settings;
    /// <summary>
    /// Carries the caller's time zone offset and language so reports and settings are localized per
    /// request.
    /// </summary>
    public class Culture
    {
        public int UtcOffset
        {
            get;
            set;
        }

        public int CultureID
        {
            get;
            set;
        }

        public int UICultureID
        {
            get;
            set;
        }
    }
}
