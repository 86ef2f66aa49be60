/*
 * The interfaces Interop.TGPDFPlugIn.cs names and does not hold: the control's dispatch interface, the
 * coclass interface and the .NET event interface. Nothing calls the control through them, so they carry
 * no members (TGPDFPlugInCtrlClass is not partial, so an event here could not be implemented).
 */
namespace TGPDFPlugInInterop
{
    using System.Runtime.InteropServices;

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface ITGPDFPlugInCtrl
    {
    }

    public interface TGPDFPlugInCtrl : ITGPDFPlugInCtrl
    {
    }

    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ITGPDFPlugInCtrlEvents_Event
    {
    }
}
