// Stand-in, not the real Exchange server: the mailboxes and public folders that Exchange Web Services
// would reach over HTTPS are kept in XML files under one store folder:
//   the folder named by the environment variable EWS_STANDIN_STORE, else <temp>/ews-standin
//   (Path.GetTempPath(), /tmp/ here).
// Each server is a subfolder named by its host (the host of ExchangeService.Url, e.g. mail.example.com);
// a URL whose host has no subfolder cannot be reached. In a server folder:
//   <address>.xml        a mailbox, e.g. ann@example.com.xml:
//                        <Mailbox Password="optional"> with its well-known folders (<Folder WellKnownName="Contacts" ...>)
//   PublicFolders.xml    the public folders: <PublicFolders> (the root folder) holding <Folder> elements
// A folder is <Folder DisplayName="..." FolderClass="IPF.Contact"> (IPF.Contact makes it a contacts folder),
// holding <Folder> and <Contact> elements. A contact is <Contact GivenName= Surname= CompanyName= Department=
// Subject=> (Subject defaults to "GivenName Surname") with <PhoneNumber Key="BusinessFax">number</PhoneNumber>
// (keys of PhoneNumberKey) and <EmailAddress Key="EmailAddress1">address</EmailAddress> elements.
// Folders and contacts without an Id attribute are given one when the store is first opened.
// A mailbox is reached with WebCredentials whose user name is its address, or the address' part before '@'
// (a "DOMAIN\" prefix is dropped); when the file has a Password, the password must match. Without
// credentials (UseDefaultCredentials) the mailbox is the address given to AutodiscoverUrl, else the
// process' user name, and no password is asked. Anything else is answered with HTTP 401.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// One request to the server: the mailbox and public folder files of the service's server,
    /// loaded when the request starts and written back by Save. Requests run one at a time.
    /// </summary>
    internal sealed class Store
    {
        private const string PublicFoldersFile = "PublicFolders.xml";
        private static readonly object Sync = new object();

        private readonly string _mailboxPath;
        private readonly string _publicFoldersPath;
        private readonly XDocument _mailbox;
        private readonly XDocument _publicFolders;

        /// <summary>
        /// Connects to the server of the service's URL and opens the mailbox its credentials name.
        /// </summary>
        private Store(ExchangeService service)
        {
            string server = ServerFolder(service.Url);
            string user = service.Credentials != null && !service.UseDefaultCredentials
                ? service.Credentials.UserName
                : (service.AutodiscoverEmail ?? Environment.UserName);
            _mailboxPath = FindMailbox(server, user);
            if (_mailboxPath == null)
            {
                throw Unauthorized();
            }

            _mailbox = XDocument.Load(_mailboxPath);
            string password = (string)_mailbox.Root.Attribute("Password");
            if (password != null && !service.UseDefaultCredentials
                && (service.Credentials == null || service.Credentials.Password != password))
            {
                throw Unauthorized();
            }

            _publicFoldersPath = Path.Combine(server, PublicFoldersFile);
            _publicFolders = File.Exists(_publicFoldersPath)
                ? XDocument.Load(_publicFoldersPath)
                : new XDocument(new XElement("PublicFolders"));

            bool assigned = false;
            foreach (XElement element in _mailbox.Root.Descendants().Concat(_publicFolders.Root.DescendantsAndSelf()))
            {
                if (element.Name != "PhoneNumber" && element.Name != "EmailAddress" && element.Attribute("Id") == null)
                {
                    element.SetAttributeValue("Id", NewId());
                    assigned = true;
                }
            }
            if (assigned)
            {
                Save();
            }
        }

        /// <summary>
        /// The folder that holds the servers: EWS_STANDIN_STORE, else ews-standin in the temp folder.
        /// </summary>
        internal static string RootFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("EWS_STANDIN_STORE");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "ews-standin") : folder;
            }
        }

        /// <summary>
        /// Runs one request against the service's server and returns its answer.
        /// </summary>
        internal static T Run<T>(ExchangeService service, Func<Store, T> request)
        {
            lock (Sync)
            {
                return request(new Store(service));
            }
        }

        /// <summary>
        /// Runs one request that answers nothing.
        /// </summary>
        internal static void Run(ExchangeService service, Action<Store> request)
        {
            lock (Sync)
            {
                request(new Store(service));
            }
        }

        /// <summary>
        /// A new id for a folder or an item.
        /// </summary>
        internal static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The mailbox file of a server that a user name or address names, or null.
        /// </summary>
        internal static string FindMailbox(string server, string user)
        {
            string name = user.Substring(user.LastIndexOf('\\') + 1);
            foreach (string file in Directory.GetFiles(server, "*.xml"))
            {
                string address = Path.GetFileNameWithoutExtension(file);
                if (Path.GetFileName(file) != PublicFoldersFile
                    && (string.Equals(address, name, StringComparison.OrdinalIgnoreCase)
                        || (!name.Contains("@") && string.Equals(address.Split('@')[0], name, StringComparison.OrdinalIgnoreCase))))
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// The folder of the server a URL names; a URL that is missing or names no server fails as an
        /// unreachable server would.
        /// </summary>
        private static string ServerFolder(Uri url)
        {
            if (url == null)
            {
                throw new ServiceRequestException("The request failed. The service has no URL: set Url or call AutodiscoverUrl.");
            }
            string server = Path.Combine(RootFolder, url.Host);
            if (!Directory.Exists(server))
            {
                throw new ServiceRequestException(string.Format("The request failed. The remote name could not be resolved: '{0}'", url.Host));
            }
            return server;
        }

        private static ServiceRequestException Unauthorized()
        {
            return new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
        }

        /// <summary>
        /// The folder element an id names. A well-known mailbox folder that the mailbox lacks yet is
        /// created, as every real mailbox has it.
        /// </summary>
        internal XElement FindFolder(FolderId id)
        {
            if (id.WellKnownName == WellKnownFolderName.PublicFoldersRoot)
            {
                return _publicFolders.Root;
            }
            if (id.WellKnownName.HasValue)
            {
                string name = id.WellKnownName.Value.ToString();
                XElement wellKnown = _mailbox.Root.Elements("Folder").FirstOrDefault(e => (string)e.Attribute("WellKnownName") == name);
                if (wellKnown == null)
                {
                    wellKnown = new XElement("Folder", new XAttribute("Id", NewId()), new XAttribute("WellKnownName", name),
                        new XAttribute("DisplayName", name), new XAttribute("FolderClass", "IPF.Contact"));
                    _mailbox.Root.Add(wellKnown);
                    Save();
                }
                return wellKnown;
            }

            XElement folder = _mailbox.Root.Descendants("Folder").Concat(_publicFolders.Root.DescendantsAndSelf())
                .FirstOrDefault(e => e.Name != "Contact" && (string)e.Attribute("Id") == id.UniqueId);
            if (folder == null)
            {
                throw new InvalidOperationException("The specified object was not found in the store.");
            }
            return folder;
        }

        /// <summary>
        /// The contact element with an id, in the mailbox or the public folders, or null.
        /// </summary>
        internal XElement FindItem(string id)
        {
            return _mailbox.Root.Descendants("Contact").Concat(_publicFolders.Root.Descendants("Contact"))
                .FirstOrDefault(e => (string)e.Attribute("Id") == id);
        }

        /// <summary>
        /// Writes the mailbox and the public folders back to their files.
        /// </summary>
        internal void Save()
        {
            _mailbox.Save(_mailboxPath);
            _publicFolders.Save(_publicFoldersPath);
        }
    }
}
