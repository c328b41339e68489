using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// This enum is long-backed so it can hold up to 64 single-bit flags. New flags must take the
    /// next unused power of two.
    /// </summary>
    [Flags]
    [Guid("4B5C38CD-29AA-4381-A921-A99B89D334AB")]
    public enum FMPermissions : long
    {
        /// <summary>
        /// Not Set
        /// </summary>
        NotSet                  = 0,
        /// <summary>
        /// DorneNix Administrator
        /// </summary>
        Administrator           = 1 << 0,       // 0000 0000 0000 0001 - 1
        /// <summary>
        /// WebService API access;  send and view fax and SMS API
        /// default
        /// </summary>
        WebServiceAPI           = 1 << 1,       // 0000 0000 0000 0010 - 2
        /// <summary>
        /// send and view fax
        /// default
        /// </summary>
        LineAccess              = 1 << 2,       // 0000 0000 0000 0100 - 4
        /// <summary>
        /// view fax status
        /// </summary>
        MonitorAccess           = 1 << 3,       // 0000 0000 0000 1000 - 8
        /// <summary>
        /// view SMS
        /// </summary>
        ReportingAccess         = 1 << 4,       // 0000 0000 0001 0000 - 16
        /// <summary>
        /// Fax Web Client access
        /// </summary>
        FaxWebClientAccess      = 1 << 5,       // 0000 0000 0010 0000 - 32
        /// <summary>
        /// Mobile user
        /// </summary>
        MobileAccess            = 1 << 6,       // 0000 0000 0100 0000 - 64
        /// <summary>
        /// Fax by email
        /// </summary>
        FaxByEmail              = 1 << 7,       // 0000 0000 1000 0000 - 128

        /// <summary>
        /// API Fax by text
        /// </summary>
        FaxByTextAPI            = 1 << 8,       // 0000 0001 0000 0000 - 256
        /// <summary>
        /// API Fax by XML
        /// </summary>
        FaxByXmlAPI             = 1 << 9,       // 0000 0010 0000 0000 - 512
        /// <summary>
        /// Sms by email
        /// </summary>
        SmsByEmail              = 1 << 10,      // 0000 0100 0000 0000 - 1024

        /// <summary>
        /// API SMS by text
        /// </summary>
        SmsByTextAPI            = 1 << 11,      // 0000 1000 0000 0000 - 2048
        /// <summary>
        /// API SMS by XML
        /// </summary>
        SmsByXmlAPI             = 1 << 12,      // 0001 0000 0000 0000 - 4096

		/// <summary>
		/// SMS web client access
		/// </summary>
		SMSWebClientAccess      = 1 << 13
    }
}
