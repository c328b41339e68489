using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The COM interface for FMUserEx, which adds account state and password fields.
    /// </summary>
    [Guid("3E710655-7543-41E8-B33D-E061E832386B")]
    public interface IFMUserEx : IFMUser
    {
        /// <summary>
        /// Checks if the user account is expired or not
        /// </summary>
        bool IsExpired { get; set; }

        /// <summary>
        /// Checks if the account is revoked or locked out
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        /// This is the plain password value that is used when creating or updating a user.
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// Checked if password has not expiry date
        /// </summary>
        bool PasswordNeverExpires { get; set; }

        /// <summary>
        /// Checks if password must be changed
        /// </summary>
        bool PasswordMustBeChanged { get; set; }
    }
}
