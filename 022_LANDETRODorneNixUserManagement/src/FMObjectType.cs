using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// Values are fixed for COM. The Email lines in each member's summary describe what
    /// EmailAddress holds for that object type.
    /// </summary>
    [Guid("B260CAC5-63FF-4B29-84F1-14F2DF3B1309")]
    public enum FMObjectType
    {
        /// <summary>
        /// Unknown User type
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Active Directory User
        /// Email : LANDETRO.DorneNix.UserManagement.AdUser
        /// </summary>
        AdUser = 1,
        /// <summary>
        /// Active Directory User or Group
        /// Email : LANDETRO.DorneNix.UserManagement.AdGroup
        /// </summary>
        AdGroup = 2,

        /// <summary>
        /// Embedded Directory Service (TALNOVO) User
        /// Email : Login name
        /// </summary>
        LandetroUser = 3,
        /// <summary>
        /// Embedded Directory Service (TALNOVO) Group
        /// Email : Empty
        /// </summary>
        LandetroGroup = 4
    }
}
