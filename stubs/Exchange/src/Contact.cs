// Stand-in for the item and contact types of Microsoft.Exchange.WebServices.Data (Exchange Web Services,
// not served): contacts are <Contact> elements of the store files (Store.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// The phone number slots of a contact.
    /// </summary>
    public enum PhoneNumberKey
    {
        AssistantPhone,
        BusinessFax,
        BusinessPhone,
        BusinessPhone2,
        Callback,
        CarPhone,
        CompanyMainPhone,
        HomeFax,
        HomePhone,
        HomePhone2,
        MobilePhone,
        OtherFax,
        OtherTelephone,
        PrimaryPhone,
        RadioPhone,
        TtyTddPhone,
    }

    /// <summary>
    /// The three e-mail address slots of a contact.
    /// </summary>
    public enum EmailAddressKey
    {
        EmailAddress1,
        EmailAddress2,
        EmailAddress3,
    }

    /// <summary>
    /// How an update meets changes made since the item was read. The stand-in serves one request at
    /// a time, so the update is always written.
    /// </summary>
    public enum ConflictResolutionMode
    {
        AutoResolve,
    }

    /// <summary>
    /// Names an item by its id.
    /// </summary>
    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    /// <summary>
    /// An e-mail address.
    /// </summary>
    public class EmailAddress
    {
        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; private set; }

        public override string ToString()
        {
            return Address;
        }
    }

    /// <summary>
    /// A contact's phone numbers by slot.
    /// </summary>
    public class PhoneNumberDictionary
    {
        private readonly Dictionary<PhoneNumberKey, string> _numbers = new Dictionary<PhoneNumberKey, string>();

        /// <summary>
        /// Setting an empty number clears the slot.
        /// </summary>
        public string this[PhoneNumberKey key]
        {
            get { return _numbers[key]; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _numbers.Remove(key);
                }
                else
                {
                    _numbers[key] = value;
                }
            }
        }

        public bool TryGetValue(PhoneNumberKey key, out string phoneNumber)
        {
            return _numbers.TryGetValue(key, out phoneNumber);
        }

        internal IEnumerable<KeyValuePair<PhoneNumberKey, string>> Entries
        {
            get { return _numbers; }
        }
    }

    /// <summary>
    /// A contact's e-mail addresses by slot.
    /// </summary>
    public class EmailAddressDictionary
    {
        private readonly Dictionary<EmailAddressKey, EmailAddress> _addresses = new Dictionary<EmailAddressKey, EmailAddress>();

        /// <summary>
        /// An empty slot reads as an address whose Address is null.
        /// </summary>
        public EmailAddress this[EmailAddressKey key]
        {
            get
            {
                EmailAddress address;
                return _addresses.TryGetValue(key, out address) ? address : new EmailAddress(null);
            }
            set { _addresses[key] = value; }
        }

        public bool TryGetValue(EmailAddressKey key, out EmailAddress emailAddress)
        {
            return _addresses.TryGetValue(key, out emailAddress);
        }

        internal IEnumerable<KeyValuePair<EmailAddressKey, EmailAddress>> Entries
        {
            get { return _addresses; }
        }
    }

    /// <summary>
    /// An item of a folder.
    /// </summary>
    public class Item
    {
        internal Item(ExchangeService service)
        {
            Service = service;
        }

        internal ExchangeService Service { get; private set; }

        /// <summary>
        /// The item's id; null until the item is saved.
        /// </summary>
        public ItemId Id { get; internal set; }

        public string Subject { get; internal set; }
    }

    /// <summary>
    /// A contact: names, company, phone numbers and e-mail addresses. Its subject is its display name,
    /// "GivenName Surname".
    /// </summary>
    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service)
        {
            PhoneNumbers = new PhoneNumberDictionary();
            EmailAddresses = new EmailAddressDictionary();
        }

        /// <summary>
        /// A contact as the store holds it.
        /// </summary>
        internal Contact(ExchangeService service, XElement element) : this(service)
        {
            Id = new ItemId((string)element.Attribute("Id"));
            GivenName = (string)element.Attribute("GivenName");
            Surname = (string)element.Attribute("Surname");
            CompanyName = (string)element.Attribute("CompanyName");
            Department = (string)element.Attribute("Department");
            Subject = (string)element.Attribute("Subject") ?? DisplayName;
            foreach (XElement number in element.Elements("PhoneNumber"))
            {
                PhoneNumberKey key;
                if (Enum.TryParse((string)number.Attribute("Key"), out key))
                {
                    PhoneNumbers[key] = number.Value;
                }
            }
            foreach (XElement address in element.Elements("EmailAddress"))
            {
                EmailAddressKey key;
                if (Enum.TryParse((string)address.Attribute("Key"), out key))
                {
                    EmailAddresses[key] = new EmailAddress(address.Value);
                }
            }
        }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public string CompanyName { get; set; }

        public string Department { get; set; }

        public PhoneNumberDictionary PhoneNumbers { get; private set; }

        public EmailAddressDictionary EmailAddresses { get; private set; }

        private string DisplayName
        {
            get { return string.Format("{0} {1}", GivenName, Surname).Trim(); }
        }

        /// <summary>
        /// Stores the new contact in a folder and gives it its id.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            Store.Run(Service, store =>
            {
                var element = new XElement("Contact", new XAttribute("Id", Store.NewId()));
                store.FindFolder(parentFolderId).Add(element);
                Write(element);
                store.Save();
            });
        }

        /// <summary>
        /// Writes the contact's properties over the stored contact with its id.
        /// </summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Store.Run(Service, store =>
            {
                XElement element = store.FindItem(Id.UniqueId);
                if (element == null)
                {
                    throw new InvalidOperationException("The specified object was not found in the store.");
                }
                Write(element);
                store.Save();
            });
        }

        /// <summary>
        /// Whether a name, company or address starts with the text (case ignored).
        /// </summary>
        internal bool Matches(string text)
        {
            return new[] { GivenName, Surname, DisplayName, CompanyName }
                .Concat(EmailAddresses.Entries.Select(e => e.Value.Address))
                .Any(value => value != null && value.StartsWith(text, StringComparison.OrdinalIgnoreCase));
        }

        private void Write(XElement element)
        {
            Id = new ItemId((string)element.Attribute("Id"));
            Subject = DisplayName;
            element.SetAttributeValue("GivenName", GivenName);
            element.SetAttributeValue("Surname", Surname);
            element.SetAttributeValue("CompanyName", CompanyName);
            element.SetAttributeValue("Department", Department);
            element.SetAttributeValue("Subject", Subject);
            element.Elements().Remove();
            element.Add(PhoneNumbers.Entries.Select(e => new XElement("PhoneNumber", new XAttribute("Key", e.Key), e.Value)));
            element.Add(EmailAddresses.Entries.Where(e => e.Value != null && e.Value.Address != null)
                .Select(e => new XElement("EmailAddress", new XAttribute("Key", e.Key), e.Value.Address)));
        }
    }
}
