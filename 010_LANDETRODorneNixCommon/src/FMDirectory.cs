using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;

namespace LANDETRO.DorneNix.Common
{
    /// <summary>
    /// Install folders and settings taken from the 32-bit HKLM view of the registry.
    /// </summary>
    public static class FMDirectory
    {
        #region Private Members
        private const string FmRegistryUrlRoot   = @"Software\LANDETRO Fax & Voice\DorneNix";
        private const string FmRegistryUrlConfig = @"Software\LANDETRO Fax & Voice\DorneNix\Config";
        /// <summary>
        /// The root path is cached for the life of the process, so later registry changes are not
        /// seen.
        /// </summary>
        private static string s_cachedpath = null;
        #endregion

        private static RegistryKey GetRegKey()
        {
            // Forces the 32-bit view so a 64-bit process reads the same keys as the 32-bit server.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }
        /// <summary>
        /// Gets the FM root directory from the registry.
        /// </summary>
        /// <returns></returns>
        public static string GetRootDirectory()
        {  
            if (s_cachedpath != null)
                return s_cachedpath;

            string cleanDir;
            using (RegistryKey pathKey = GetRegKey().OpenSubKey(FmRegistryUrlRoot, false))
            {
                if (pathKey != null)
                    cleanDir = Convert.ToString(pathKey.GetValue("PATH", String.Empty));
                else
                    throw new Exception("Failed to load Registry Key");
            }

            cleanDir = cleanDir.Trim();
            if (!cleanDir.EndsWith("\\"))
            {
                cleanDir += "\\";
            }

            s_cachedpath = cleanDir;
            return s_cachedpath;
        }

        /// <summary>
        /// Gets the installed language.
        /// </summary>
        /// <returns></returns>
        public static string GetInstalledLanguage()
        {
            using (RegistryKey key = GetRegKey().OpenSubKey(FmRegistryUrlConfig, false))
            {
                if (key!=null)
                {
                    var lang = key.GetValue("language", "").ToString().ToLowerInvariant();

                    if (lang.Contains("english"))
                        return "EN";
                    else if (lang.Contains("german"))
                        return "DE";
                    else if (lang.Contains("spanish"))
                        return "ES";
                    else if (lang.Contains("italian"))
                        return "IT";
                    else
                        return "EN";
                }
                else
                    throw new Exception("Failed to load Registry Key");
            }          
        }

        /// <summary>
        /// Determines whether [is ignore SSL policy errors set].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is ignore SSL policy errors set]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.Exception">Failed to load Registry Key</exception>
        public static bool isIgnoreSSLPolicyErrorsSet()
        {
            using (RegistryKey key = GetRegKey().OpenSubKey(FmRegistryUrlConfig, false))
            {
                if (key != null)
                {
                    var value = key.GetValue("IgnoreSSLPolicyErrors", "");
                    if ((value != null) && (value.ToString().Trim() == "1"))
                        return true;
                    else
                        return false;
                }
                else
                    throw new Exception("Failed to load Registry Key");
            }
        }

        /// <summary>
        /// Gets the web URL.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception">Failed to load Registry Key</exception>
        public static string GetWebUrl()
        {
            using (RegistryKey key = GetRegKey().OpenSubKey(FmRegistryUrlConfig, false))
            {
                if (key != null)
                {
                    var url = key.GetValue("weburl","").ToString().ToLowerInvariant();

                    return url;
                }
                else
                    throw new Exception("Failed to load Registry Key");
            }
        }
        #region Properties

        public static string TemplatesDirectory
        {
            get { return FMDirectory.GetRootDirectory() + @"Data\Templates"; }
        }

        public static string PickupDirectory
        {
            get { return FMDirectory.GetRootDirectory() + @"in"; }
        }

        public static string ConfigurationDatabase
        {
            get { return FMDirectory.GetRootDirectory() + @"config.mdb"; }
        }

        public static string RegistryPath
        {
            get { return @"HKEY_LOCAL_MACHINE\" + FMDirectory.FmRegistryUrlRoot; }
        }

        public static string RegistryConfigPath
        {
            get { return @"HKEY_LOCAL_MACHINE\" + FMDirectory.FmRegistryUrlConfig; }
        }

        public static string ArchiveMigrationCache
        {
            get { return FMDirectory.GetRootDirectory() + @"archive\MigrationCache"; }
        }

        public static string ArchiveCacheDirectory
        {
            get { return FMDirectory.GetRootDirectory() + @"archive\DBCache"; }
        }

        public static string ReportingFirebirdDatabase
        {
            get { return FMDirectory.GetRootDirectory()+ @"archive\FM_REPORTING.FDB"; }
        }

        public static string UserManagementDatabase
        {
            get { return FMDirectory.GetRootDirectory() + @"data\databases\usrmng.fdb"; }
        }

        /// <summary>
        /// Throws NullReferenceException if the Config key is missing, and InvalidCastException if
        /// UserMode is not a DWORD. Values 3 and 4 map to enum members 2 and 3, so the registry
        /// number is not the enum value.
        /// </summary>
        public static EnumDSType DSType
        {
            get
            {
                using (RegistryKey key = GetRegKey().OpenSubKey(FmRegistryUrlConfig, false))
                {
                    int userMode = (int)key.GetValue("UserMode", 0);

                    switch(userMode)
                    {
                        case 1:
                            return EnumDSType.AD;
                        case 3:
                            return EnumDSType.SMTPDB;
                        case 4:
                            return EnumDSType.TALNOVO;
                        default:
                            return EnumDSType.Unknown;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to "gc" when the value is absent. Also throws if the Config key is missing.
        /// </summary>
        public static string ADOptions
        {
            get 
            {
                using (RegistryKey key = GetRegKey().OpenSubKey(FmRegistryUrlConfig, false))
                {
                    string value = (string)key.GetValue("ADOptions");

                    if (value == null)
                        value = "gc";

                    return value;
                }
            }
        }

        /// <summary>
        /// Gets the administration out folder. In case the folder doesn't exisits, it
        /// tries to create it
        /// </summary>
        /// <returns></returns>
        public static string AdministrationOutFolder
        {
            get 
            {
                var out_folder = FMDirectory.GetRootDirectory() + @"out\administration";
                if (!Directory.Exists(out_folder))
                    Directory.CreateDirectory(out_folder);
                return out_folder;
            }
        }
        #endregion
    }
}
