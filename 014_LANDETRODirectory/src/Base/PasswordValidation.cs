namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Result codes for a password check, numbered from 2001 so they stay apart from the WCF error
    /// codes in the 6100 range.
    /// </summary>
    public enum PasswordValidation : int
    {
        PasswordHistConflict = 2001,
        PasswordTooShort = 2002,
        PasswordTooLong = 2003,
        PasswordNotComplexEnough = 2004,
        PasswordFailedPolicy = 2005,
        PasswordValid = 2006,
        PasswordCouldNotBeValidated = 2007,
    }
}
