using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Stores the information for a single group in the directory service.
    /// </summary>
    [DataContract]
    public class Group : LANDETROEntry
    {
        #region Properties
        /// <summary>The display name as it appears to administrators.</summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>Contains the email addresses used in MS Exchange.</summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> ProxyAddresses { get; set; }
        #endregion
    }
}
