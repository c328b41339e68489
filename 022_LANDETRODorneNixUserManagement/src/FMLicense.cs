using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// Zero is NotSet, so a default or unset value reads as not licensed.
    /// </summary>
    [Guid("D65CB41A-BAFC-4F8A-A580-9CFEBFF3689B")]
    public enum FMLicense
    {
        /// <summary>
        /// Not Set. It is evaluation anyway
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Evaluation version
        /// </summary>
        Evaluation = 1,

        /// <summary>
        /// Evaluation version expired
        /// </summary>
        EvaluationExpired = 2,

        /// <summary>
        /// Licenced version
        /// </summary>
        Licensed = 3
    }
}
