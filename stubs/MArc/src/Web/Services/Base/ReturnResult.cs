// Stand-in for the maker's archiver web service (MArc), not the real thing: the outcome of its calls.
using System.Runtime.Serialization;

namespace MArc.Web.Services.Base
{
    /// <summary>
    /// How a call ended.
    /// </summary>
    [DataContract]
    public enum ReturnCode
    {
        /// <summary>Done.</summary>
        [EnumMember]
        OK = 0,

        /// <summary>The credentials or the token are wrong.</summary>
        [EnumMember]
        AccessDenied = 1,

        /// <summary>The upload is unknown or some of its chunks are missing.</summary>
        [EnumMember]
        InvalidUpload = 2,

        /// <summary>The service failed to store the data.</summary>
        [EnumMember]
        Error = 3
    }

    /// <summary>
    /// The outcome of a call.
    /// </summary>
    [DataContract]
    public class ReturnResult
    {
        /// <summary>How the call ended.</summary>
        [DataMember]
        public ReturnCode ReturnCode { get; set; }

        /// <summary>Why it failed; empty on success.</summary>
        [DataMember]
        public string ReturnMsg { get; set; }
    }
}
