using System;
using System.Runtime.InteropServices;

namespace IL.PhoneNumberLib
{
    /// <summary>
    /// An interface describes the public interface (methods and properties)
    /// for the PhoneNumber api
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5F698F8B-2824-42BB-8E1F-1697DACC86E4")]
    public interface IPhoneNumber
    {
        /// <summary>
        /// Parses the number, using defaultRegion when it carries no country prefix.
        /// </summary>
        void Init([MarshalAs(UnmanagedType.BStr)] string number, [MarshalAs(UnmanagedType.BStr)] string defaultRegion);
        int AreaCode { get; }
        int CountryCode { get; }
        string RegionCode { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Factory returning an IPhoneNumber; the int result is the call's status code (0: created).
        /// </summary>
        public static int CreatePhoneNumber(out IPhoneNumber pPhoneNumber)
        {
            pPhoneNumber = (IPhoneNumber)Activator.CreateInstance(Type.GetType("PhoneNumberLib.StandIn.LibPhoneNumber, PhoneNumberLib.StandIn", true));
            return 0;
        }

    }
}
