using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The Guid and ClassInterfaceType.None fix the COM identity, so COM clients see members only
    /// through IFMObject. Changing the Guid breaks registered clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("BE8ABEC7-F1FA-451F-8D16-F52D0F17886F")]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    [KnownType(typeof(FMUser))]
    [KnownType(typeof(FMGroup))]
    public class FMObject : IFMObject
    {
        #region Constructors

        public FMObject()
        {
            // New objects start as Unknown until the directory layer sets a concrete type.
            ObjectType = FMObjectType.Unknown;
        }

        #endregion Constructors

        #region IFMObject Members

        [DataMember]
        public FMObjectType ObjectType { get; set; }

        /// <summary>
        /// ObjectGuid and ObjectSid are the identifiers the service's objectId parameters accept.
        /// </summary>
        [DataMember]
        public string ObjectGuid { get; set; }

        [DataMember]
        public string ObjectSid { get; set; }

        [DataMember]
        public string  CommonName { get; set; }

        [DataMember]
        public string  DisplayName { get; set; }

        [DataMember]
        public string  Description { get; set; }

        [DataMember]
        public string  EmailAddress { get; set; }

        #endregion IFMObject Members
    }
}
