// Stand-in for the maker's archiver web service (MArc), not the real thing: the e-mails handed to UploadEmails
// and the answer for those it did not take.
using System.Runtime.Serialization;

namespace MArc.Web.Services.Base
{
    /// <summary>
    /// An e-mail handed to UploadEmails.
    /// </summary>
    [DataContract]
    [KnownType(typeof(EmailDataByRefernce))]
    public class EmailData
    {
    }

    /// <summary>
    /// An e-mail uploaded before in chunks through UploadEmailChunk.
    /// </summary>
    [DataContract]
    public class EmailDataByRefernce : EmailData
    {
        /// <summary>The upload's id, as UploadEmailChunk returned it.</summary>
        [DataMember]
        public string Guid { get; set; }

        /// <summary>How many chunks the e-mail has.</summary>
        [DataMember]
        public int TotalParts { get; set; }
    }

    /// <summary>
    /// An e-mail that UploadEmails did not take.
    /// </summary>
    [DataContract]
    public class NotUploadedEmail
    {
        /// <summary>The e-mail's id (for one uploaded by reference: its upload id).</summary>
        [DataMember]
        public string MsgId { get; set; }

        /// <summary>Why it was not taken.</summary>
        [DataMember]
        public ReturnCode ReturnCode { get; set; }

        /// <summary>Why it was not taken, in words.</summary>
        [DataMember]
        public string ReturnMsg { get; set; }
    }
}
