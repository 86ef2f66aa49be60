#pragma warning disable 1591

namespace TGPDFPlugInInterop
{
    using System.Runtime.InteropServices;
    using System;
    
    
    /// <summary>
    /// With ComImport and this Guid, new TGPDFPlugInCtrlClass() asks COM to create the object by
    /// that class id, and a COMException is thrown if the class is not registered. The type-library
    /// flags mark the class as creatable, licensed and a control. ClassInterfaceType.None generates
    /// no class interface, so the members are reached through the interfaces the class implements.
    /// The ComSourceInterfaces value is a null-separated list ended by a double null, naming the
    /// event interface declared below.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("04DDDFAA-0AC0-4D47-9315-9F442F65D403")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((System.Runtime.InteropServices.TypeLibTypeFlags)((System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate | System.Runtime.InteropServices.TypeLibTypeFlags.FLicensed | System.Runtime.InteropServices.TypeLibTypeFlags.FControl))))]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("TGPDFPlugInInterop._ITGPDFPlugInCtrlEvents\0\0")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class TGPDFPlugInCtrlClass : ITGPDFPlugInCtrl, TGPDFPlugInCtrl, _ITGPDFPlugInCtrlEvents_Event
    {
        
        /// <summary>
        /// Each member here is virtual extern with InternalCall, so it has no managed body and the
        /// runtime forwards the call to the native object. Each DispId is the dispatch id the
        /// member is known by; they run 1 through 38 in declaration order. LoadPDF sends the path
        /// in as a BSTR and returns the control's int result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern int LoadPDF([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrFilePath);
        
        /// <summary>
        /// Takes no argument, so it acts only on state already held inside the native control.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        public virtual extern int CloseCurrentDoc();
        
        /// <summary>
        /// The keyword string is passed in only; nothing comes back through it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        public virtual extern int SetHideKeywords([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string hideKeywords);
        
        /// <summary>
        /// signRes is an in/out BSTR, so the caller's current string is sent in and whatever the
        /// control writes back replaces the caller's variable. A null string goes in as a null
        /// BSTR. lContext is the value InitSign returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        public virtual extern int SignPDF([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string signRes);
        
        /// <summary>
        /// No range check is made on the managed side; any int is handed to the control as is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        public virtual extern int ControlPDF([System.Runtime.InteropServices.InAttribute()] int ctrlID);
        
        /// <summary>
        /// The page number is Int16, so only -32768 to 32767 fit. An unchecked cast of an int page
        /// 40000 wraps to 40000 - 65536 = -25536. VerifyPDF and AddQRCode take their page as a full
        /// int instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        public virtual extern int GotoPage([System.Runtime.InteropServices.InAttribute()] System.Int16 pageNum);
        
        /// <summary>
        /// The text and the int flag are both in-only.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        public virtual extern int GotoText([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrText, [System.Runtime.InteropServices.InAttribute()] int lFlag);
        
        /// <summary>
        /// The zoom is a 32-bit float despite its prefix, so fractional values pass through.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        public virtual extern int SetDocViewZoom([System.Runtime.InteropServices.InAttribute()] float lZoom);
        
        /// <summary>
        /// The bookmark is chosen by its name string; DisplayBookmark and PrintFile below take only
        /// an int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        public virtual extern int GotoBookmark([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bookmarkName);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        public virtual extern int DisplayBookmark([System.Runtime.InteropServices.InAttribute()] int lFlag);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        public virtual extern int PrintFile([System.Runtime.InteropServices.InAttribute()] int lFlag);
        
        /// <summary>
        /// Both ref parameters are in/out: pDocInfo receives a BSTR and plDocInfoLen receives an
        /// int, and the caller's variables are overwritten after the call. GetCurrentDocInfoEx
        /// takes the same infoID and returns the string directly instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        public virtual extern int GetCurrentDocInfo([System.Runtime.InteropServices.InAttribute()] int infoID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string pDocInfo, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref int plDocInfoLen);
        
        /// <summary>
        /// plContext is the only ref int among the signing members. The value written into it is
        /// the lContext that SetSignType, SetSignPos, SetApproveInfo, SetSignAccount,
        /// AddedSignParam, SignPDF and SignPDFEx take.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        public virtual extern int InitSign([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OutAttribute()] ref int plContext);
        
        /// <summary>
        /// Three plain ints: the context and then two type codes, passed through unchecked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        public virtual extern int SetSignType([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] int signType, [System.Runtime.InteropServices.InAttribute()] int uersType);
        
        /// <summary>
        /// pageInfo is a string, while the coordinates are Int16 and limited to -32768..32767; a
        /// wider int needs an explicit cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        public virtual extern int SetSignPos([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string pageInfo, [System.Runtime.InteropServices.InAttribute()] System.Int16 posX, [System.Runtime.InteropServices.InAttribute()] System.Int16 posY);
        
        /// <summary>
        /// Seven arguments whose widths differ: approveFSize and approveFType are Int16, while
        /// approveWidth and approveHeight are int. An int value for an Int16 slot needs a cast, and
        /// swapping the two pairs would not compile without one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        public virtual extern int SetApproveInfo([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] int approveType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string approveText, [System.Runtime.InteropServices.InAttribute()] System.Int16 approveFSize, [System.Runtime.InteropServices.InAttribute()] System.Int16 approveFType, [System.Runtime.InteropServices.InAttribute()] int approveWidth, [System.Runtime.InteropServices.InAttribute()] int approveHeight);
        
        /// <summary>
        /// The username and password go in as two separate BSTRs after the context and account
        /// type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        public virtual extern int SetSignAccount([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] int accountType, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string username, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string password);
        
        /// <summary>
        /// Carries one paramID and string pair per call, so several parameters take several calls
        /// on the same context.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        public virtual extern int AddedSignParam([System.Runtime.InteropServices.InAttribute()] int lContext, [System.Runtime.InteropServices.InAttribute()] int paramID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string param);
        
        /// <summary>
        /// Unlike the signing members, this takes no context; the page and seal type are both int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        public virtual extern int VerifyPDF([System.Runtime.InteropServices.InAttribute()] int pageNum, [System.Runtime.InteropServices.InAttribute()] int sealType);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        public virtual extern int SetProjectInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string projectID, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string projectPsw);
        
        /// <summary>
        /// The rectangle is given by its four edges, not by size: left 10 and right 210 span 200
        /// units.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        public virtual extern int ResizePlugin([System.Runtime.InteropServices.InAttribute()] int left, [System.Runtime.InteropServices.InAttribute()] int top, [System.Runtime.InteropServices.InAttribute()] int right, [System.Runtime.InteropServices.InAttribute()] int bottom);
        
        /// <summary>
        /// Returns a BSTR that becomes a managed string, rather than an int like most members. The
        /// int it takes has the same type as the int results the other members return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetErrorMsg([System.Runtime.InteropServices.InAttribute()] int errorCode);
        
        /// <summary>
        /// The flag is an int rather than a bool, and it is paired with an int function id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        public virtual extern int SetAsynchronous([System.Runtime.InteropServices.InAttribute()] int funcID, [System.Runtime.InteropServices.InAttribute()] int isAsyn);
        
        /// <summary>
        /// Two ints, a type and a flag, passed through unchecked.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        public virtual extern int SetSignImgVisiable([System.Runtime.InteropServices.InAttribute()] int lTpye, [System.Runtime.InteropServices.InAttribute()] int lFlag);
        
        /// <summary>
        /// The display flag is paired with a button id, so one call addresses one button.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        public virtual extern int DisplayToolBar([System.Runtime.InteropServices.InAttribute()] int lDisplayFlag, [System.Runtime.InteropServices.InAttribute()] int buttonID);
        
        /// <summary>
        /// Takes four strings. SetUploadFileServerInfo below takes the same serverUrl, fileForm and
        /// extraParam without a filePath.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        public virtual extern int UploadFileToServer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string serverUrl, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string filePath, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string fileForm, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string extraParam);
        
        /// <summary>
        /// Both paths are in-only BSTRs: the source first, then the destination.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        public virtual extern int ConvertToPDF([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string srcFilePath, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string despFilePath);
        
        /// <summary>
        /// The flag is an Int16, not an int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        public virtual extern int SetScrollFlag([System.Runtime.InteropServices.InAttribute()] System.Int16 flag);
        
        /// <summary>
        /// The parent window handle is passed as a 32-bit int, so a managed IntPtr handle must be
        /// converted before the call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        public virtual extern int ShowPlugIn([System.Runtime.InteropServices.InAttribute()] int hwndParent);
        
        /// <summary>
        /// The widths are mixed: the page index is int, the positions and rotate are Int16, and
        /// alpha and fZoom are float.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        public virtual extern int AddQRCode([System.Runtime.InteropServices.InAttribute()] int nPageIndex, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrQRCodeContent, [System.Runtime.InteropServices.InAttribute()] System.Int16 nXPos, [System.Runtime.InteropServices.InAttribute()] System.Int16 nYPos, [System.Runtime.InteropServices.InAttribute()] float alpha, [System.Runtime.InteropServices.InAttribute()] float fZoom, [System.Runtime.InteropServices.InAttribute()] System.Int16 rotate);
        
        /// <summary>
        /// The source and destination paths are followed by an int flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        public virtual extern int DecodeDocument([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string sourceFile, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string despFile, [System.Runtime.InteropServices.InAttribute()] int lFlag);
        
        /// <summary>
        /// Takes no argument and returns a BSTR string; SetApprovePostfix below takes one string
        /// in.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetApproveInfo();
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        public virtual extern int SetApprovePostfix([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string approveText);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        public virtual extern int SetUploadFileServerInfo([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string serverUrl, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string fileForm, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string extraParam);
        
        /// <summary>
        /// Unlike InitSign, this takes no ref parameter and returns only an int.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        public virtual extern int InitSignEx();
        
        /// <summary>
        /// Takes the same lContext as SignPDF but returns the result string directly instead of
        /// writing it into a ref argument.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string SignPDFEx([System.Runtime.InteropServices.InAttribute()] int lContext);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetCurrentDocInfoEx([System.Runtime.InteropServices.InAttribute()] int infoID);
        
        /// <summary>
        /// Takes no argument and returns an int read from the control's own state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        public virtual extern int TGGetLastError();
    }
    
    /// <summary>
    /// Because this is an IDispatch interface, the control calls a sink through Invoke by dispatch
    /// id, so the sink is matched on id 1 rather than on its position in a vtable.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("47739CD4-6045-4E00-BC57-378D1E659C65")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ITGPDFPlugInCtrlEvents
    {
        /// <summary>
        /// Delivers three values in one callback: an int event id, an int error code and a BSTR
        /// message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void OnEventFinish([System.Runtime.InteropServices.InAttribute()] int eventID, [System.Runtime.InteropServices.InAttribute()] int errorCode, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string msg);
    }
    
    /// <summary>
    /// Has the same three parameters and marshalling as OnEventFinish, so a method attached to it
    /// can receive that callback's values. ComVisible(false) keeps the delegate out of anything
    /// exported to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void _ITGPDFPlugInCtrlEvents_OnEventFinishEventHandler([System.Runtime.InteropServices.In] int eventID, [System.Runtime.InteropServices.In] int errorCode, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string msg);
}
#pragma warning restore 1591
