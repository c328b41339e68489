using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text;
using LANDETRO.Common.UserManagement.AD;
using LANDETRO.Common.UserManagement.TALNOVO;
using LANDETRO.Directory.Base;

namespace LANDETRO.DorneNix.UserManagement.Service
{
    /// <summary>
    /// The users and groups of the machine's Active Directory domain (UserMode AD), read through
    /// System.DirectoryServices and converted with the directory helpers of LANDETRO.Directory.Base.
    /// </summary>
    internal static class ActiveDirectory
    {
        private const string ObjectsFilter = "(|(&(objectCategory=person)(objectClass=user))(objectClass=group))";

        /// <summary>
        /// The user or group with the given object guid (hyphenated) or Sid, or null.
        /// </summary>
        public static AdObject Find(string id)
        {
            Guid guid;
            string filter = Guid.TryParse(id, out guid)
                ? "(objectGUID=" + Escape(guid.ToByteArray()) + ")"
                : "(objectSid=" + Escape(Sid(id)) + ")";
            return Search("(&" + ObjectsFilter + filter + ")").FirstOrDefault();
        }

        public static List<AdObject> All()
        {
            return Search(ObjectsFilter);
        }

        /// <summary>
        /// The groups the object is a direct member of.
        /// </summary>
        public static List<AdGroup> GroupsOf(string id)
        {
            return Linked(id, "memberOf").OfType<AdGroup>().ToList();
        }

        /// <summary>
        /// The direct members of the group.
        /// </summary>
        public static List<AdObject> MembersOf(string groupId)
        {
            return Linked(groupId, "member");
        }

        /// <summary>
        /// True when the domain accepts the user name and password.
        /// </summary>
        public static bool ValidateCredentials(string username, string password)
        {
            try
            {
                using (DirectoryEntry entry = new DirectoryEntry(Root.Path, username, password, AuthenticationTypes.Secure))
                {
                    return entry.NativeObject != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static DirectoryEntry Root
        {
            get { return new DirectoryEntry(); }
        }

        private static List<AdObject> Search(string filter)
        {
            List<AdObject> found = new List<AdObject>();
            using (DirectorySearcher searcher = new DirectorySearcher(Root, filter))
            using (SearchResultCollection results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    found.Add(Convert(result.GetDirectoryEntry()));
                }
            }

            return found;
        }

        /// <summary>
        /// The objects named by the distinguished names in the given property of the object.
        /// </summary>
        private static List<AdObject> Linked(string id, string property)
        {
            List<AdObject> linked = new List<AdObject>();
            using (DirectorySearcher searcher = new DirectorySearcher(Root, "(objectGUID=" + Escape(new Guid(id).ToByteArray()) + ")", new[] { property }))
            {
                SearchResult result = searcher.FindOne();
                if (result != null)
                {
                    foreach (object dn in result.Properties[property])
                    {
                        linked.Add(Convert(new DirectoryEntry("LDAP://" + dn)));
                    }
                }
            }

            return linked;
        }

        private static AdObject Convert(DirectoryEntry entry)
        {
            using (entry)
            {
                if (entry.SchemaClassName == "group")
                {
                    return entry.ConvertToGroup().ToAdGroup();
                }

                return entry.ConvertToUser().ToAdUserEx();
            }
        }

        private static byte[] Sid(string sid)
        {
            SecurityIdentifier identifier = new SecurityIdentifier(sid);
            byte[] bytes = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// A binary value in the escaped form of an LDAP filter: \xx per byte.
        /// </summary>
        private static string Escape(byte[] value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (byte b in value)
            {
                escaped.AppendFormat("\\{0:x2}", b);
            }

            return escaped.ToString();
        }
    }
}
