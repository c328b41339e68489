using System;
using System.Runtime.InteropServices;

namespace LANDETRO.DorneNix.UserManagement
{
    /// <summary>
    /// The COM interface for FMGroup. A group adds no members of its own to IFMObject.
    /// </summary>
    [Guid("6D0B2F4E-8C1A-4F57-9E3B-2A7C5D9E1F04")]
    public interface IFMGroup : IFMObject
    {
    }
}
