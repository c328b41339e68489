using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.AddressBook
{
    [ComVisible(false)]
    public class Contact : IContact
    {
        /// <summary>
        /// The collections start empty so callers can add numbers and addresses without null
        /// checks, though the setters still accept null.
        /// </summary>
        public Contact() 
        {
            PhoneNumbers = new Dictionary<PhoneTypes, string>();
            FaxNumbers = new Dictionary<FaxTypes, string>();
            Email = new List<string> ();
        }
        #region Properties

        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// A missing first name gives a leading space, e.g. null and "Smith" give " Smith".
        /// </summary>
        public string FullName { get { return string.Format("{0} {1}", this.FirstName, this.LastName); } }
        public string Company { get; set; }
        public string Department { get; set; }
        public IList<string> Email { get; set; }
        public IDictionary<PhoneTypes, string> PhoneNumbers { get; set; }
        public IDictionary<FaxTypes, string> FaxNumbers { get; set; }
        public string MobileNumber { get; set; }

        public bool Owner { get; set; }

        #endregion
    }
}
