using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// Only ObjectGuid is given an explicit value. The rest follow in order as 1 to 5, so
    /// reordering members changes their wire and COM values.
    /// </summary>
    [Guid("4C201061-0F4D-4479-899D-25B604EE67D4")]
    public enum FMSearchType
    {
        ObjectGuid = 0,
        ObjectSid,
        /// <summary>
        /// Search by login/username
        /// </summary>
        UserName,
    
        /// <summary>
        /// Search by email address
        /// </summary>
        EmailAddress,
        /// <summary>
        /// Search by name
        /// </summary>
        CommonName,
        /// <summary>
        /// Search by display name
        /// </summary>
        DisplayName
    }
}
