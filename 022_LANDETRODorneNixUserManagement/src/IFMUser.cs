using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The COM interface for FMUser. The AD names are the directory attributes each property maps
    /// to.
    /// </summary>
    [Guid("9B7F6FD3-DC61-445B-A8E4-65644F468372")]
    public interface IFMUser : IFMObject
    {
        /// <summary>
        /// Pre Windows 2000 login name that identifies the user.
        /// AD : sAMAccountName
        /// </summary>
        string UserName { get; set; }

        /// <summary>
        /// User PrincipalName
        /// AD : User-Principal-Name
        /// </summary>
        string UserPrincipalName { get; set; }

        /// <summary>
        /// Title
        /// AD : title
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// First Name of User
        /// AD : givenName
        /// </summary>
        string FirstName { get; set; }

        /// <summary>
        /// Last name of User
        /// AD : sn
        /// </summary>
        string LastName { get; set; }

        /// <summary>
        /// Address of User
        /// AD : streetAddress, city, state, zip
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// Telephone Number of User
        /// AD : telephoneNumber
        /// </summary>
        string Phone { get; set; }

        /// <summary>
        /// Fax number of user
        /// AD : facsimileTelephoneNumber
        /// </summary>
        string Fax { get; set; }

        /// <summary>
        /// Mobile Number of user
        /// AD : mobile
        /// </summary>
        string Mobile { get; set; }

        /// <summary>
        /// Name of Company user belongs to
        /// AD : company
        /// </summary>
        string Company { get; set; }

        /// <summary>
        /// Department user is in
        /// AD: department
        /// </summary>
        string Department { get; set; }

        /// <summary>
        /// Office user works in
        /// AD: physicalDeliveryOfficeName
        /// </summary>
        string Office { get; set; }
    }
}
