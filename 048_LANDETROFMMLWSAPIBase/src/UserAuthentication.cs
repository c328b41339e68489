namespace LANDETRO.FM.ML.WSAPI.Base
{
    /// <summary>
    /// Enumerator of all caller Sources, to avoid passing strings for nothing.
    /// </summary>
    /// <remarks>
    /// This enum has been defined by DorneNix's client side(Outlook Add in, FormServer, Mobile), while 
    /// FAXMANAGEMENT.DLL WSAPI uses/retrieves this information as NOTES, and send it in WEBCLIENT as a string.
    /// </remarks>
    public enum CallerSource
    {
        /// <summary>
        /// These members have no explicit values, so inserting one in the middle renumbers every
        /// member after it; new sources go at the end.
        /// </summary>
        FMWSAPI,
        FMCLIENT,
        FMWEBCLIENT,
        FmMobileIosClient,				// ICFCX-3059 DorneNix Mobile - Web API & Backend
        FmMobileAndroidClient,			// ICFCX-3059 DorneNix Mobile - Web API & Backend
        FmMobileWindowsClient			// ICFCX-3059 DorneNix Mobile - Web API & Backend
    }
    /// <summary>
    /// Interface containing the methods to Authenticate a user 
    /// </summary>
    public interface IUserAuthentication
    {
        bool Init();

        void Close();

        bool AuthenticateUser(string UserMail, string Password);

        /// <summary>
        /// The caller source is reported through source, which derives from ApplicationID rather
        /// than being passed in.
        /// </summary>
        bool AuthenticateUser(string UserMail, string Password, string ApplicationID,out CallerSource source);
        
        IFMUserDetails getUserDetails(string UserMail, string Password);
        
        /// <summary>
        /// Reports whether Init has succeeded, so callers can check it before authenticating.
        /// </summary>
        bool isInitialized { get; }

    }
    /// <summary>
    /// Interface containing the details of a ldap user.
    /// </summary>
    public interface IFMUserDetails
    {
        /// <summary>
        /// All members are read-only; an implementation fills them from the directory when
        /// getUserDetails is called.
        /// </summary>
        string FullName { get; }

        string Department { get; }

        string Email { get; }

        string Company { get; }

        string TelephoneNumber { get; }

        string FaxNumber { get; }

        string MobileNumber { get; }
        
    }
}
