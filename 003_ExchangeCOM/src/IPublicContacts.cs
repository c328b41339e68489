using LANDETRO.DorneNix.AddressBook;

namespace Exchange.COM
{
    /// <summary>
    /// COM contract used by the fax server; methods report failure through return values and
    /// GetLastError rather than exceptions, except TestAutoDiscovery.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("77158ED4-A431-491E-B2E5-87B80919B8A6")]
    public interface IPublicContacts
    {

        /// <summary>
        /// server and password are used only when bAutoMode is false.
        /// </summary>
        bool Init(bool bAutoMode, string userEmail, string server, string password);

        IPublicFolder[] GetSubContactsFoldersOfPublicFolder(string folderid);

        IPersonalInfo GetContact(string folder, string email);

        int TestPublicContactFolder(string folder);

        string TestAutoDiscovery(string email);

        string GetLastError();

    }
}
