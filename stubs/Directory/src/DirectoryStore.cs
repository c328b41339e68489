// Stand-in for the maker's separate directory server (the LANDETRO/TALNOVO directory), not the real thing.
// This file holds its store: users, groups, memberships, password hashes and reset tokens, kept in the
// XML file <root>directory.xml (DataContractSerializer), read and written whole on every operation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using LANDETRO.Directory.Data;
using LANDETRO.DorneNix.Common;

namespace Directory.StandIn
{
    /// <summary>
    /// The whole directory as stored in &lt;root&gt;directory.xml. Object guids are kept in the
    /// directory's native form: 32 lower-case hex digits in the byte order of Guid.ToByteArray.
    /// </summary>
    [DataContract(Name = "Directory", Namespace = "")]
    internal class DirectoryStore
    {
        /// <summary>The users.</summary>
        [DataMember(Order = 1)]
        public List<UserRecord> Users { get; set; }

        /// <summary>The groups with their members.</summary>
        [DataMember(Order = 2)]
        public List<GroupRecord> Groups { get; set; }

        /// <summary>The store file in the product root.</summary>
        public static string StoreFile
        {
            get { return FMDirectory.GetRootDirectory() + "directory.xml"; }
        }

        /// <summary>Reads the store file; an empty directory when there is none yet.</summary>
        public static DirectoryStore Load()
        {
            DirectoryStore store = null;
            if (File.Exists(StoreFile))
            {
                using (FileStream stream = File.OpenRead(StoreFile))
                {
                    store = (DirectoryStore)new DataContractSerializer(typeof(DirectoryStore)).ReadObject(stream);
                }
            }

            store = store ?? new DirectoryStore();
            store.Users = store.Users ?? new List<UserRecord>();
            store.Groups = store.Groups ?? new List<GroupRecord>();
            foreach (GroupRecord group in store.Groups)
            {
                group.Members = group.Members ?? new List<string>();
            }

            return store;
        }

        /// <summary>Writes the whole store to the store file.</summary>
        public void Save()
        {
            using (XmlWriter writer = XmlWriter.Create(StoreFile, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(DirectoryStore)).WriteObject(writer, this);
            }
        }

        /// <summary>
        /// The native form of a guid given either natively (32 hex digits, Guid.ToByteArray order)
        /// or in any form Guid.TryParse reads (e.g. hyphenated); null when it is neither.
        /// </summary>
        public static string ToNative(string guid)
        {
            string text = (guid ?? string.Empty).Trim();
            Guid parsed;
            if (text.Length == 32 && text.All(Uri.IsHexDigit))
            {
                return text.ToLowerInvariant();
            }

            return Guid.TryParse(text, out parsed) ? ToNative(parsed) : null;
        }

        /// <summary>The native form of a guid: its bytes (Guid.ToByteArray) as lower-case hex.</summary>
        public static string ToNative(Guid guid)
        {
            return string.Concat(guid.ToByteArray().Select(b => b.ToString("x2")));
        }
    }

    /// <summary>A user with its password hash and its pending reset token.</summary>
    [DataContract(Name = "User", Namespace = "")]
    internal class UserRecord
    {
        private static readonly RandomNumberGenerator Random = new RNGCryptoServiceProvider();

        /// <summary>The user's fields; Password is always empty here.</summary>
        [DataMember(Order = 1)]
        public User User { get; set; }

        /// <summary>The random salt of the password hash (base64).</summary>
        [DataMember(Order = 2)]
        public string Salt { get; set; }

        /// <summary>SHA-256 of the salt followed by the UTF-8 password (base64).</summary>
        [DataMember(Order = 3)]
        public string Hash { get; set; }

        /// <summary>The pending reset token, or null.</summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string Token { get; set; }

        /// <summary>When the pending reset token was made (UTC).</summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public DateTime TokenCreated { get; set; }

        /// <summary>Stores a new salt and the hash of the given password.</summary>
        public void SetPassword(string password)
        {
            Salt = Convert.ToBase64String(RandomBytes(16));
            Hash = HashOf(password);
        }

        /// <summary>Whether the given password is the stored one.</summary>
        public bool CheckPassword(string password)
        {
            return password != null && Hash != null && Salt != null && HashOf(password) == Hash;
        }

        /// <summary>Random bytes from the cryptographic generator.</summary>
        public static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            Random.GetBytes(bytes);
            return bytes;
        }

        private string HashOf(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] input = Convert.FromBase64String(Salt).Concat(Encoding.UTF8.GetBytes(password)).ToArray();
                return Convert.ToBase64String(sha.ComputeHash(input));
            }
        }
    }

    /// <summary>A group with the native guids of its members (users and groups).</summary>
    [DataContract(Name = "Group", Namespace = "")]
    internal class GroupRecord
    {
        /// <summary>The group's fields.</summary>
        [DataMember(Order = 1)]
        public Group Group { get; set; }

        /// <summary>The native guids of the members.</summary>
        [DataMember(Order = 2)]
        public List<string> Members { get; set; }
    }
}
