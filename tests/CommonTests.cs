/*
 * Checks that archive connections saved to the installed configuration store read back with their
 * passwords decrypted. The test encodes passwords with Encode, saves one Firebird and one SQL
 * Server connection, and reads all archive connections back. It restores the store file before any
 * assertion runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LANDETRO.DorneNix.Common;
using LANDETRO.DorneNix.Common.ConnectionStrings;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 010 against the installed product root (install.sh seeds the registry and lays it out).
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// The inverse of SimpleEncryption.SimpleDecrypt, as the store's writer encodes passwords.
        /// </summary>
        static string Encode(string text)
        {
            const string key = "SIMPLE_ENCRYPTION_KEY_PLACEHOLDER";
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                // The cast to byte keeps only the low eight bits of the sum, so each character
                // shifts by its cycling key character modulo 256.
                byte b = (byte)(text[i] + key[i % key.Length]);
                // Each byte becomes two characters: quotient and remainder by 90, offset from '!';
                // for example 200 gives '#' then '5'.
                sb.Append((char)('!' + b / 90)).Append((char)('!' + b % 90));
            }
            return sb.ToString();
        }

        [Fact]
        public void SavedArchiveConnectionComesBackFromTheStoreWithItsPasswordDecrypted()
        {
            // A fresh GUID file name lets Single below match exactly this connection among any
            // already stored.
            string database = FMDirectory.GetRootDirectory() + @"archive\" + Guid.NewGuid() + ".fdb";
            // The installed store is put back afterwards: the archiver plug-in archives into every connection in it.
            string store = File.ReadAllText(FMDirectory.GetRootDirectory() + "configdb.xml");
            IConnectionString[] connections;
            try
            {
                DorneNixConfiguration.CreateNewArchiveConnectionString(new FireBirdConnectionString("archiver", database, Encode("s3cret")));
                DorneNixConfiguration.CreateNewArchiveConnectionString(new SQLConnectionString("sqlhost", "FaxArchive", "sa", Encode("pw")));
                connections = DorneNixConfiguration.GetArchiveConnections(false, true);
            }
            finally
            {
                // This runs even if saving or reading throws, so the shared store is never left
                // modified.
                File.WriteAllText(FMDirectory.GetRootDirectory() + "configdb.xml", store);
            }

            IConnectionString firebird = connections.Single(c => c.URI == database);
            Assert.Equal(EnumDataStoreType.FireBird, firebird.DataStoreType);
            Assert.Equal("archiver", firebird.UserName);
            Assert.Equal("s3cret", firebird.Password);
            // The SQL entry has no unique field, so it is only checked to be present.
            Assert.Contains(connections, c => c.DataStoreType == EnumDataStoreType.MSSQL && c.Database == "FaxArchive" && c.Password == "pw");
        }
    }
}
