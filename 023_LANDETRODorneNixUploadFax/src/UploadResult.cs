using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UploadFax
{
    /// <summary>
    /// Shape of the JSON reply to an upload; "success" must be present or deserialization fails.
    /// </summary>
    [DataContract]
    internal class UploadResult
    {
        [DataMember(Name = "success", IsRequired = true)]
        public bool Success;

        /// <summary>
        /// On success this is appended to the server address to build the page that gets opened.
        /// </summary>
        [DataMember(Name = "data", IsRequired = false)]
        public string Data;
    }
}
