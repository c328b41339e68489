using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// Each set is a bundle of FMPermissions bits, so a set can be cast to FMPermissions for
    /// HasFlag checks.
    /// </summary>
    [Flags]
    [Guid("1C19ED21-7DB9-45B5-BB8C-6D7DFA21147C")]
    public enum FMPermissionSet : long
    {
        /// <summary>
        /// 32+64+128+256+512 = 992.
        /// </summary>
        Fax = (long)(FMPermissions.FaxWebClientAccess 
                | FMPermissions.MobileAccess
                | FMPermissions.FaxByEmail 
                | FMPermissions.FaxByTextAPI 
                | FMPermissions.FaxByXmlAPI), // 992
        /// <summary>
        /// 1024+2048+4096+8192 = 15360. This needs SMSWebClientAccess (8192).
        /// </summary>
        Sms = (long)(FMPermissions.SmsByEmail  
                | FMPermissions.SmsByTextAPI 
                | FMPermissions.SmsByXmlAPI 
                | FMPermissions.SMSWebClientAccess), // 15360,

        WSAPI = (long)FMPermissions.WebServiceAPI,            // 2
        /// <summary>
        /// 1+4+8+16 = 29. WebServiceAPI (2) is not part of Administrator.
        /// </summary>
        Administrator = (long)(FMPermissions.Administrator 
                | FMPermissions.LineAccess 
                | FMPermissions.MonitorAccess 
                | FMPermissions.ReportingAccess) // 29
    }
}
