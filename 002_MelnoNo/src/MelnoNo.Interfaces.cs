/*
 * The types MelnoNo.cs names and does not hold: stdole.IFontDisp (the OLE font dispatch interface that
 * ICaTool's Font property passes), the CaTool coclass interface and the .NET event interface of
 * ICaToolEvents. The control's class, CaToolClass, is outside code: its stand-in is in stubs/CaDevices.
 */
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport]
    [Guid("BEF6E003-A874-101A-8BBA-00AA00300CAB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFontDisp
    {
    }
}

namespace MelnoNo
{
    [ComImport]
    [Guid("9CFAA94A-CDED-4E21-B39F-1E80C462E555")]
    public interface CaTool : ICaTool
    {
    }

    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface ICaToolEvents_Event
    {
        event ICaToolEvents_OnActivateEventHandler OnActivate;
        event ICaToolEvents_OnClickEventHandler OnClick;
        event ICaToolEvents_OnCreateEventHandler OnCreate;
        event ICaToolEvents_OnDblClickEventHandler OnDblClick;
        event ICaToolEvents_OnDestroyEventHandler OnDestroy;
        event ICaToolEvents_OnDeactivateEventHandler OnDeactivate;
        event ICaToolEvents_OnKeyPressEventHandler OnKeyPress;
        event ICaToolEvents_OnPaintEventHandler OnPaint;
    }
}
