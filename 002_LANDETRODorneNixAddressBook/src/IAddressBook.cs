using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.AddressBook
{
    /// <summary>
    /// Only BusinessFax is pinned to 0; the others follow by position, so inserting a member in the
    /// middle renumbers every later value.
    /// </summary>
    [ComVisible(false)]
    public enum FaxTypes
    {
        BusinessFax = 0,
        HomeFax,
        OtherFax,
    }
    [ComVisible(false)]
    public enum PhoneTypes
    {
        /// <summary>
        /// Values run 0 to 11 in declaration order, so reordering changes the numbers any stored
        /// key maps to.
        /// </summary>
        AssistantPhone = 0,
        BusinessPhone,
        BusinessPhone2,
        Callback,
        CarPhone,
        CompanyMainPhone,
        HomePhone,
        HomePhone2,
        OtherTelephone,
        PrimaryPhone,
        RadioPhone,
        TtyTddPhone,
    }
    [ComVisible(false)]
    public interface IContact
    {
        string Id { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        /// <summary>
        /// FullName has no setter; implementations derive it from the other name fields.
        /// </summary>
        string FullName { get; }
        string Company { get; set; }
        string Department { get; set; }
        IList<string> Email { get; set; }
        IDictionary<PhoneTypes, string> PhoneNumbers { get; set; }
        IDictionary<FaxTypes, string> FaxNumbers { get; set; }
        string MobileNumber { get; set; }
        bool Owner { get; set; }

    }
    /// <summary>
    /// Each change operation reports its outcome as a bool rather than throwing.
    /// </summary>
    [ComVisible(false)]
    public interface IAddressBook
    {
        IList<IContact> Search(string name);
        IList<IContact> ListAddressBook();

        bool Add(IContact contact);
        bool Delete(string itemId);
        bool DeleteByUser(string objectId);
        bool Update(IContact contact);
    }
}
