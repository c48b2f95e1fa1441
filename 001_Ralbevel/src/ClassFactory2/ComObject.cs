using System;
using System.Runtime.InteropServices;

namespace Ralbevel.ClassFactory2
{
    /// <summary>
    /// Base of the wrappers of licensed COM components: they ask the class factory for its runtime
    /// licence key and create the instance with it.
    /// </summary>
    public class ComObject
    {
        protected enum CLSCTX
        {
            CLSCTX_INPROC_SERVER = 1
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
        /// returned.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        protected static extern object CoGetClassObject([In] [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        /// <summary>
        /// The order of the methods must match the native vtable.
        /// </summary>
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        protected interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In] [MarshalAs(UnmanagedType.Interface)] object unused, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

            void LockServer(int fLock);

            IntPtr GetLicInfo();

            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In] [MarshalAs(UnmanagedType.U4)] int reserved);

            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In] [MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In] [MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In] [MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }
    }
}
