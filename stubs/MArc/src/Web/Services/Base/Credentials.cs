// Stand-in for the maker's archiver web service (MArc), not the real thing: the credentials its calls carry.
using System.Runtime.Serialization;

namespace MArc.Web.Services.Base
{
    /// <summary>
    /// An archive account.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Tokenized))]
    public class Credentials
    {
        /// <summary>The account's user name.</summary>
        [DataMember]
        public string Username { get; set; }

        /// <summary>The account's password.</summary>
        [DataMember]
        public string Password { get; set; }

        /// <summary>Asks for the service's own (forms) logon rather than a Windows logon.</summary>
        [DataMember]
        public bool ForceForms { get; set; }
    }

    /// <summary>
    /// An archive account with the token of its handshake.
    /// </summary>
    [DataContract]
    public class Tokenized : Credentials
    {
        /// <summary>The token returned by PerformHandShaking.</summary>
        [DataMember]
        public string TokenID { get; set; }
    }
}
