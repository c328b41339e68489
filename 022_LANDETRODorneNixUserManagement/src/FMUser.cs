using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// KnownType allows FMUserEx to travel where an FMUser is declared.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("21A4F4C8-AA9B-4B57-98A0-CCF2D0494FB9")]
    [DataContract(Namespace = "LANDETRO.DorneNix.UserManagement")]
    [KnownType(typeof(FMUserEx))]
    public class FMUser : FMObject, IFMUser
    {
        /// <summary>
        /// Pre Windows 2000 login name that identifies the user.
        /// AD : sAMAccountName
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// User PrincipalName
        /// AD : User-Principal-Name
        /// </summary>
        [DataMember]
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Title
        /// AD : title
        /// </summary>
        [DataMember]
        public string Title { get; set; }

        /// <summary>
        /// First Name of User
        /// AD : givenName
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }

        /// <summary>
        /// Last name of User
        /// AD : sn
        /// </summary>        
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Address of User
        /// AD : postalAddress, city, state, zip
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Telephone Number of User
        /// AD : telephoneNumber
        /// </summary>
        [DataMember]
        public string Phone { get; set; }

        /// <summary>
        /// Fax number of user
        /// AD : facsimileTelephoneNumber
        /// </summary>
        [DataMember]
        public string Fax { get; set; }

        /// <summary>
        /// Mobile Number of user
        /// AD : mobile
        /// </summary>
        [DataMember]
        public string Mobile { get; set; }

        /// <summary>
        /// Name of Company user belongs to
        /// AD : company
        /// </summary>
        [DataMember]
        public string Company { get; set; }

        /// <summary>
        /// Department user is in
        /// AD: department
        /// </summary>
        [DataMember]
        public string Department { get; set; }

        /// <summary>
        /// Office user works in
        /// AD: physicalDeliveryOfficeName
        /// </summary>
        [DataMember]
        public string Office { get; set; }
    }
}
