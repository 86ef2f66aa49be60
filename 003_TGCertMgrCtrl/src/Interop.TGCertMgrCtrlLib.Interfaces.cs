/*
 * The event source interface, its .NET event interface and the handler delegate that
 * Interop.TGCertMgrCtrlLib.cs names and does not hold, written from the sink helper and event provider.
 */
namespace TGCertMgrCtrl {
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("E2F037D6-3354-4D71-A0B3-484C1F42F81F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _ITGCertMgrPluginEvents {
        [DispId(1)]
        void OnEventFinish(int lEventType, [MarshalAs(UnmanagedType.BStr)] string qwMSG);
    }

    [ComVisible(false)]
    public delegate void _ITGCertMgrPluginEvents_OnEventFinishEventHandler(int lEventType, [MarshalAs(UnmanagedType.BStr)] string qwMSG);

    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComEventInterface(typeof(_ITGCertMgrPluginEvents), typeof(_ITGCertMgrPluginEvents_EventProvider))]
    public interface _ITGCertMgrPluginEvents_Event {
        event _ITGCertMgrPluginEvents_OnEventFinishEventHandler OnEventFinish;
    }
}
