using System.Text;

namespace LANDETRO.DorneNix.Utilities.Extensions
{
    /// <summary>
    /// Byte array conversions.
    /// </summary>
    public static class ByteExtensions
    {
        /// <summary>
        /// Two hex digits per byte, e.g. "0AFF".
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="upperCase">True for A-F, false for a-f.</param>
        public static string ToHex(this byte[] bytes, bool upperCase)
        {
            string format = upperCase ? "X2" : "x2";
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                text.Append(b.ToString(format));
            }
            return text.ToString();
        }
    }
}
