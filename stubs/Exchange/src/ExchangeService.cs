// Stand-in for Microsoft.Exchange.WebServices.Data.ExchangeService and its request types (Exchange Web
// Services, not served): the requests go to the files of Store.cs instead of an Exchange server.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The Exchange versions a service can ask for; the stand-in serves them all alike.
    /// </summary>
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1,
    }

    /// <summary>
    /// Where ResolveName looks. The stand-in keeps no directory (global address list), so only the
    /// mailbox's contacts are searched.
    /// </summary>
    public enum ResolveNameSearchLocation
    {
        DirectoryThenContacts,
    }

    /// <summary>
    /// How items are deleted. The store keeps no Deleted Items folder: the item is removed.
    /// </summary>
    public enum DeleteMode
    {
        HardDelete,
    }

    /// <summary>
    /// Meeting cancellations on delete; the store keeps no calendar items, callers pass null.
    /// </summary>
    public enum SendCancellationsMode
    {
    }

    /// <summary>
    /// Task occurrences on delete; the store keeps no tasks, callers pass null.
    /// </summary>
    public enum AffectedTaskOccurrence
    {
    }

    /// <summary>
    /// The outcome of a request.
    /// </summary>
    public enum ServiceResult
    {
        Success,
        Error,
    }

    /// <summary>
    /// Asked whether autodiscovery may follow a redirection to the given URL.
    /// </summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    /// <summary>
    /// Thrown when a request cannot be served: no server is reached, or it refuses the credentials
    /// (the message then holds "(401)").
    /// </summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// User name and password of the mailbox to reach.
    /// </summary>
    public class WebCredentials
    {
        public WebCredentials(string username, string password)
        {
            UserName = username;
            Password = password;
        }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }
    }

    /// <summary>
    /// One name that ResolveName matched.
    /// </summary>
    public class NameResolution
    {
        internal NameResolution(Contact contact)
        {
            Contact = contact;
        }

        /// <summary>
        /// The matched contact; null when no contact details were asked for.
        /// </summary>
        public Contact Contact { get; private set; }
    }

    /// <summary>
    /// The names that ResolveName matched.
    /// </summary>
    public class NameResolutionCollection : ReadOnlyCollection<NameResolution>
    {
        internal NameResolutionCollection(IList<NameResolution> list) : base(list)
        {
        }
    }

    /// <summary>
    /// The answer to a request on several items: Error when any of them failed.
    /// </summary>
    public class ServiceResponseCollection
    {
        internal ServiceResponseCollection(ServiceResult overallResult)
        {
            OverallResult = overallResult;
        }

        public ServiceResult OverallResult { get; private set; }
    }

    /// <summary>
    /// A connection to an Exchange server (here: a server folder of the store) for one mailbox.
    /// </summary>
    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        /// <summary>
        /// The mailbox's user name and password; not used while UseDefaultCredentials is set.
        /// </summary>
        public WebCredentials Credentials { get; set; }

        /// <summary>
        /// Reach the mailbox as the process' own user, without a password.
        /// </summary>
        public bool UseDefaultCredentials { get; set; }

        /// <summary>
        /// The server's EWS address; its host names the server folder in the store.
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// The address autodiscovery was asked for; the mailbox of default credentials.
        /// </summary>
        internal string AutodiscoverEmail { get; private set; }

        /// <summary>
        /// Sets Url to the server that holds the mailbox of the address.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            Url = AutodiscoverService.GetEwsUrl(emailAddress, validateRedirectionUrlCallback);
            AutodiscoverEmail = emailAddress;
        }

        /// <summary>
        /// The mailbox's contacts whose first name, last name, display name, company or e-mail address
        /// starts with the text (case ignored).
        /// </summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return Store.Run(this, store => new NameResolutionCollection(store.FindFolder(WellKnownFolderName.Contacts).Elements("Contact")
                .Select(e => new Contact(this, e))
                .Where(c => c.Matches(nameToResolve))
                .Select(c => new NameResolution(returnContactDetails ? c : null))
                .ToList()));
        }

        /// <summary>
        /// The items of a folder, at most the view's page size.
        /// </summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return Folder.Bind(this, parentFolderId).FindItems(view);
        }

        /// <summary>
        /// Removes the items from the store; the answer is Error when any of them was not found.
        /// </summary>
        public ServiceResponseCollection DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode,
            SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            return Store.Run(this, store =>
            {
                ServiceResult result = ServiceResult.Success;
                foreach (ItemId id in itemIds)
                {
                    XElement item = store.FindItem(id.UniqueId);
                    if (item == null)
                    {
                        result = ServiceResult.Error;
                    }
                    else
                    {
                        item.Remove();
                    }
                }
                store.Save();
                return new ServiceResponseCollection(result);
            });
        }
    }
}
