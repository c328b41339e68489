// Stand-in for the folder types of Microsoft.Exchange.WebServices.Data (Exchange Web Services, not served):
// folders are <Folder> elements of the store files (Store.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Folders that have a name as well as an id.
    /// </summary>
    public enum WellKnownFolderName
    {
        /// <summary>
        /// The mailbox's contacts folder.
        /// </summary>
        Contacts,

        /// <summary>
        /// The root of the server's public folders.
        /// </summary>
        PublicFoldersRoot,
    }

    /// <summary>
    /// Names a folder by its id or as a well-known folder.
    /// </summary>
    public class FolderId
    {
        public FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public FolderId(WellKnownFolderName folderName)
        {
            WellKnownName = folderName;
        }

        public string UniqueId { get; private set; }

        public WellKnownFolderName? WellKnownName { get; private set; }

        public static implicit operator FolderId(string uniqueId)
        {
            return new FolderId(uniqueId);
        }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }

        /// <summary>
        /// The id, or the well-known name.
        /// </summary>
        public override string ToString()
        {
            return UniqueId ?? WellKnownName.ToString();
        }
    }

    /// <summary>
    /// The properties to return; the stand-in always returns all of them.
    /// </summary>
    public class PropertySet
    {
    }

    /// <summary>
    /// How many folders or items a search returns, and which properties.
    /// </summary>
    public abstract class ViewBase
    {
        protected ViewBase(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; private set; }

        public PropertySet PropertySet { get; set; }
    }

    /// <summary>
    /// A search for items.
    /// </summary>
    public class ItemView : ViewBase
    {
        public ItemView(int pageSize) : base(pageSize)
        {
        }
    }

    /// <summary>
    /// A search for subfolders.
    /// </summary>
    public class FolderView : ViewBase
    {
        public FolderView(int pageSize) : base(pageSize)
        {
        }
    }

    /// <summary>
    /// The items a search found.
    /// </summary>
    public class FindItemsResults<TItem> : ReadOnlyCollection<TItem> where TItem : Item
    {
        internal FindItemsResults(IList<TItem> list) : base(list)
        {
        }
    }

    /// <summary>
    /// The subfolders a search found.
    /// </summary>
    public class FindFoldersResults : ReadOnlyCollection<Folder>
    {
        internal FindFoldersResults(IList<Folder> list) : base(list)
        {
        }
    }

    /// <summary>
    /// A mailbox or public folder, with the properties it had when bound or last loaded.
    /// </summary>
    public class Folder
    {
        internal Folder(ExchangeService service)
        {
            Service = service;
        }

        internal ExchangeService Service { get; private set; }

        public FolderId Id { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// The number of items in the folder.
        /// </summary>
        public int TotalCount { get; private set; }

        /// <summary>
        /// The number of direct subfolders.
        /// </summary>
        public int ChildFolderCount { get; private set; }

        /// <summary>
        /// Reads a folder from the server; a contacts folder comes back as a ContactsFolder.
        /// </summary>
        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return Store.Run(service, store => FromElement(service, store.FindFolder(id)));
        }

        /// <summary>
        /// Reads the folder's properties again.
        /// </summary>
        public void Load()
        {
            Store.Run(Service, store => Fill(store.FindFolder(Id)));
        }

        /// <summary>
        /// The folder's direct subfolders, at most the view's page size.
        /// </summary>
        public FindFoldersResults FindFolders(FolderView view)
        {
            return Store.Run(Service, store => new FindFoldersResults(store.FindFolder(Id).Elements("Folder")
                .Take(view.PageSize).Select(e => FromElement(Service, e)).ToList()));
        }

        /// <summary>
        /// The folder's items, at most the view's page size.
        /// </summary>
        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return Store.Run(Service, store => new FindItemsResults<Item>(store.FindFolder(Id).Elements("Contact")
                .Take(view.PageSize).Select(e => (Item)new Contact(Service, e)).ToList()));
        }

        private static Folder FromElement(ExchangeService service, XElement element)
        {
            Folder folder = (string)element.Attribute("FolderClass") == "IPF.Contact"
                ? new ContactsFolder(service)
                : new Folder(service);
            folder.Fill(element);
            return folder;
        }

        private void Fill(XElement element)
        {
            Id = new FolderId((string)element.Attribute("Id"));
            DisplayName = (string)element.Attribute("DisplayName") ?? "";
            TotalCount = element.Elements("Contact").Count();
            ChildFolderCount = element.Elements("Folder").Count();
        }
    }

    /// <summary>
    /// A folder of contacts (folder class IPF.Contact).
    /// </summary>
    public class ContactsFolder : Folder
    {
        internal ContactsFolder(ExchangeService service) : base(service)
        {
        }

        /// <summary>
        /// Reads a contacts folder from the server; another kind of folder fails the cast.
        /// </summary>
        public static new ContactsFolder Bind(ExchangeService service, FolderId id)
        {
            return (ContactsFolder)Folder.Bind(service, id);
        }
    }
}
