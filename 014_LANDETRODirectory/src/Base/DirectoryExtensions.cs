using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using LANDETRO.Directory.Data;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Helpers for reading and writing DirectoryEntry and SearchResult properties and for turning
    /// entries into User and Group objects.
    /// </summary>
    public static class DirectoryExtensions
    {
        #region Variables
        private const string Category = "LANDETRODirectory";
        private const int UF_LOCKOUT = 16;
        private const int UF_PASSWORD_EXPIRED = 8388608;
        private const int UF_DONT_EXPIRE_PASSWD = 65536;
        #endregion

        #region Extension Methods

        #region Using Statement for DirectoryEntry
        /// <summary>
        /// Runs action and then disposes de even when action throws; the exception still
        /// propagates. de cannot be used after this call.
        /// </summary>
        public static void UsingDirectoryEntry(this DirectoryEntry de, Action action)
        {
            try
            {
                action();
            }
            finally
            {
                de.Dispose();
            }
        }
        #endregion

        #region Add Property
        public static void AddProxyAddresses(this DirectoryEntry entry, List<string> proxyAddresses)
        {
            if (proxyAddresses != null)
            {
                entry.Properties["proxyAddresses"].AddRange(proxyAddresses.Select(item => item.StartsWith(@"smtp:") ? item : string.Format(@"{0}{1}", @"smtp:", item)).ToArray());
            }
        }

        /// <summary>
        /// Skips the write when the name or value is null or empty, so an empty value is never
        /// added.
        /// </summary>
        public static void AddProperty(this DirectoryEntry entry, string propertyName, string value)
        {
            if (!string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(value))
            {
                entry.Properties[propertyName].Add(value);
            }
        }

        /// <summary>
        /// default(DateTime) means no value and is skipped. Other values are stored in UTC, and
        /// ToUniversalTime treats an Unspecified kind as local time.
        /// </summary>
        public static void AddProperty(this DirectoryEntry entry, string propertyName, DateTime value)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (value != default(DateTime))
                {
                    entry.Properties[propertyName].Add(value.ToUniversalTime());
                }
            }
        }
        #endregion

        #region Set Properties
        /// <summary>
        /// Assigning Value replaces all existing values of the property with the single bool.
        /// </summary>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, bool value)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                entry.Properties[propertyName].Value = value;
            }
        }

        /// <summary>
        /// With optional false, a null or empty value changes nothing. With optional true, an empty
        /// value clears an existing property. A write happens only when the stored value differs
        /// from value.
        /// </summary>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, string value, bool optional = true)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (!string.IsNullOrEmpty(value) || optional)
                {
                    // Check if null or not existant. Must use AddProperty for these.
                    if (entry.Properties[propertyName] == null || entry.Properties[propertyName].Value == null)
                    {
                        // Nothing is stored yet. AddProperty ignores an empty value, so in that
                        // case the property stays absent.
                        AddProperty(entry, propertyName, value);
                    }
                    // Directory value != provided value, lets update it or clear it.
                    else if (!entry.Properties[propertyName].Value.Equals(value))
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            // Clear the value
                            entry.Properties[propertyName].Clear();
                        }
                        else
                        {
                            entry.Properties[propertyName].Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rules as the string overload, with default(DateTime) as the empty value.
        /// </summary>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, DateTime value, bool optional = true)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (!value.Equals(default(DateTime)) || optional)
                {
                    // Check if null or not existant. Must use AddProperty for these.
                    if (entry.Properties[propertyName] == null || entry.Properties[propertyName].Value == null)
                    {
                        AddProperty(entry, propertyName, value.ToUniversalTime());
                    }
                    // Directory value != provided value, lets update it or clear it.
                    else if (!entry.Properties[propertyName].Value.Equals(value))
                    {
                        if (value == default(DateTime))
                        {
                            // Clear the value
                            entry.Properties[propertyName].Clear();
                        }
                        else
                        {
                            entry.Properties[propertyName].Value = value.ToUniversalTime();
                        }
                    }
                }
            }
        }
        #endregion

        #region Get Properties
        /// <summary>
        /// Returns the first value as text. The result is empty when the name is empty or the
        /// property has no values, and any later values of a multi-valued property are ignored.
        /// </summary>
        public static string GetProperty(this SearchResult entry, string propertyName)
        {
            var value = string.Empty;
            if (!string.IsNullOrEmpty(propertyName))
            {
                if (entry.Properties[propertyName].Count > 0)
                {
                    var v = entry.Properties[propertyName][0].ToString();
                    value = (null == v) ? string.Empty : v.ToString();
                }
            }

            return value;
        }

        /// <summary>
        /// Value holds an object array when the property has several values, so use this for
        /// single-valued properties. An absent property gives an empty string.
        /// </summary>
        public static string GetProperty(this DirectoryEntry entry, string propertyName)
        {
            var value = string.Empty;
            if (!string.IsNullOrEmpty(propertyName))
            {
                var v = entry.Properties[propertyName].Value;
                value = (null == v) ? string.Empty : v.ToString();
            }

            return value;
        }

        /// <summary>
        /// Converts with Convert.ChangeType to T's type code, so T must be a type Convert supports,
        /// and an unconvertible value throws. An absent property gives default(T), e.g. 0 for int.
        /// </summary>
        public static T GetProperty<T>(this DirectoryEntry entry, string propertyName)
        {
            T value = default(T);
            if (!string.IsNullOrEmpty(propertyName))
            {
                var newValue = entry.Properties[propertyName].Value;

                value = newValue == null ? default(T) : (T)Convert.ChangeType(newValue, Type.GetTypeCode(typeof(T)));
            }

            return value;
        }
        #endregion

        #region Update Properties
        public static void UpdateProxyAddresses(this DirectoryEntry entry, List<string> proxyAddresses)
        {
            List<string> unprefixedEmails = null;
            bool updateRequired = true;

            if (proxyAddresses != null)
            {
                unprefixedEmails = new List<string>();
                if (entry.Properties[@"proxyAddresses"] != null)
                {
                    foreach (object item in entry.Properties["proxyAddresses"])
                    {
                        string address = item.ToString().ToLower();

                        if (address.StartsWith(@"smtp:"))
                        {
                            unprefixedEmails.Add(address.Substring(5));
                        }
                    }
                }

                // An update is needed when a stored address is missing from the list or the counts
                // differ; e.g. stored {a,b} and given {a,b,c} differ by count. Non-smtp entries
                // are not counted.
                updateRequired = !unprefixedEmails.TrueForAll(item => proxyAddresses.IndexOf(item) != -1) || unprefixedEmails.Count != proxyAddresses.Count;
            }

            if (updateRequired)
            {
                // clear unreceived entries
                if (unprefixedEmails != null && unprefixedEmails.Count > 0)
                {
                    // The values are copied to a list first because removing from the collection
                    // during its own enumeration would break the loop. Entries starting with smtp:
                    // in any case are removed, and other prefixes stay.
                    foreach (object item in entry.Properties["proxyAddresses"].Cast<object>().ToList())
                    {
                        if (item.ToString().ToLower().StartsWith(@"smtp:"))
                        {
                            entry.Properties["proxyAddresses"].Remove(item);
                        }
                    }
                }

                // add prefix to unreceived entries
                AddProxyAddresses(entry, proxyAddresses);
            }
        }
        #endregion

        #region Entry Helper(s)
        /// <summary>
        /// Writes the objectGuid bytes in stored order as two lowercase hex digits each, so 16
        /// bytes give 32 characters with no dashes. This is not the text new Guid(bytes).ToString()
        /// produces, because that reorders the first eight bytes and adds dashes. The method throws
        /// when objectGuid is absent.
        /// </summary>
        public static string ConvertedGuid(this DirectoryEntry entry)
        {
            var value = (Array)entry.Properties["objectGuid"][0];
            StringBuilder ID = new StringBuilder(value.Length);

            foreach (byte b in value)
            {
                ID.AppendFormat("{0:x2}", b);
            }

            return ID.ToString();
        }

        /// <summary>
        /// Returns DateTime.MinValue when pwdLastSet is missing or zero, or when anything in the
        /// search fails, because every exception is swallowed. Any other result is in local time
        /// from FromFileTime.
        /// </summary>
        public static DateTime GetLastPwdSet(this DirectoryEntry entry)
        {
            DateTime dtPwdLastSet = DateTime.MinValue;

            try
            {
                //Use this to force base scope in the search.
                DirectorySearcher strctPwdSearcher = new DirectorySearcher(entry, "(objectClass=*)", new[] { "pwdLastSet" });

                // pwdLastSet is read through a search because entry.Properties exposes this
                // large-integer attribute as a COM object, while a search result gives a long.
                strctPwdSearcher.SearchScope = SearchScope.Base;

                SearchResult sr = null;
                using (SearchResultCollection src = strctPwdSearcher.FindAll())
                {
                    if (src.Count > 0)
                    {
                        sr = src[0];
                    }
                }

                if (sr != null)
                {
                    long pwdLastSetRaw = 0;
                    if (sr.Properties.Contains("pwdLastSet"))
                    {
                        // The value counts 100-nanosecond ticks since 1601 UTC. A value of 0 means
                        // the password must be changed at next logon.
                        pwdLastSetRaw = (long)sr.Properties["pwdLastSet"][0];

                        if (pwdLastSetRaw > 0)
                        {
                            dtPwdLastSet = DateTime.FromFileTime(pwdLastSetRaw);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return dtPwdLastSet;
        }

        /// <summary>Converts a DirectoryEntry instance to instance derived from Entry with appropriate fields from the DirectoryEntry Properties.</summary>
        /// <param name="entry">The DirectoryEntry to convert</param>
        /// <returns>An instance derived from LANDETROEntry or null.</returns>
        public static User ConvertToUser(this DirectoryEntry entry)
        {
            User user = null;

            try
            {
                if (entry != null)
                {
                    // Create User
                    user = new User();

                    user.Username = entry.GetProperty("name");
                    user.DisplayName = entry.GetProperty("landetroDisplayName");
                    user.EmailAddress = entry.GetProperty("mail");
                    user.Description = entry.GetProperty("description");

                    user.Department = entry.GetProperty("department");
                    user.Address = entry.GetProperty("postalAddress");
                    user.Office = entry.GetProperty("physicalDeliveryOfficeName");
                    user.Title = entry.GetProperty("title");
                    user.Phone = entry.GetProperty("telephoneNumber");
                    user.Fax = entry.GetProperty("facsimileTelephoneNumber");
                    user.FirstName = entry.GetProperty("givenName");
                    user.LastName = entry.GetProperty("sn");
                    user.Company = entry.GetProperty("company");
                    user.Mobile = entry.GetProperty("mobile");

                    // MinValue covers both pwdLastSet = 0 and a failed read, so a read failure
                    // also reports PasswordMustBeChanged.
                    user.PasswordMustBeChanged = entry.GetLastPwdSet().Equals(DateTime.MinValue);

                    //userAccountControl flags that require additional checking
                    string flagName = "msDS-User-Account-Control-Computed";

                    // Refresh the cache to retrieve new data or else we wont see updated loack outs correctly.
                    entry.RefreshCache(new[] { flagName, "userAccountControl" });

                    // We get flags cached at runtime
                    int dFlagValue = entry.GetProperty<int>(flagName);

                    // lock out flag
                    if ((dFlagValue & UF_LOCKOUT) == UF_LOCKOUT)
                    {
                        // Lockout and expiry come from the computed attribute. When that attribute
                        // is absent it reads as 0, and no flag is set.
                        user.IsLocked = true;
                    }

                    // password expiration 
                    if ((dFlagValue & UF_PASSWORD_EXPIRED) == UF_PASSWORD_EXPIRED)
                    {
                        user.IsExpired = true;
                    }

                    // password never expires
                    if ((entry.GetProperty<int>("userAccountControl") & UF_DONT_EXPIRE_PASSWD) == UF_DONT_EXPIRE_PASSWD)
                    {
                        // This flag is read from the stored userAccountControl, not from the
                        // computed attribute.
                        user.PasswordNeverExpires = true;
                    }

                    // Get [Proxy Email Addresses]
                    user.ProxyAddresses = new List<string>();
                    if (entry.Properties["proxyAddresses"] != null)
                    {
                        string address;
                        foreach (object item in entry.Properties["proxyAddresses"])
                        {
                            address = item.ToString().ToLower();

                            if (address.StartsWith("smtp:"))
                            {
                                user.ProxyAddresses.Add(address.Substring(5));
                            }
                        }
                    }

                    // Throws when objectGuid is absent. The catch rethrows, so the caller gets the
                    // exception instead of a partial User.
                    user.ObjectGuid = entry.ConvertedGuid();
                }
            }
            catch (Exception)
            {
                throw;
            }

            return user;
        }

        /// <summary>Converts a DirectoryEntry instance to instance of a Group with appropriate fields from the DirectoryEntry Properties.</summary>
        /// <param name="entry">The DirectoryEntry to convert</param>
        /// <returns>An instance derived from LANDETROEntry or null.</returns>
        public static Group ConvertToGroup(this DirectoryEntry entry)
        {
            Group group = null;

            try
            {
                // A null entry returns null instead of throwing.
                if (entry != null)
                {
                    // Create group
                    group = new Group();

                    group.Name = entry.GetProperty("name");
                    // Groups read displayName, while users read landetroDisplayName.
                    group.DisplayName = entry.GetProperty("displayName");
                    group.Description = entry.GetProperty("description");
                    group.EmailAddress = entry.GetProperty("mail");
                    group.ObjectGuid = entry.ConvertedGuid();

                    // Get [Proxy Email Addresses]
                    group.ProxyAddresses = new List<string>();
                    if (entry.Properties["proxyAddresses"] != null)
                    {
                        string address;
                        foreach (object item in entry.Properties["proxyAddresses"])
                        {
                            address = item.ToString().ToLower();

                            if (address.StartsWith("smtp:"))
                            {
                                group.ProxyAddresses.Add(address.Substring(5));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return group;
        }
        #endregion
        #endregion
    }
}
