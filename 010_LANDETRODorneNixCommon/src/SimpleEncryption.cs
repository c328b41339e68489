namespace LANDETRO.DorneNix.Common {
    /// <summary>
    /// Class holding the algorithm to handle encryption/decryption.
    /// </summary>
    public class SimpleEncryption {
                private static string s_szKey = "SIMPLE_ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// Reads the input as pairs of characters. The first gives a range of 0 to 2, where 3 is
        /// folded into 2, and the second gives an offset, so each byte is range*90+offset. For
        /// example "\"#" gives 1*90+2=92. The key is then subtracted cyclically. A trailing odd
        /// character is ignored, and a null input throws.
        /// </summary>
        public static string SimpleDecrypt (string szEncData) {
            int iKeyIndex = 0;
            int valuesread = 0;

            int valRes, val;
            byte b;
            // Loop thru whole string, decode value pairs
            string szResult = "";
			while (valuesread < szEncData.Length) 
			{
				valRes = (szEncData[valuesread++] - '!') & 0x03;
				if (valuesread == szEncData.Length) 
                    break;
				val = szEncData[valuesread++] - '!';
				if (valRes == 3) 
                    valRes = 2;
				// Byte arithmetic wraps modulo 256, both here and in the subtraction below.
				b = (byte)(valRes*90 + val);
				if (s_szKey.Length != 0) 
				{
					b -= (byte)s_szKey[iKeyIndex++];	// Decrypt

					if (iKeyIndex == s_szKey.Length) 
						iKeyIndex = 0;
				}
				szResult += (char)b;
			}
			return szResult;
        }
    };
}
