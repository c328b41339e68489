using System;
using System.IO;
using LANDETRO.DorneNix.Common.ConnectionStrings;

namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// Connection details for a Jet OLE DB database file. User, password and database name do not
    /// apply and are always empty.
    /// </summary>
    public class AccessConnectionString : IConnectionString
    {
        #region Properties
        private string _path { get; set; }
        #endregion Properties

        #region IConnectionString

        public bool Locked { get; set; }
        public int NextWarningSize { get; set; }

        public AccessConnectionString(string path)
            : base()
        {
            // Setting URI throws if the file does not exist, so construction fails for a missing
            // file.
            this.URI = path;
        }

        public override string ToString()
        {
            return this.ConnectionString;
        }

        public EnumDataStoreType DataStoreType
        {
            get
            {
                return EnumDataStoreType.MSAccess;
            }
        }

        public string ConnectionString
        {
            get
            {
                return string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0}", _path);
            }
        }

        public string URI
        {
            get
            {
                return _path;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentException();
                }
                else if (!File.Exists(value))
                {
                    throw new System.ArgumentException();
                }

                _path = value;
            }
        }

        public string Password { get { return ""; } set { } }
        public string Database { get { return ""; } set { } }
        public string UserName { get { return ""; } set { } }

        /// <summary>
        /// Takes everything after the first "Source=" as the path, skipping URI's existence check.
        /// A null argument throws.
        /// </summary>
        public bool Parse(string connectionString)
        {
            bool returnValue = false;

            int index = connectionString.IndexOf("Source=");

            if (index != -1)
            {
                _path = connectionString.Substring(index + "Source=".Length);
                returnValue = true;
            }

            return returnValue;
        }
        #endregion IConnectionString
    }
}
