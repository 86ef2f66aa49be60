/*
 * Declares the managed view of a COM control: three enums with fixed integer values, the dual
 * interface ICaTool that callers invoke, the dispatch-only interface ICaToolEvents whose methods
 * the control calls back, and one delegate per event method. No method has a body here. Each
 * ICaTool call is routed by the runtime to the COM object, with strings passed as BSTRs.
 * Ralviren_GetErrorCode returns an int of the kind Ralviren_GetErrorMsg takes.
 */
namespace MelnoNo
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	
	
	/// <summary>
	/// Values cross to COM as plain integers, so the numbers must stay as they are for the COM side
	/// to read them correctly.
	/// </summary>
	[Guid("4C928DA9-387B-47BD-BD77-F01B0AEAF301")]
	public enum TxPrintScale
	{
		
		poNone = 0,
		
		poProportional = 1,
		
		poPrintToFit = 2,
	}
	
	[Guid("E22FC63A-6698-431A-B310-C982D77405F2")]
	public enum TxMouseButton
	{
		
		mbLeft = 0,
		
		mbRight = 1,
		
		mbMiddle = 2,
	}
	
	[Guid("31D3A08B-C3E6-4382-91B8-03F238D87E45")]
	public enum TxActiveFormBorderStyle
	{
		
		afbNone = 0,
		
		afbSingle = 1,
		
		afbSunken = 2,
		
		afbRaised = 3,
	}
	
	[ComImport()]
	[Guid("9CFAA94A-CDED-4E21-B39F-1E80C462E555")]
	[TypeLibType(((short)(4160)))]
	public interface ICaTool
	{
		
		/// <summary>
		/// DispId -512 is the standard stock Font property id, and all three Font accessors below
		/// share it as one property.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(-512)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[return: ComAliasName("stdole.IFontDisp")]
		stdole.IFontDisp get_Font();
		
		/// <summary>
		/// let_Font is the by-value property put.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(-512)]
		void let_Font(
			[MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp"), In()] stdole.IFontDisp Value);
		
		/// <summary>
		/// set_Font is the by-reference property putref, which hands over the font object itself.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[SpecialName]
		[DispId(-512)]
		void set_Font(
			[MarshalAs(UnmanagedType.Interface), ComAliasName("stdole.IFontDisp"), In()] ref stdole.IFontDisp Value);
		
		/// <summary>
		/// The bool result reports whether loading succeeded for the given short type code.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(217)]
		bool Ralviren_LoadCa(
			[In()] short nCaType);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(218)]
		void Ralviren_CloseCa();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(219)]
		short Ralviren_GetCaType();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(220)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetVersion();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(221)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetKeySerial();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(222)]
		int Ralviren_GetErrorCode();
		
		/// <summary>
		/// The input code has the same int type that Ralviren_GetErrorCode returns.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(223)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetErrorMsg(
			[In()] int nErrCode);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(224)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCert();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(225)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetEnrcCert();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(226)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertSN();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(227)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertCoName();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(228)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertCoCode();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(229)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertEndTime();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(230)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertIssuerDN();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(231)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_GetSignCertDN();
		
		/// <summary>
		/// Both inputs and the result are BSTR strings.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(232)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_EncryptData(
			[MarshalAs(UnmanagedType.BStr), In()] string nData, 
			[MarshalAs(UnmanagedType.BStr), In()] string nCert);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(233)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_DecryptData(
			[MarshalAs(UnmanagedType.BStr), In()] string nData);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(234)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string Ralviren_EncryptSignData(
			[MarshalAs(UnmanagedType.BStr), In()] string nData);
		
		/// <summary>
		/// Unlike the other data calls, this one returns an int rather than a string.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(235)]
		int Ralviren_DecryptSignData(
			[MarshalAs(UnmanagedType.BStr), In()] string nData, 
			[MarshalAs(UnmanagedType.BStr), In()] string nSignValue, 
			[MarshalAs(UnmanagedType.BStr), In()] string nCert);
	}
	
	[ComImport()]
	[Guid("429F66BF-5BE1-41E2-B74B-82E98261970D")]
	[TypeLibType(((short)(4096)))]
	[InterfaceType(((short)(2)))]
	public interface ICaToolEvents
	{
		
		/// <summary>
		/// PreserveSig keeps each call exactly as declared, with no HRESULT-to-exception rewriting.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(201)]
		[PreserveSig()]
		void OnActivate();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(202)]
		[PreserveSig()]
		void OnClick();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(203)]
		[PreserveSig()]
		void OnCreate();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(204)]
		[PreserveSig()]
		void OnDblClick();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(205)]
		[PreserveSig()]
		void OnDestroy();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(206)]
		[PreserveSig()]
		void OnDeactivate();
		
		/// <summary>
		/// Key is passed by reference, so a handler can change it and the control sees the new
		/// value.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(207)]
		[PreserveSig()]
		void OnKeyPress(
			[In(), Out()] ref short Key);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(208)]
		[PreserveSig()]
		void OnPaint();
	}
	
	/// <summary>
	/// Each delegate repeats the signature of one ICaToolEvents method, so .NET handlers can be
	/// attached to the matching event. ComVisible(false) keeps the delegates out of COM.
	/// </summary>
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnActivateEventHandler();
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnClickEventHandler();
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnCreateEventHandler();
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnDblClickEventHandler();
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnDestroyEventHandler();
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnDeactivateEventHandler();
	
	/// <summary>
	/// The ref short mirrors OnKeyPress, so a value a handler assigns flows back through the event.
	/// </summary>
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnKeyPressEventHandler(
		[In(), Out()] ref short Key);
	
	[ComVisible(false)]
	public delegate void ICaToolEvents_OnPaintEventHandler();
}
