/*
 * Wraps a COM certificate component for .NET. CMSCOMClass is an imported COM class whose extern
 * methods are forwarded by the runtime's COM interop to the component through fixed dispatch ids.
 * Its events reach .NET through the _DCMSCOMEvents source interface. _DCMSCOMEvents_EventProvider
 * takes the created component object as a connection point container, looks up the event
 * connection point in Init, and keeps an ArrayList for _DCMSCOMEvents_SinkHelper objects, each
 * with an m_dwCookie field. Many calls return only a bool, and several getters take no arguments,
 * so results live inside the component and depend on the order of calls made on the same instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CMSCOMLib
{
    /// <summary>
    /// FHidden keeps this type out of type library browsers, and ClassInterfaceType.None means COM
    /// sees only the _DCMSCOMEvents interface it implements, not a generated class interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DCMSCOMEvents_SinkHelper : _DCMSCOMEvents
    {
        /// <summary>
        /// Public and mutable so the event provider can set it per sink; each new helper starts at
        /// zero.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Internal, so only code in this assembly, such as the event provider, can create sink
        /// helpers.
        /// </summary>
        internal _DCMSCOMEvents_SinkHelper() : base()
        {
            this.m_dwCookie = 0;
        }
    }

    internal sealed partial class _DCMSCOMEvents_EventProvider :
        _DCMSCOMEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once from the object passed to the constructor. The cast there throws
        /// InvalidCastException if that object is not a connection point container.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sink helpers created for event subscriptions. It stays null until Init runs.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// The component's connection point for the event interface. It is null until Init has
        /// looked it up.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Must run before any subscription work, because the constructor only stores the container
        /// and does not call this method.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            // The sixteen bytes form the interface id of the event source, and FindConnectionPoint
            // matches the connection point against that id.
            Guid g = new Guid(new byte[] { 69, 48, 147, 207, 201, 177, 206, 78, 167, 209, 174, 62, 154, 230, 195, 168 });
            // Asks the component for the connection point of that interface. If the component has
            // none, the COM call fails and the runtime raises an exception, so the fields below
            // stay unset.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pCP;
            // The list is created only after the lookup succeeds, so a failed lookup leaves both
            // fields null together.
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Receives the COM object created for CMSCOMClass. Nothing is looked up here, so building
        /// a provider is cheap and cannot fail on a missing connection point.
        /// </summary>
        public _DCMSCOMEvents_EventProvider(Object CreatedObject) : base()
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)CreatedObject;
        }

        /// <summary>
        /// Runs the provider's cleanup directly, then tells the garbage collector to skip the
        /// finalizer so the cleanup does not run a second time.
        /// </summary>
        public void Dispose()
        {
            Finalize();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// ComImport makes "new CMSCOMClass()" create the COM object registered under this class id.
    /// ComSourceInterfaces names the event interface, in a null-separated list ending in a double
    /// null, whose events .NET exposes through _DCMSCOMEvents_Event.
    /// </summary>
    [ComImport]
    [Guid("2B92874C-DCA6-4641-AEA5-BAEDE459B41C")]
    [ComSourceInterfaces("CMSCOMLib._DCMSCOMEvents\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    public class CMSCOMClass : _DCMSCOM, CMSCOM, _DCMSCOMEvents_Event
    {
        /// <summary>
        /// Every extern here has no managed body. The runtime forwards each call to the component
        /// by its DispId, so changing a DispId calls a different component method. PreserveSig
        /// hands back the component's own return value instead of mapping an HRESULT to an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(11)]
        public virtual extern bool Initialize([MarshalAs(UnmanagedType.BStr)] string ProviderName, [MarshalAs(UnmanagedType.BStr)] string Password);

        /// <summary>
        /// Returns only success or failure. Any signed output must be read from the component
        /// afterwards, on the same instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(12)]
        public virtual extern bool Sign([MarshalAs(UnmanagedType.BStr)] string Content);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(13)]
        public virtual extern bool Verify([MarshalAs(UnmanagedType.BStr)] string Content, [MarshalAs(UnmanagedType.BStr)] string SignedData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(14)]
        public virtual extern bool Encrypt([MarshalAs(UnmanagedType.BStr)] string Content, [MarshalAs(UnmanagedType.BStr)] string CertPem);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(15)]
        public virtual extern bool Decrypt([MarshalAs(UnmanagedType.BStr)] string EncryptedData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(16)]
        public virtual extern bool CertParse([MarshalAs(UnmanagedType.BStr)] string CertPem);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(17)]
        public virtual extern bool InitializeGM([MarshalAs(UnmanagedType.BStr)] string GMDLLFileName, [MarshalAs(UnmanagedType.BStr)] string Password);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(18)]
        public virtual extern bool GetAllCSPInfo();

        /// <summary>
        /// The algorithm is a short code passed straight through. The shown code gives it no
        /// meaning or range check.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(19)]
        public virtual extern bool Digest([MarshalAs(UnmanagedType.BStr)] string srcData, short algo);

        /// <summary>
        /// Takes an integer error id and returns text from the component. A false result from the
        /// bool methods carries no detail by itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(20)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetLastErrorInfo(int errorid);

        /// <summary>
        /// These getters take no certificate argument. They report on state already held by the
        /// component, so they give meaningful values only after a call that loads a certificate on
        /// this instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(21)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertVersion();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(22)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetSerialNumber();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(23)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetSignatureAlgorithm();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(24)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetIssuer();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(25)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetSubject();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(26)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetNotBefore();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(27)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetNotAfter();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(28)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetKeyUsage();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(29)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCert();

        /// <summary>
        /// CertType, like the Item strings of the next two methods, selects which value to return.
        /// The component interprets it; this wrapper passes it through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(30)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertEx(short CertType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(31)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetSubjectEx([MarshalAs(UnmanagedType.BStr)] string Item);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(32)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetIssuerEx([MarshalAs(UnmanagedType.BStr)] string Item);

        /// <summary>
        /// Stores a password inside the component for later calls. ClearPasswd, the next method,
        /// exists to remove it again.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(33)]
        public virtual extern bool SetPasswd([MarshalAs(UnmanagedType.BStr)] string szInterface, [MarshalAs(UnmanagedType.BStr)] string szPasswd, int lCKType);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(34)]
        public virtual extern bool ClearPasswd();

        /// <summary>
        /// Unlike the argument-free getters, this method and GetCertInfoEx take the certificate
        /// text directly. lItem selects the field and szExOid names an extension.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(35)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertInfo([MarshalAs(UnmanagedType.BStr)] string szCertPem, int lItem, [MarshalAs(UnmanagedType.BStr)] string szExOid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(36)]
        public virtual extern bool VerifyCert([MarshalAs(UnmanagedType.BStr)] string szCertPem);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(37)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string SignEnvelope([MarshalAs(UnmanagedType.BStr)] string szData);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(38)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string VerifySignEnvelope([MarshalAs(UnmanagedType.BStr)] string szSigned);

        /// <summary>
        /// Works on file paths, which the component itself opens and writes. Only a bool reports
        /// whether reading the source or writing the target succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(39)]
        public virtual extern bool EncryptFile([MarshalAs(UnmanagedType.BStr)] string strFromFile, [MarshalAs(UnmanagedType.BStr)] string strEncFile, [MarshalAs(UnmanagedType.BStr)] string strCertPem);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(40)]
        public virtual extern bool DecryptFile([MarshalAs(UnmanagedType.BStr)] string strEncFile, [MarshalAs(UnmanagedType.BStr)] string strToFile);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(41)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetExtensionInfo([MarshalAs(UnmanagedType.BStr)] string Item);

        /// <summary>
        /// strToWhere is passed through for the component to interpret. The certificate it loads
        /// from the PFX file becomes state for later calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(42)]
        public virtual extern bool CertParsePfx([MarshalAs(UnmanagedType.BStr)] string strPathName, [MarshalAs(UnmanagedType.BStr)] string strPassWord, [MarshalAs(UnmanagedType.BStr)] string strToWhere);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(43)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertInfoPfx([MarshalAs(UnmanagedType.BStr)] string szPathName, int lItem, [MarshalAs(UnmanagedType.BStr)] string szPassWord);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(44)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetUKeyList();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(45)]
        public virtual extern bool SelectUKey([MarshalAs(UnmanagedType.BStr)] string strDevName, [MarshalAs(UnmanagedType.BStr)] string strPWD);

        /// <summary>
        /// Returns an int rather than a list of names, unlike GetUKeyList above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(46)]
        public virtual extern int GetSKFUkeyList();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(47)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertFromUKey([MarshalAs(UnmanagedType.BStr)] string strDevName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(48)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCertInfoEx([MarshalAs(UnmanagedType.BStr)] string szCertPem, int lItem, [MarshalAs(UnmanagedType.BStr)] string szExOid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(49)]
        public virtual extern bool IsLogIn([MarshalAs(UnmanagedType.BStr)] string strDevName);

        /// <summary>
        /// Returns an int status rather than a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(50)]
        public virtual extern int SetDevEvent();

        /// <summary>
        /// -552 is the standard COM dispatch id for showing a control's About box.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [PreserveSig]
        [DispId(-552)]
        public virtual extern void AboutBox();
    }
}
