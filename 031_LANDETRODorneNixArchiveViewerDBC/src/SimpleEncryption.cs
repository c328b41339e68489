namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    /// <summary>
    /// Decodes text stored as pairs of printable characters, each pair yielding one byte less the
    /// next key character.
    /// </summary>
    class SimpleEncryption
    {
        private static string szKey = @"{B00BIE5A-6B36-453b-95E4-B00B1E5C82E5}";

        public static string SimpleDecrypt(string szEncData)
        {
            int dwKeyIndex = 0;
            int dwIndex = 0;

            string szData = "";

            int nFirst, nSecond;
            byte cChar;

            while (dwIndex < szEncData.Length)
            {
                // Subtraction binds before &, so this is (c - 33) & 3, and a high part of 3 is
                // then treated as 2.
                nFirst = szEncData[dwIndex++] - 33 & 3;
                // With an odd length, the final unpaired character is dropped.
                if (dwIndex == szEncData.Length)
                    break;

                nSecond = szEncData[dwIndex++] - 33;
                if (nFirst == 3) nFirst = 2;

                // For example, '#' and 'A' give 2 * 90 + 32 = 212 before the key is subtracted.
                // The byte subtraction wraps modulo 256.
                cChar = (byte)(nFirst * 90 + nSecond);

                if (szKey.Length != 0)
                {
                    cChar -= (byte)szKey[dwKeyIndex++];
                    // The key is reused cyclically for inputs longer than itself.
                    if (dwKeyIndex == szKey.Length)
                        dwKeyIndex = 0;
                }

                szData += (char)cChar;
            }

            return szData;
        }
    }
}
