// Stand-in for the maker's archiver web service (MArc), not the real thing: the answer to its handshake.
using System.Runtime.Serialization;

namespace MArc.Web.Services.Base
{
    /// <summary>
    /// What a client needs for its uploads after the handshake.
    /// </summary>
    [DataContract]
    public class FaxArchiveAssistantInitData
    {
        /// <summary>The session token, sent back in every Tokenized.</summary>
        [DataMember]
        public string TokenID { get; set; }

        /// <summary>True when messages are to be sent encoded (through MArc.Utilities.ENStream).</summary>
        [DataMember]
        public bool EncodeMessages { get; set; }

        /// <summary>The largest chunk, in bytes, that one UploadEmailChunk call may carry.</summary>
        [DataMember]
        public int BytesThresholdForChunking { get; set; }
    }
}
