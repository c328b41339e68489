using System;
using System.IO;
using System.Linq;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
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
                byte b = (byte)(text[i] + key[i % key.Length]);
                sb.Append((char)('!' + b / 90)).Append((char)('!' + b % 90));
            }
            return sb.ToString();
        }

        [Fact]
        public void SavedArchiveConnectionComesBackFromTheStoreWithItsPasswordDecrypted()
        {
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
                File.WriteAllText(FMDirectory.GetRootDirectory() + "configdb.xml", store);
            }

            IConnectionString firebird = connections.Single(c => c.URI == database);
            Assert.Equal(EnumDataStoreType.FireBird, firebird.DataStoreType);
            Assert.Equal("archiver", firebird.UserName);
            Assert.Equal("s3cret", firebird.Password);
            Assert.Contains(connections, c => c.DataStoreType == EnumDataStoreType.MSSQL && c.Database == "FaxArchive" && c.Password == "pw");
        }

        [Fact]
        public void UserManagementDatabaseOpensEmbedded()
        {
            IConnectionString connection = DorneNixConfiguration.GetUserManagementConnection();

            using (var fb = new FbConnection(connection.ConnectionString))
            {
                fb.Open();
                Assert.Equal(System.Data.ConnectionState.Open, fb.State);
            }
        }

        [Fact]
        public void ConnectionStringsParseBackToTheSameValues()
        {
            var firebird = new FireBirdConnectionString("archiver", "/var/fax/archive.fdb", "pw1");
            var sql = new SQLConnectionString(@"db\SQLEXPRESS", "FaxArchive", "sa", "p w");
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var xml = new XMLConnectionString(folder);

            var firebirdBack = new FireBirdConnectionString(firebird.ConnectionString);
            var sqlBack = new SQLConnectionString(sql.ConnectionString);
            var xmlBack = new XMLConnectionString(Path.GetTempPath());
            xmlBack.Parse(xml.ConnectionString);

            Assert.Equal(new[] { "/var/fax/archive.fdb", "archiver", "pw1" }, new[] { firebirdBack.URI, firebirdBack.UserName, firebirdBack.Password });
            Assert.Equal(new[] { @"db\SQLEXPRESS", "FaxArchive", "sa", "p w" }, new[] { sqlBack.URI, sqlBack.Database, sqlBack.UserName, sqlBack.Password });
            Assert.Equal(folder, xmlBack.URI);
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void ArchiverConnectionStringKeepsUserAndPasswordAndAddsTheServicePath()
        {
            var archiver = new LANDETROArchiverConnectionString("https://archive.local/;fax;pw");

            var back = new LANDETROArchiverConnectionString(archiver.User, archiver.Password, archiver.URI);
            back.Parse(back.ConnectionString);

            Assert.Equal(new[] { "fax", "pw" }, new[] { back.User, back.Password });
            Assert.StartsWith("https://archive.local/_services/", archiver.URI);
            Assert.True(archiver.UsingSLL);
            Assert.False(new LANDETROArchiverConnectionString("http://archive.local/;fax;pw").UsingSLL);
        }

        [Fact]
        public void SimpleDecryptUndoesTheStoreEncoding()
        {
            Assert.Equal("Fax & Voice 2024!", SimpleEncryption.SimpleDecrypt(Encode("Fax & Voice 2024!")));
            Assert.Equal("", SimpleEncryption.SimpleDecrypt("!"));
        }
    }
}
