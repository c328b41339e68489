using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


namespace LANDETRO.Directory.Data
{
    /// <summary>Holds the settings for connecting to active directory.</summary>
    [Serializable]
    public class ADSettings
    {
        #region Properties
        /// <summary>The plain or encrypted text port for connecting to active directory</summary>
        public int PortNumber;

        /// <summary>The secure sockets layer (SSL) port for connecting to active directory.</summary>
        public int PortNumberSSL;

        /// <summary>The small and/or fully qualified domain name of the host computer.</summary>
        public string Hostname;

        /// <summary>The distinguished name of this object's parent.</summary>
        public string BaseDN;

        /// <summary>Allows connections issued between an client and a server to be encrypted to prevent malicious interception.</summary>
        public bool SSLEnabled;

        /// <summary>
        /// Each cached path is built on first read and never rebuilt. Later changes to Hostname,
        /// the ports, SSLEnabled or BaseDN do not reach a path already read. XmlSerializer skips
        /// these private fields and the get-only properties.
        /// </summary>
        private string applicationURL;
        private string rootDSE;
        private string baseLdapPath;

        /// <summary>The complete URL for attaching to the root of the Active Directory.</summary>
        public string RootDSE
        {
            get
            {
                if (string.IsNullOrEmpty(rootDSE))
                {
                    var sb = new StringBuilder();
                    sb.Append(BaseLdapPath);
                    sb.Append("RootDSE");

                    rootDSE = sb.ToString();
                }

                return rootDSE;
            }
        }

        /// <summary>The full URL to the base distinguished name in Active Directory.</summary>
        public string ApplicationURL
        {
            get
            {
                if (string.IsNullOrEmpty(applicationURL))
                {
                    var sb = new StringBuilder();
                    sb.Append(BaseLdapPath);
                    sb.Append(BaseDN);

                    applicationURL = sb.ToString();
                }

                return applicationURL;
            }
        }

        /// <summary>Builds and returns the proper connection URI for active directory based on SLL enablement.</summary>
        public string BaseLdapPath
        {
            get
            {
                if (string.IsNullOrEmpty(baseLdapPath))
                {
                    var sb = new StringBuilder();

                    if (!Hostname.StartsWith(@"LDAP://"))
                    {
                        sb.Append(@"LDAP://");
                        sb.Append(Hostname);
                    }
                    else
                    {
                        sb.Append(Hostname);
                    }

                    if (!Hostname.EndsWith(":"))
                    {
                        sb.Append(":");
                        sb.Append(ActivePortNumber);
                    }
                    else
                    {
                        sb.Append(ActivePortNumber);
                    }
                    sb.Append(@"/");

                    baseLdapPath = sb.ToString();
                }

                return baseLdapPath;
            }
        }

        /// <summary>Returns the secure sockets layer (SSL) port for connecting to active directory depending on if SSLEnabled is true or not.</summary>
        public int ActivePortNumber
        {
            get
            {
                // The port is chosen on every read, but BaseLdapPath keeps the port from its first
                // read.
                return SSLEnabled ? PortNumberSSL : PortNumber;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>Reads the specified file for an ADSettings object using xml serialization.</summary>
        /// <param name="filePath">Path to XML file containing the serialized object.</param>
        /// <returns>ADSettings based on the read serialized object.</returns>
        public static ADSettings Read(string filePath)
        {
            // DTDs are ignored and no resolver is set, so external references in the file are not
            // fetched. A missing file throws, and malformed XML throws InvalidOperationException.
            ADSettings settings;
            var serializer = new XmlSerializer(typeof(ADSettings));

            using (var reader = new StreamReader(filePath))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                settings = (ADSettings)serializer.Deserialize(xmlReader);
            }

            return settings;
        }

        /// <summary>Writes the given ADSettings to a file using xml serialization.</summary>
        /// <param name="settings">The ADSettings that we wish to write to the file.</param>
        /// <param name="filePath">Path to XML file that you wish to write to.</param>
        public static void Write(ADSettings settings, string filePath)
        {
            // A null settings writes nothing and leaves any existing file untouched. Otherwise
            // StreamWriter overwrites the file.
            if (settings != null)
            {
                var serializer = new XmlSerializer(typeof(ADSettings));

                using (var writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, settings);
                }
            }
        }
        #endregion
    }
}
