using System;

using System.IO;

using LANDETRO.DorneNix.Common.ConnectionStrings;


namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// Connection details for an XML store held in a directory. The connection string is just that
    /// directory path.
    /// </summary>
    public class XMLConnectionString : IConnectionString
    {
        #region Properties
        private string _path { get; set; }
        #endregion Properties

        #region IConnectionString
        public bool Locked { get; set; }
        public int NextWarningSize { get; set; }

        public XMLConnectionString(string path)
            : base()
        {
            // Setting URI creates the directory when it is absent, so construction can touch the
            // file system.
            this.URI = path;
        }

        public override string ToString()
        {
            return this.ConnectionString;
        }

        public string Password { get { return ""; } set { } }
        public string Database { get { return ""; } set { } }
        public string UserName { get { return ""; } set { } }

        public string ConnectionString
        {
            get
            {
                return _path;
            }
        }

        public EnumDataStoreType DataStoreType
        {
            get { return EnumDataStoreType.XML; }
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
                else if (!Directory.Exists(value))
                {
                    // attempt to create directory
                    Directory.CreateDirectory(value);
                }

                _path = value;
            }
        }

        /// <summary>
        /// A blank or whitespace string returns false without changing the path. Otherwise the
        /// whole string is used as the directory path, which may create it.
        /// </summary>
        public bool Parse(string connectionString)
        {
            if (!String.IsNullOrWhiteSpace(connectionString))
            {
                URI = connectionString;
                return true;
            }

            return false;
        }
        #endregion IConnectionString
    }
}
