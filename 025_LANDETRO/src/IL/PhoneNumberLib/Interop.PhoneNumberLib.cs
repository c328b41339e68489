using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace IL.PhoneNumberLib
{
	/// <summary>
	/// The native factory returns an HRESULT; a negative value means pPhoneNumber was not created.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("PhoneNumberLib.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int CreatePhoneNumber(out IPhoneNumber pPhoneNumber);
	}

	/// <summary>
	/// TypeIdentifier embeds this COM interface type so that no separate interop assembly has to be
	/// deployed; the Guid must match the native interface exactly.
	/// </summary>
	[ComImport, Guid("5F698F8B-2824-42BB-8E1F-1697DACC86E4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
	public interface IPhoneNumber
	{
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Native), SecurityCritical]
		void Init([MarshalAs(UnmanagedType.BStr), In] string number, [MarshalAs(UnmanagedType.BStr), In] string defaultRegion);
        int AreaCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Native), SecurityCritical]  get; }
        int CountryCode { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Native), SecurityCritical]  get; }
        string RegionCode { [SecurityCritical, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Native)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		
	}

}
