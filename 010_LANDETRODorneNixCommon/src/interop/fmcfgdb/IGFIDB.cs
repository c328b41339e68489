using System;
using System.Runtime.InteropServices;

namespace interop.fmcfgdb
{
    /// <summary>
    /// IUnknown-only COM interface, so calls bind through the vtable and method order must not
    /// change.
    /// </summary>
    [ComImport, Guid("F4311EE0-9BFB-4156-8F39-FECE548A1996"),InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGFIDB
    {
        void Open([In] int lAccess, [In, MarshalAs(UnmanagedType.BStr)] string bstrParams);
        void Close();
    }
}
