/*
 * The interfaces of the type library that Interop.CMSCOMLib.cs names and does not hold, written from
 * CMSCOMClass: the dispatch interface, the coclass interface, the event source interface and its
 * .NET event interface, and the rest of the partial event provider.
 */
using System;
using System.Runtime.InteropServices;

namespace CMSCOMLib
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DCMSCOM
    {
        [DispId(12)] bool Sign([MarshalAs(UnmanagedType.BStr)] string Content);
        [DispId(13)] bool Verify([MarshalAs(UnmanagedType.BStr)] string Content, [MarshalAs(UnmanagedType.BStr)] string SignedData);
        [DispId(14)] bool Encrypt([MarshalAs(UnmanagedType.BStr)] string Content, [MarshalAs(UnmanagedType.BStr)] string CertPem);
        [DispId(15)] bool Decrypt([MarshalAs(UnmanagedType.BStr)] string EncryptedData);
        [DispId(20)] [return: MarshalAs(UnmanagedType.BStr)] string GetLastErrorInfo(int errorid);
        [DispId(30)] [return: MarshalAs(UnmanagedType.BStr)] string GetCertEx(short CertType);
        [DispId(33)] bool SetPasswd([MarshalAs(UnmanagedType.BStr)] string szInterface, [MarshalAs(UnmanagedType.BStr)] string szPasswd, int lCKType);
        [DispId(34)] bool ClearPasswd();
        [DispId(35)] [return: MarshalAs(UnmanagedType.BStr)] string GetCertInfo([MarshalAs(UnmanagedType.BStr)] string szCertPem, int lItem, [MarshalAs(UnmanagedType.BStr)] string szExOid);
    }

    /// <summary>The coclass interface.</summary>
    public interface CMSCOM : _DCMSCOM
    {
    }

    /// <summary>The event source interface; the control's events carry no arguments used here.</summary>
    [Guid("CF933045-B1C9-4ECE-A7D1-AE3E9AE6C3A8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DCMSCOMEvents
    {
    }

    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComEventInterface(typeof(_DCMSCOMEvents), typeof(_DCMSCOMEvents_EventProvider))]
    public interface _DCMSCOMEvents_Event
    {
    }

    internal sealed partial class _DCMSCOMEvents_EventProvider
    {
        /// <summary>The provider's cleanup, run by Dispose: unadvises every sink and lets the connection point go.</summary>
        private void Finalize()
        {
            if (m_ConnectionPoint == null)
            {
                return;
            }
            if (m_aEventSinkHelpers != null)
            {
                foreach (_DCMSCOMEvents_SinkHelper sink in m_aEventSinkHelpers)
                {
                    m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                }
                m_aEventSinkHelpers = null;
            }
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
        }
    }
}
