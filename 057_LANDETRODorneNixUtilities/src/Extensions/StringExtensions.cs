using System;

namespace LANDETRO.DorneNix.Utilities.Extensions
{
    /// <summary>
    /// String conversions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Parses a GUID; null or empty gives Guid.Empty.
        /// </summary>
        /// <param name="value">The GUID text.</param>
        public static Guid ToGuid(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Guid.Empty;
            }
            return new Guid(value);
        }
    }
}
