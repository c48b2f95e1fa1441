/*
 * Declares the managed side of a COM download component. IRtmpCom carries two commands,
 * StartDownload and CancelDownload. _IRtmpComEvents carries four callbacks the component raises:
 * progress, start, stop and error. RtmpComClass is the creatable class whose methods and events
 * the runtime implements by forwarding to the COM object, while managed handlers attach through
 * the events of _IRtmpComEvents_Event. Callbacks arriving from the component reach
 * _IRtmpComEvents_SinkHelper, which passes each to the matching delegate; the GUIDs and DispIds
 * must match the component's type information or nothing will map.
 */
namespace ElmeLix
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Dual interface, so calls may go through the vtable or through IDispatch by DispId; the
    /// runtime supplies each method body.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("BA0DB822-05AE-4649-9AA0-9DEDDCED1D1A")]
    public interface IRtmpCom
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void StartDownload();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void CancelDownload();
    }

    /// <summary>
    /// Dispatch-only source interface: the component raises an event by IDispatch Invoke with a
    /// DispId from 1 to 4, which selects the method declared with that DispId.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("5968BA2C-2B27-461A-9616-499942BAA9BD"), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IRtmpComEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RtmpProgress(int lCurrentProgress);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void RtmpStart();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RtmpStop();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void RtmpError(int lErrorCode);
    }

    /// <summary>
    /// Carries the same GUID as IRtmpCom, so it is that COM interface under another name and adds
    /// no members.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("BA0DB822-05AE-4649-9AA0-9DEDDCED1D1A"), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface RtmpCom : IRtmpCom
    {
    }

    /// <summary>
    /// The ComSourceInterfaces string lists source interface names separated by null characters and
    /// ends with a double null; here it names _IRtmpComEvents alone. ClassInterfaceType.None
    /// generates no class interface, so COM callers reach the methods through IRtmpCom or RtmpCom.
    /// </summary>
    [ComImport, Guid("D267A2DA-6129-4F2C-8E56-F9EAC4E26A84"), ComSourceInterfaces("ElmeLix._IRtmpComEvents\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class RtmpComClass : IRtmpCom, RtmpCom, _IRtmpComEvents_Event
    {
        // Methods
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        public virtual extern void StartDownload();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void CancelDownload();
        /// <summary>
        /// Adding and removing handlers is also runtime-implemented, mapped to the COM events
        /// through _IRtmpComEvents_Event.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern event _IRtmpComEvents_RtmpProgressEventHandler RtmpProgress;
        [method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern event _IRtmpComEvents_RtmpStartEventHandler RtmpStart;
        [method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern event _IRtmpComEvents_RtmpStopEventHandler RtmpStop;
        [method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern event _IRtmpComEvents_RtmpErrorEventHandler RtmpError;
    }

    /// <summary>
    /// ComEventInterface links these .NET events to the COM source interface and to the provider
    /// type named beside it.
    /// </summary>
    [ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComEventInterface(typeof(_IRtmpComEvents), typeof(_IRtmpComEvents_EventProvider))]
    public interface _IRtmpComEvents_Event
    {
        event _IRtmpComEvents_RtmpProgressEventHandler RtmpProgress;
        event _IRtmpComEvents_RtmpStartEventHandler RtmpStart;
        event _IRtmpComEvents_RtmpStopEventHandler RtmpStop;
        event _IRtmpComEvents_RtmpErrorEventHandler RtmpError;
    }

    /// <summary>
    /// Receives the component's int error code unchanged.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IRtmpComEvents_RtmpErrorEventHandler(int lErrorCode);

    /// <summary>
    /// Acts as the event receiver, with one public delegate field per callback.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IRtmpComEvents_SinkHelper : _IRtmpComEvents
    {
        public _IRtmpComEvents_RtmpProgressEventHandler m_RtmpProgressDelegate;
        public _IRtmpComEvents_RtmpStartEventHandler m_RtmpStartDelegate;
        public _IRtmpComEvents_RtmpStopEventHandler m_RtmpStopDelegate;
        public _IRtmpComEvents_RtmpErrorEventHandler m_RtmpErrorDelegate;
        /// <summary>
        /// Starts at zero; this class sets no other value.
        /// </summary>
        public int m_dwCookie;

        internal _IRtmpComEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_RtmpProgressDelegate = null;
            this.m_RtmpStartDelegate = null;
            this.m_RtmpStopDelegate = null;
            this.m_RtmpErrorDelegate = null;
        }

        /// <summary>
        /// With no delegate assigned the callback returns without action, so events raised before
        /// any handler is attached are dropped; the other three methods follow the same rule.
        /// </summary>
        public void RtmpProgress(int lCurrentProgress)
        {
            if (this.m_RtmpProgressDelegate != null)
            {
                this.m_RtmpProgressDelegate(lCurrentProgress);
            }
        }

        public void RtmpStart()
        {
            if (this.m_RtmpStartDelegate != null)
            {
                this.m_RtmpStartDelegate();
            }
        }

        public void RtmpStop()
        {
            if (this.m_RtmpStopDelegate != null)
            {
                this.m_RtmpStopDelegate();
            }
        }

        public void RtmpError(int lErrorCode)
        {
            if (this.m_RtmpErrorDelegate != null)
            {
                this.m_RtmpErrorDelegate(lErrorCode);
            }
        }
    }

    /// <summary>
    /// Receives the int progress value exactly as the component sends it.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IRtmpComEvents_RtmpProgressEventHandler(int lCurrentProgress);

    [ComVisible(false)]
    public delegate void _IRtmpComEvents_RtmpStartEventHandler();

    [ComVisible(false)]
    public delegate void _IRtmpComEvents_RtmpStopEventHandler();
}
