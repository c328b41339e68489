using System;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Win32;

namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// Connection settings for the embedded Firebird store. User, password and path must be
    /// non-null, whichever constructor is used.
    /// </summary>
    public class FireBirdConnectionString : IConnectionString
    {
        public string User { get; set; }
        public string Password { get; set; }
        public bool Locked { get; set; }
        public int NextWarningSize { get; set; }

        private string _path;

        public FireBirdConnectionString(string user, string path, string password)
        {
            if (user == null || password == null)
            {
                throw new Exception();
            }
            URI = path;
            User = user;
            Password = password;
        }

        public FireBirdConnectionString(string conn)
        {
            if (!Parse(conn))
            {
                throw new Exception("Failed to parse connection string.");
            }
        }

        public override string ToString()
        {
            return ConnectionString;
        }
        public EnumDataStoreType DataStoreType
        {
            get { return EnumDataStoreType.FireBird; }
        }

        /// <summary>
        /// Rebuilt on every read. The client library path is the product root directory followed by
        /// "fbembed.dll", so the root string must already end with a separator.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                var toRet = new StringBuilder(50);
                var fmbasepath = FMDirectory.GetRootDirectory();

                toRet.Append("User ID="); 
                toRet.Append(User);
                toRet.Append(";Password=");
                toRet.Append(Password);
                toRet.Append(";Initial Catalog=");
                toRet.Append(URI.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                // Fixed options: embedded server on localhost, SQL dialect 3, pooled connections
                // and UTF8. Only user, password and catalog come from this object.
                toRet.Append(";DataSource=localhost;Server Type=Embedded;Dialect=3;Pooling=True;Connection Lifetime=15;Charset=UTF8");
                // Named, and not enlisted in an ambient transaction.
                toRet.Append(";Application Name=DorneNix;Enlist=false");
                toRet.Append(@";client library=");
                toRet.Append(fmbasepath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                toRet.Append("fbembed.dll");
            

                return toRet.ToString();
            }
        }

        /// <summary>
        /// Firebird has no separate database name; the catalog path lives in URI. Reads always give
        /// an empty string, and writes are ignored.
        /// </summary>
        public string Database
        {
            get { return ""; }
            set{}
        }

        public string UserName
        {
            get { return User; }
            set { User = value; }
        }

        /// <summary>
        /// Holds the database file path, used as "Initial Catalog" in ConnectionString.
        /// </summary>
        public string URI
        {
            get { return _path; }
            set
            {
                if (value == null)
                {
                   throw new ArgumentException();
                }
                _path = value;
            }
        }

        /// <summary>
        /// Only database, user ID and password are read; any other keys in the input are dropped.
        /// Always returns true, so a malformed string surfaces as an exception from
        /// FbConnectionStringBuilder.
        /// </summary>
        public bool Parse(string connectionstring)
        {
            var fbConnectionStringBuilder = new FbConnectionStringBuilder(connectionstring);

            URI = fbConnectionStringBuilder.Database;
            User = fbConnectionStringBuilder.UserID;
            Password = fbConnectionStringBuilder.Password;

            return true;
        }
    }
}
