using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Stores the information for a single entry (User or Group) in the directory service.
    /// </summary>
    [DataContract]
    [KnownType(typeof(User))]
    [KnownType(typeof(Group))]
    public class LANDETROEntry
    {
        #region Members
        /// <summary>The the entry display nanme as it appears in the active directory.</summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string DisplayName { get; set; }

        /// <summary>The primary e-mail address.</summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string EmailAddress { get; set; }

        /// <summary>A unique identifier of the entry.</summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string ObjectGuid { get; set; }

        /// <summary>A general description of the entry.</summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string Description { get; set; }
        #endregion
    }
}
