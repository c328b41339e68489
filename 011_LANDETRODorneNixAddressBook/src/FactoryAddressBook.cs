using LANDETRO.DorneNix.AddressBook.Custom;
using LANDETRO.DorneNix.AddressBook.Exchange;

namespace LANDETRO.DorneNix.AddressBook
{
    /// <summary>
    /// Every method returns a new instance per call; nothing is cached or shared between callers.
    /// </summary>
    public static class FactoryAddressBook
    {
        public static IAddressBook GetExchangeAddressBook(ExchangeV exchange, string email)
        {
            return new AddressBook.Exchange.AddressBook(exchange, email);
        }

        public static IAddressBook GetExchangeAddressBook(string username, string password, string email)
        {
            return new AddressBook.Exchange.AddressBook(username, password, email);
        }

        public static IAddressBook GetExchangeAddressBook(string username, string password)
        {
            // The username doubles as the mailbox address, so this overload only fits accounts
            // whose login is their own email address.
            return new AddressBook.Exchange.AddressBook(username, password, username);
        }

        public static IAddressBook GetExchangeAddressBook(ExchangeV exchange, string username, string password, string email)
        {
            return new AddressBook.Exchange.AddressBook(exchange, username, password, email);
        }

        public static IAddressBook GetPersonalAddressBook(string connectionString, string UserId)
        {
            return new AddressBookPersonal(connectionString, UserId);
        }

        /// <summary>
        /// Same arguments as the personal book; only the returned type differs, so swapping the two
        /// calls gives the other book silently.
        /// </summary>
        public static IAddressBook GetSharedAddressBook(string connectionString, string UserId)
        {
            return new AddressBookShared(connectionString, UserId);
        }
    }
}
