using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The COM interface for FMObject. Adding or reordering members changes the COM layout.
    /// </summary>
    [Guid("053EB669-222E-47E1-A6EC-F74F3A39F9C5")]
    public interface IFMObject
    {
        FMObjectType ObjectType { get; set; }

        string ObjectGuid { get; set; }

        string ObjectSid { get; set; }

        string CommonName { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        string EmailAddress { get; set; }
    }
}
