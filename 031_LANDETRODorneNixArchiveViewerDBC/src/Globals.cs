using System;

namespace LANDETRO.DorneNix.ArchiveViewer.DBConnection
{
    // Keep this in an internal class to be used from our assemblies.
    public enum ArchiveDatabaseType { MSAccess, MSSQL };

    /// <summary>
    /// Registry locations, file names and fallback values shared by the configuration readers.
    /// </summary>
    internal static class Globals
    {
        public const String REGISTRY_FM = @"SOFTWARE\LANDETRO Fax & Voice\DorneNix";
        public const String REGISTRY_FMCONFIG = @"SOFTWARE\LANDETRO Fax & Voice\DorneNix\Config";

        public const String REGISTRYKEY_PATH = @"PATH";
        public const String REGISTRYKEY_DBPATH = @"DBPATH";
        public const String REGISTRYKEY_MAJORVER = @"MajorVer";
        public const String REGISTRYKEY_XMLAPIFOLDER = @"XMLAPIFolder";
        public const String REGISTRYKEY_LANGUAGE = @"language";

        public const String CONFIG_NAME = @"fmdb_rul.mdb";
        public const string CONFIG_ARCHIVENAME = "config.mdb";
        public const String XMLAPIDEFAULTFOLDER = @"XMLAPI";
        /// <summary>
        /// The trailing separator is kept so that Path.Combine yields a folder path ending in a
        /// separator.
        /// </summary>
        public const String WSAPIPICKUPFOLDER = @"wsapi\out\";
        public const String DEFAULT_LANGUAGE = @"english";
        public const String DEFAULT_LICENSEKEY = @"Evaluation";
        /// <summary>
        /// Both path defaults point at the parent of the working directory, so relative lookups
        /// depend on where the process starts.
        /// </summary>
        public const String DEFAULT_PATH = @"..";
        public const String DEFAULT_DBPATH = @"..";
    }
}
