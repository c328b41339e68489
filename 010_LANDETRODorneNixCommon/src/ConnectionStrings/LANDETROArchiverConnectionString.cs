using System;
using System.Linq;
using System.Text;

namespace LANDETRO.DorneNix.Common.ConnectionStrings
{
    /// <summary>
    /// Settings for the fax archive web service. They are serialised as "url;user;password" rather
    /// than key=value pairs.
    /// </summary>
    public class LANDETROArchiverConnectionString : IConnectionString
    {
        private const string ServiceNameSSL = "_services/FaxArchiveAssistantHttps.svc";
        private const string ServiceName = "_services/FaxArchiveAssistant.svc";

        public bool UsingSLL { get; private set; }

        public string User { get; set; }
        public string Password { get; set; }
        private string URL { get; set; }
        public bool Locked { get; set; }
        public int NextWarningSize { get; set; }
        
        public override string ToString()
        {
            return ConnectionString;
        }
        public LANDETROArchiverConnectionString(string user,string password, string url)
        {
            if (user == null || password == null)
            {
                throw new ArgumentException();
            }
            URI = url;
            User = user;
            Password = password;
        }
        public LANDETROArchiverConnectionString(string conn)
        {
            if (conn == null)
            {
                throw new ArgumentException();
            }
            if (!Parse(conn))
            {
                throw new Exception("Failed to parse connection string.");
            }
        }

        /// <summary>
        /// Emits the same three-field layout that Parse reads, with a trailing ';' after the
        /// password.
        /// </summary>
        public string ConnectionString 
        {
            get
            {
                var connectionString = new StringBuilder(50);
                connectionString.Append(URL);
                connectionString.Append(";");
                connectionString.Append(User);
                connectionString.Append(";");
                connectionString.Append(Password);
                connectionString.Append(";");

                return connectionString.ToString();
            }
        }
        public EnumDataStoreType DataStoreType
        {
            get { return EnumDataStoreType.MArc;}
        }

        public bool Parse(string connectionstring)
        {
            connectionstring += ";";

            bool exit = false;
            int state = 0;
            bool UsingSLL = false;
            string url = "";
            string user = "";
            string pw = "";
            foreach (char c in connectionstring)
            {
                if (c == ';')
                {
                    if (state == 2)
                    {
                        // The service suffix depends on whether the URL begins with "https". The
                        // match is case-sensitive.
                        UsingSLL = url.StartsWith("https");
                        string suffix = UsingSLL ? ServiceNameSSL : ServiceName;
                        if (!url.EndsWith(suffix))
                        {
                            url += suffix;
                        }
                        exit = true;
                        break;
                    }
                    else
                    {
                        state++;
                        continue;
                    }
                }

                switch (state)
                {
                    case 0:
                        url += c;
                        break;
                    case 1:
                        user += c;
                        break;
                    case 2:
                        pw += c;
                        break;
                    default:
                        break;
                }
            }
            // Properties are assigned only after all three fields have been read, so a partial
            // parse changes nothing.
            if (exit)
            {
                URL = url;
                User = user;
                Password = pw;
                this.UsingSLL = UsingSLL;
            }

            return exit;
        }

        /// <summary>
        /// Setting the URL also recomputes UsingSLL from the case-sensitive "https" prefix. Null is
        /// rejected.
        /// </summary>
        public string URI 
        {
            get { return URL; }
            set { if (value == null)
                {
                    throw new ArgumentException();
                }
                URL = value;
                
                if(URL.StartsWith("https"))
                {
                    UsingSLL = true;
                    return;
                }
                UsingSLL = false;

            } }

        /// <summary>
        /// The archive service has no database name. Reads always give an empty string, and writes
        /// are ignored.
        /// </summary>
        public string Database
        {
            get { return ""; }
            set {}
        }

        /// <summary>
        /// Writes are ignored; set User instead.
        /// </summary>
        public string UserName
        {
            get { return User; }
            set { }
        }
    }
}
