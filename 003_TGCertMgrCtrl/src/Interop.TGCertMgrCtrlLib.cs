/*
 * Bridges the COM connection-point event OnEventFinish to .NET delegates. The event provider holds
 * the COM source through a weak reference and looks up its connection point when the first handler
 * is added. Each added handler gets its own sink helper, which is advised on that connection point
 * and kept in a list along with the cookie that Advise returns. COM calls OnEventFinish on a sink
 * helper, which forwards the call to its delegate. Removing the last handler, or calling Dispose,
 * unadvises the sinks, releases the connection point and clears the list, so the next add runs
 * Init again.
 */
namespace TGCertMgrCtrl {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
        /// <summary>
        /// The sink helper is the object handed to Advise: COM calls its interface method, and it
        /// relays the call to exactly one .NET delegate.
        /// </summary>
        [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _ITGCertMgrPluginEvents_SinkHelper
        : TGCertMgrCtrl._ITGCertMgrPluginEvents {
        
        // 事件處理常式
        public TGCertMgrCtrl._ITGCertMgrPluginEvents_OnEventFinishEventHandler m_OnEventFinishDelegate;
        
        // Cookie
        public int m_dwCookie;
        
        /// <summary>
        /// The add accessor assigns the delegate only after Advise returns, so a notification
        /// arriving in that gap hits the null check and is dropped.
        /// </summary>
        public void OnEventFinish(int lEventType, string qwMSG) {
            if ((m_OnEventFinishDelegate != null)) {
                m_OnEventFinishDelegate(lEventType, qwMSG);
            }
        }
        
        /// <summary>
        /// Only the provider creates sink helpers; the cookie and delegate are filled in after
        /// Advise succeeds.
        /// </summary>
        internal _ITGCertMgrPluginEvents_SinkHelper() {
            m_dwCookie = 0;
            m_OnEventFinishDelegate = null;
        }
    }
    
        internal sealed class _ITGCertMgrPluginEvents_EventProvider : TGCertMgrCtrl._ITGCertMgrPluginEvents_Event, System.IDisposable {
        
        /// <summary>
        /// A weak reference keeps the provider from holding the COM container alive; only Init
        /// reads it.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;

        // 已註冊的 sink helper 清單
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null before the first add and again after the last remove or Dispose; add treats null as
        /// the signal to run Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        // 初始化
        private void Init() {
            // Called from add while the lock is held: it builds an interface ID from the sixteen
            // bytes, asks the container for the matching connection point and starts an empty sink
            // list.
            System.Runtime.InteropServices.ComTypes.IConnectionPoint cp = default(System.Runtime.InteropServices.ComTypes.IConnectionPoint);
            System.Guid tmpGuid = default(System.Guid);
            byte[] tmpBytes = new byte[16];
            tmpBytes[0] = 214;
            tmpBytes[1] = 55;
            tmpBytes[2] = 240;
            tmpBytes[3] = 226;
            tmpBytes[4] = 84;
            tmpBytes[5] = 51;
            tmpBytes[6] = 113;
            tmpBytes[7] = 77;
            tmpBytes[8] = 160;
            tmpBytes[9] = 179;
            tmpBytes[10] = 72;
            tmpBytes[11] = 76;
            tmpBytes[12] = 31;
            tmpBytes[13] = 66;
            tmpBytes[14] = 248;
            tmpBytes[15] = 31;
            tmpGuid = new System.Guid(tmpBytes);
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(this.m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref tmpGuid, out cp);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(cp));
            // A fresh list replaces any old one, which is safe only because Init runs when no
            // sinks are registered.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        public event TGCertMgrCtrl._ITGCertMgrPluginEvents_OnEventFinishEventHandler OnEventFinish {
            // 可由 .NET 客戶端掛接用來接收事件的存取子方法
            add {
                // Passing lockTaken to Monitor.Enter lets the finally block call Exit only if the
                // lock was actually acquired.
                bool lockTaken = false;
                TGCertMgrCtrl._ITGCertMgrPluginEvents_SinkHelper sinkHelper = new TGCertMgrCtrl._ITGCertMgrPluginEvents_SinkHelper();
                int dwCookie = 0;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    // 建立事件槽，以廣播來自 connection point 的事件至客戶端
                    this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                    sinkHelper.m_dwCookie = dwCookie;
                    sinkHelper.m_OnEventFinishDelegate = value;
                    // 將新的 sink helper 加入至清單中
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            
            // 可由 .NET 客戶端掛接用來接收事件的存取子方法
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_aEventSinkHelpers != null)) {
                        // The scan stops at the first sink whose delegate equals value, so a
                        // handler added twice must be removed twice.
                        int intIndex = 0;
                        int intCount = m_aEventSinkHelpers.Count;
                        if ((0 < intCount)) {
                            do {
                                TGCertMgrCtrl._ITGCertMgrPluginEvents_SinkHelper sinkHelper = ((TGCertMgrCtrl._ITGCertMgrPluginEvents_SinkHelper)(this.m_aEventSinkHelpers[intIndex]));
                                // 若要從清單中刪除任何相應的事件槽，請檢查要解除註冊的事件處理常式
                                if (((sinkHelper.m_OnEventFinishDelegate != null) 
                                            && sinkHelper.m_OnEventFinishDelegate.Equals(value))) {
                                    this.m_aEventSinkHelpers.RemoveAt(intIndex);
                                    // 中斷與 connection point 的連線
                                    this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // intCount is the count taken before RemoveAt, so 1 means the
                                    // list is now empty. With one handler registered, its removal
                                    // releases the connection point; with two, the remaining sink
                                    // stays advised.
                                    if ((intCount == 1)) {
                                        // 這是我們最後的事件槽，因此釋放 connection point
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        // 將 connectionpoint 設為 null
                                        this.m_ConnectionPoint = null;
                                        // With the list set to null, a later remove matches
                                        // nothing until an add runs Init again.
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                intIndex = (intIndex + 1);
                            }
                            while ((intIndex < intCount));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// The cast throws if pContainer does not implement IConnectionPointContainer; the
        /// connection point lookup waits until the first add.
        /// </summary>
        public _ITGCertMgrPluginEvents_EventProvider(object pContainer) {
                        this.m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(pContainer)), false);
            }
        
        /// <summary>
        /// Dispose locks the same object as the accessors, so it cannot interleave with an add or
        /// remove.
        /// </summary>
        public void Dispose() {
            lock (this) {
                if ((this.m_ConnectionPoint != null)) {
                    // The list is non-null whenever the connection point is, because Init sets
                    // both and the other paths clear them together.
                    foreach (TGCertMgrCtrl._ITGCertMgrPluginEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers) {
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            System.GC.SuppressFinalize(this);
        }
    }
}
