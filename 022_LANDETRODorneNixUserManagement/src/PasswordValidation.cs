using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
	/// <summary>
	/// Values start at 2001 and are contiguous. Only PasswordValid means the password was accepted.
	/// </summary>
	[Guid("05A563D8-2CFA-4666-A21E-F60A6F7513C6")]
	public enum PasswordValidation
	{
		/// <summary>
		/// The password matches an entry in the user's password history.
		/// </summary>
		PasswordHistConflict = 2001,
		PasswordTooShort = 2002,
		PasswordTooLong = 2003,
		PasswordNotComplexEnough = 2004,
		PasswordFailedPolicy = 2005,
		PasswordValid = 2006,
		/// <summary>
		/// Validation could not be carried out, which is different from the password being
		/// rejected.
		/// </summary>
		PasswordCouldNotBeValidated = 2007
	}
}
