using System;
using System.IO;
using System.Text;

namespace LANDETRO.Common.UserManagement.TALNOVO
{
    internal static class DirectoryExtensions
    {
        /// <summary>
        /// Reuses GuidToNativeGuid because the byte swap it applies is its own inverse. Parsing the
        /// 32-digit hex as a Guid and emitting its bytes again restores the standard field order.
        /// An empty or null input gives an empty string, and a malformed one throws
        /// FormatException.
        /// </summary>
        public static string NativeGuidToGuid(this string nativeGuid)
        {
            if (string.IsNullOrEmpty(nativeGuid))
            {
                return string.Empty;
            }

            // The result is lower-case hyphenated text, e.g. "04030201060508070910111213141516"
            // becomes "01020304-0506-0708-0910-111213141516".
            return new Guid(GuidToNativeGuid(nativeGuid)).ToString();
        }

        /// <summary>
        /// Produces 32 lower-case hex digits in the byte order of Guid.ToByteArray. Null or empty
        /// input gives an empty string.
        /// </summary>
        public static string GuidToNativeGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return string.Empty;
            }

            // ToByteArray stores the first three groups little-endian. So "01020304-0506-0708-..."
            // yields the bytes 04 03 02 01 06 05 08 07, then the last eight bytes unchanged.
            var ba = new Guid(guid).ToByteArray();
            var hex = new StringBuilder(ba.Length);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static LANDETRO.Directory.Data.User ToTalnoVoUser(this AD.AdUserEx adUserEx)
        {
            var talnoVoUser = new LANDETRO.Directory.Data.User();
            // The directory record keeps the identifier in byte-order hex. ToAdUserEx converts it
            // back, so the two mappings must stay symmetric.
            talnoVoUser.ObjectGuid = DirectoryExtensions.GuidToNativeGuid(adUserEx.ObjectGuid);
            talnoVoUser.DisplayName = adUserEx.DisplayName;
            talnoVoUser.Description = adUserEx.Description;
            talnoVoUser.EmailAddress = adUserEx.EmailAddress;
            talnoVoUser.ProxyAddresses = adUserEx.ProxyAddresses;
            talnoVoUser.Username = adUserEx.UserName;
            talnoVoUser.Title = adUserEx.Title;
            talnoVoUser.FirstName = adUserEx.FirstName;
            talnoVoUser.LastName = adUserEx.LastName;
            talnoVoUser.Address = adUserEx.Address;
            talnoVoUser.Phone = adUserEx.Phone;
            talnoVoUser.Fax = adUserEx.Fax;
            talnoVoUser.Company = adUserEx.Company;
            talnoVoUser.Department = adUserEx.Department;
            talnoVoUser.Office = adUserEx.Office;
            talnoVoUser.Mobile = adUserEx.Mobile;
            talnoVoUser.IsExpired = adUserEx.IsExpired;
            talnoVoUser.IsLocked = adUserEx.IsLocked;
            talnoVoUser.Password = adUserEx.Password;
            talnoVoUser.PasswordNeverExpires = adUserEx.PasswordNeverExpires;
            talnoVoUser.PasswordMustBeChanged = adUserEx.PasswordMustBeChanged;
            return talnoVoUser;
        }

        public static LANDETRO.Directory.Data.Group ToTalnoVoGroup(this AD.AdGroup adGroup)
        {
            var talnoVoGroup = new LANDETRO.Directory.Data.Group();
            talnoVoGroup.ObjectGuid =  DirectoryExtensions.GuidToNativeGuid(adGroup.ObjectGuid);
            talnoVoGroup.Name = adGroup.CommonName;
            talnoVoGroup.DisplayName = adGroup.DisplayName;
            talnoVoGroup.Description = adGroup.Description;
            talnoVoGroup.EmailAddress = adGroup.EmailAddress;
            talnoVoGroup.ProxyAddresses = adGroup.ProxyAddresses;
            return talnoVoGroup;
        }

        public static AD.AdUserEx ToAdUserEx(this LANDETRO.Directory.Data.User user)
        {
            var adNetUser = new AD.AdUserEx();
            // ObjectType is set here because the directory record has no equivalent field to copy
            // from.
            adNetUser.ObjectType = ObjectType.User;
            adNetUser.ObjectGuid = NativeGuidToGuid(user.ObjectGuid);
            adNetUser.DisplayName = user.DisplayName;
            adNetUser.Description = user.Description;
            adNetUser.EmailAddress = user.EmailAddress;
            adNetUser.ProxyAddresses = user.ProxyAddresses;
            adNetUser.UserName = user.Username;
            adNetUser.Title = user.Title;
            adNetUser.FirstName = user.FirstName;
            adNetUser.LastName = user.LastName;
            adNetUser.Address = user.Address;
            adNetUser.Phone = user.Phone;
            adNetUser.Fax = user.Fax;
            adNetUser.Company = user.Company;
            adNetUser.Department = user.Department;
            adNetUser.Office = user.Office;
            adNetUser.Mobile = user.Mobile;
            adNetUser.IsExpired = user.IsExpired;
            adNetUser.IsLocked = user.IsLocked;
            adNetUser.Password = user.Password;
            adNetUser.PasswordNeverExpires = user.PasswordNeverExpires;
            adNetUser.PasswordMustBeChanged = user.PasswordMustBeChanged;
            return (adNetUser);
        }

        public static AD.AdGroup ToAdGroup(this LANDETRO.Directory.Data.Group group)
        {
            var adNetGroup = new AD.AdGroup();
            adNetGroup.ObjectType = ObjectType.Group;
            adNetGroup.ObjectGuid = NativeGuidToGuid(group.ObjectGuid);
            // Name and CommonName map to each other in both directions. Renaming one side needs
            // the same change in ToTalnoVoGroup.
            adNetGroup.CommonName = group.Name;
            adNetGroup.DisplayName = group.DisplayName;
            adNetGroup.Description = group.Description;
            adNetGroup.EmailAddress = group.EmailAddress;
            adNetGroup.ProxyAddresses = group.ProxyAddresses;
            return (adNetGroup);
        }
    }
}
