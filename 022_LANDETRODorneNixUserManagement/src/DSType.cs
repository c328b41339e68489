using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The numeric values are part of the COM and WCF contract. Keep them fixed when adding new
    /// members.
    /// </summary>
    [Guid("7F5E6A9D-B563-4664-8DA8-20C0D5E39B58")]
    public enum DSType
    {
        Unknown = 0,
        AD = 1,
        SMTPDB = 2,
        TALNOVO = 3
    }
}
