using System;
using System.Runtime.InteropServices;

namespace ZalriVel
{
    /// <summary>
    /// The COM interface through which IE hands each tab's browser to the helper object.
    /// </summary>
    [ComVisible(true)]
    [Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectWithSite
    {
        [PreserveSig]
        int Setsite([MarshalAs(UnmanagedType.IUnknown)] object site);

        [PreserveSig]
        int Getsite(ref Guid guid, out IntPtr ppvsite);
    }
}
