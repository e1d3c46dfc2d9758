/*
 * Declares the .NET view of a COM automation component: numbered enums for object kinds and
 * request codes, a creatable COM class, the interfaces it and its automation objects expose, and
 * the code that delivers its Record event to .NET delegates. A client creates CSSCoCASClass, and
 * the runtime forwards each extern method to the matching method on the underlying COM object.
 * ISSAutomation objects and the AUTO_ enum values are passed between caller and component as plain
 * COM arguments. Subscribing to Record goes through _ISSCASEvents_EventProvider, which finds the
 * component's connection point on first use, registers one _ISSCASEvents_SinkHelper per delegate,
 * and tears the connection down when the last delegate is removed. The provider's sink list and
 * connection point are shared state, changed only while a lock on the provider is held.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace cascomLib {
    /// <summary>
    /// Object kinds passed to ISSAutomation.GetChild and GetChildNames; each value crosses to COM
    /// as its integer, so the numbers must stay as written.
    /// </summary>
    public enum AUTO_OBJECTTYPE {
        OBJTYPE_NULL = 0,
        OBJTYPE_APPLICATION = 1,
        OBJTYPE_MENU = 2,
        OBJTYPE_TOOLBAR = 3,
        OBJTYPE_NAVCONTROL = 4,
        OBJTYPE_VIEW = 5,
        OBJTYPE_APPLET = 6,
        OBJTYPE_CONTROL = 7,
        OBJTYPE_LISTCONTROL = 8,
        OBJTYPE_TREECONTROL = 9,
        OBJTYPE_CHARTCONTROL = 10,
        OBJTYPE_SUBCONTROL = 11,
        OBJTYPE_THREADBAR = 12,
        OBJTYPE_EXTOBJECT = 13,
        OBJTYPE_PLAYBARCONTROL = 14,
        OBJTYPE_ALPHATABCONTROL = 15,
        /// <summary>
        /// Its value, 16, equals the count of the members before it (0 through 15) and is not
        /// itself an object kind.
        /// </summary>
        OBJTYPE_NUMTYPES = 16,
    }

    /// <summary>
    /// Request codes passed to ISSAutomation.HandleAutoRequest; the COM side receives only the
    /// integer, so adding, removing or renumbering a member changes which request the component
    /// carries out.
    /// </summary>
    public enum AUTO_REQID {
        REQID_NULL = 0,
        REQID_PROCESSACCELERATOR = 1,
        REQID_TOOLBAR = 2,
        REQID_NAVCONTROL_GOTOSCREEN = 3,
        REQID_NAVCONTROL_GOTODETAILVIEW = 4,
        REQID_NAVCONTROL_GOTOVIEW = 5,
        REQID_ALPHATAB_CLICK = 6,
        REQID_SETFOCUS = 7,
        REQID_BUTTONCLICK = 8,
        REQID_OPENMENU = 9,
        REQID_CLOSEMENU = 10,
        REQID_SELECTMENUITEM = 11,
        REQID_GOTOITEM = 12,
        REQID_CHARTDRILLDOWN = 13,
        REQID_EXECUTETHREADBARLINK = 14,
        REQID_CLEARFOCUS = 15,
        REQID_SETVALUE = 16,
        REQID_SHOWPOPUPAPPLET = 17,
        REQID_SHOWPOPUP = 18,
        REQID_CANCELPOPUP = 19,
        REQID_CLOSEPOPUP = 20,
        REQID_SELECTLOVITEM = 21,
        REQID_SHOWLOVS = 22,
        REQID_SELECTRBITEM = 23,
        REQID_SETROWFOCUS = 24,
        REQID_SELECTROW = 25,
        REQID_SORTCOLUMN = 26,
        REQID_SETCELLFOCUS = 27,
        SETCELREQID_LVALUE = 28,
        REQID_CLICKHIERARCHYNODE = 29,
        REQID_SCROLLUP = 30,
        REQID_SCROLLDOWN = 31,
        REQID_SCROLLLEFT = 32,
        REQID_SCROLLRIGHT = 33,
        REQID_DRILLDOWNCOL = 34,
        REQID_NEXTROWSET = 35,
        REQID_PREVROWSET = 36,
        REQID_NEXTROW = 37,
        REQID_PREVROW = 38,
        REQID_EXPANDITEM = 39,
        REQID_COLLAPSEITEM = 40,
        REQID_SELECTITEM = 41,
        REQID_GOTONEXTPAGE = 42,
        REQID_GOTOPREVPAGE = 43,
        REQID_SELECTCALCKEY = 44,
        REQID_SETCURRENCYCODE = 45,
        REQID_SETEXCHANGEDATE = 46,
        REQID_SETAMOUNT = 47,
        REQID_SHOWCODEPOPUP = 48,
        REQID_SHOWDATEPOPUP = 49,
        REQID_SHOWCALCULATORPOPUP = 50,
        REQID_CLOSECURRENCYPOPUP = 51,
        REQID_SCROLLMONTHNEXT = 52,
        REQID_SCROLLMONTHPREV = 53,
        REQID_SELECTDAY = 54,
        REQID_SELECTMONTH = 55,
        REQID_SELECTYEAR = 56,
        REQID_SETTIME = 57,
        REQID_SELECTTIMEZONE = 58,
        REQID_CLOSECALPOPUP = 59,
        REQID_CANCELCALPOPUP = 60,
        REQID_TASKCLOSE = 61,
        REQID_TASKDONE = 62,
        REQID_TASKNEXT = 63,
        REQID_TASKSTART = 64,
        REQID_TASKSTEP = 65,
        REQID_TASKSTEPVIEW = 66,
        REQID_TASKSUBSTEPTOGGLE = 67,
        REQID_TASKGOTOINBOX = 68,
        REQID_CTB_RETRIEVEBUTTONTOOLTIP = 69,
        REQID_CTB_SETWORKEDIT = 70,
        REQID_CTB_SELECTWORKITEM = 71,
        REQID_FLO_ADD_CONNECTOR = 72,
        REQID_FLO_SELECTION_CHANGED = 73,
        REQID_FLO_ADD_SHAPE = 74,
        REQID_FLO_DELETE_OBJECT = 75,
        REQID_FLO_DOUBLE_CLICK = 76,
        REQID_FLO_GRID_TOGGLE = 77,
        REQID_FLO_MOVE_OBJECT = 78,
        REQID_FLO_SELECT_OBJECT = 79,
        REQID_FLO_CONNECT_SHAPE = 80,
        REQID_FLO_PRINT = 81,
        REQID_FLO_SNAPTOGRID = 82,
        REQID_FLO_ZOOM = 83,
        REQID_FLO_HOTSPOTS = 84,
        REQID_FLO_AUTOSIZE = 85,
        REQID_FLO_SIZEDEFAULT = 86,
        REQID_FLO_MOVERIGHT1 = 87,
        REQID_FLO_MOVELEFT1 = 88,
        REQID_FLO_MOVEUP1 = 89,
        REQID_FLO_MOVEDOWN1 = 90,
        REQID_FLO_MOVERIGHT = 91,
        REQID_FLO_MOVELEFT = 92,
        REQID_FLO_MOVEUP = 93,
        REQID_FLO_MOVEDOWN = 94,
        REQID_FLO_EXPANDRIGHT1 = 95,
        REQID_FLO_EXPANDLEFT1 = 96,
        REQID_FLO_EXPANDUP1 = 97,
        REQID_FLO_EXPANDDOWN1 = 98,
        REQID_FLO_EXPANDRIGHT = 99,
        REQID_FLO_EXPANDLEFT = 100,
        REQID_FLO_EXPANDUP = 101,
        REQID_FLO_EXPANDDOWN = 102,
        REQID_FLO_UNDO = 103,
        REQID_FLO_REDO = 104,
        REQID_FLO_RESIZE = 105,
        REQID_FLO_ALIGNLEFTS = 106,
        REQID_FLO_ALIGNRIGHTS = 107,
        REQID_FLO_ALIGNCENTERS = 108,
        REQID_FLO_ALIGNTOPS = 109,
        REQID_FLO_ALIGNMIDDLES = 110,
        REQID_FLO_ALIGNBOTTOMS = 111,
        REQID_FLO_SAMESIZEWIDTH = 112,
        REQID_FLO_SAMESIZEHEIGHT = 113,
        REQID_FLO_SAMESIZEBOTH = 114,
        REQID_FLO_ADD_INFLUENCE = 115,
        REQID_FLO_ADD_REPORT_TO = 116,
        REQID_FUN_PRINT = 117,
        REQID_RUL_CLICK_BUTTON = 118,
        REQID_RUL_SELECT_ITEM = 119,
        REQID_RUL_SET_EXPRESSION = 120,
        REQID_RUL_CLEAR_EXPRESSION = 121,
        REQID_RUL_IS_BUTTON_ENABLED = 122,
        REQID_RUL_ITEM_COUNT = 123,
        REQID_RUL_ENUMERATE_ITEM = 124,
        REQID_ENTER_KEY = 125,
        REQID_ENTER_KEY_END = 126,
        REQID_DOUBLE_CLICK = 127,
        REQID_ARROW_KEY = 128,
        REQID_SHOWMESSAGEBOX = 129,
    }

    /// <summary>
    /// The Guid is the class identifier used when this class is created with new; the runtime then
    /// makes the COM object and routes each extern member through it. ComSourceInterfaces names the
    /// event interface whose calls surface as the Record event.
    /// </summary>
    [ComImport]
    [GuidAttribute("1ADA75A9-D8A5-4377-B089-3C417E37098B")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfacesAttribute("cascomLib._ISSCASEvents\0\0")]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    public class CSSCoCASClass : ISSCAS, CSSCoCAS, _ISSCASEvents_Event, ISSCASAutomation {
        /// <summary>
        /// InternalCall with extern means there is no managed body: the call goes to the COM
        /// object's implementation of the same ISSCAS method, matched by DispId 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispIdAttribute(1)]
        public virtual extern void AttachAppObject([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2)]
        public virtual extern void OnUnload();
        
        /// <summary>
        /// eventObjType is a plain int here, not AUTO_OBJECTTYPE, so callers must pass the numeric
        /// value themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispIdAttribute(3)]
        public virtual extern void FireRecorderEvent([In] int eventId, [In, MarshalAs(UnmanagedType.Interface)] ISSAutomation pEventObj, [In] int eventObjType, [In, MarshalAs(UnmanagedType.Interface)] ISSPropertySet pArgs);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispIdAttribute(4)]
        public virtual extern void OnAppReady([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);
        
        /// <summary>
        /// Adding or removing a handler goes to the COM event machinery, which, as the provider
        /// below shows, registers a separate sink with the component's connection point for each
        /// delegate.
        /// </summary>
        public virtual extern event _ISSCASEvents_RecordEventHandler Record;

        /// <summary>
        /// Each ISSCASAutomation method returns an int status and reports a message through errMsg;
        /// the BStr marshaling turns the returned COM string into a .NET string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SetSubmitTimeout([In] int timeOut, [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int StartLogging([In, MarshalAs(UnmanagedType.BStr)] string filename, [In] bool bAppend, [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int StopLogging([MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetLastError([MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int StartRecording([MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int StopRecording([MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetObjectFromId([In, MarshalAs(UnmanagedType.BStr)] string htmlId, [MarshalAs(UnmanagedType.BStr)] out string casODS, [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetRootObject([MarshalAs(UnmanagedType.BStr)] out string casODS, [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetObjectContents([In] int nMode, [In, MarshalAs(UnmanagedType.BStr)] string casODS, [MarshalAs(UnmanagedType.BStr)] out string casContentXML, [MarshalAs(UnmanagedType.BStr)] out string errMsg);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int GetObjectDefinitions([In, MarshalAs(UnmanagedType.BStr)] string ver, [MarshalAs(UnmanagedType.BStr)] out string casDefnXML, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
    
        /// <summary>
        /// Args and retVal are marshaled as VARIANTs, so Args may hold any value COM can carry in a
        /// VARIANT and retVal comes back as whatever type the component put in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int Submit([In, MarshalAs(UnmanagedType.BStr)] string casODS, [In, MarshalAs(UnmanagedType.BStr)] string methodName, [In, MarshalAs(UnmanagedType.Struct)] object Args, [MarshalAs(UnmanagedType.Struct)] out object retVal, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
    }
    
    /// <summary>
    /// An IUnknown-only interface: calls bind by position in the vtable, not by name or DispId, so
    /// the member order below must match the component's and must not be rearranged.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FOleAutomation)]
    [GuidAttribute("DB8D45CB-381A-4ABB-9E92-BDAD9AD86664")]
    public interface ISSAutomation {
        
        [return: MarshalAs(UnmanagedType.Interface)]
        ISSAutomation GetParent();
        
        [return: MarshalAs(UnmanagedType.Interface)]
        ISSAutomation GetChild([In] AUTO_OBJECTTYPE eType, [In, MarshalAs(UnmanagedType.BStr)] string name);
        
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetChildNames([In] AUTO_OBJECTTYPE type);
        
        /// <summary>
        /// pAuxParams is passed by reference as a VARIANT together with auxArrSize, a 16-bit count
        /// of how many auxiliary entries it holds.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetProperty([In, MarshalAs(UnmanagedType.BStr)] string name, [In, MarshalAs(UnmanagedType.Struct)] ref object pAuxParams, [In] short auxArrSize);
        
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAllProperties();
        
        /// <summary>
        /// vParam is a VARIANT whose expected content depends on eReqId; the VARIANT result is
        /// returned unchanged to the caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        object HandleAutoRequest([In] AUTO_REQID eReqId, [In, MarshalAs(UnmanagedType.Struct)] object vParam);
        
        /// <summary>
        /// After a call on this interface fails, this method and GetLastErrorText give the
        /// component's error code and text.
        /// </summary>
        short GetLastErrorCode();
        
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetLastErrorText();
    }
    
    /// <summary>
    /// A dual interface: it is callable both through its vtable, which follows member order, and
    /// through IDispatch, which uses the DispIds, so both must stay as they are.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [GuidAttribute("F38A9AB5-8447-4124-890B-3144F455228E")]
    public interface ISSCAS {
        
        [DispIdAttribute(1)]
        void AttachAppObject([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);
        
        [DispIdAttribute(2)]
        void OnUnload();
        
        [DispIdAttribute(3)]
        void FireRecorderEvent([In] int eventId, [In, MarshalAs(UnmanagedType.Interface)] ISSAutomation pEventObj, [In] int eventObjType, [In, MarshalAs(UnmanagedType.Interface)] ISSPropertySet pArgs);
        
        [DispIdAttribute(4)]
        void OnAppReady([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp);
    }
    
    /// <summary>
    /// DispIds 1 to 11 follow declaration order; late-bound callers find each method by its number,
    /// so order and numbers must not drift apart.
    /// </summary>
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    [GuidAttribute("245D9917-E406-451B-8FB8-E5A6F1063C42")]
    public interface ISSCASAutomation {
        
        [DispIdAttribute(1)]
        int SetSubmitTimeout([In] int timeOut, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(2)]
        int StartLogging([In, MarshalAs(UnmanagedType.BStr)] string filename, [In] bool bAppend, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(3)]
        int StopLogging([MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(4)]
        int GetLastError([MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(5)]
        int StartRecording([MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(6)]
        int StopRecording([MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(7)]
        int GetObjectFromId([In, MarshalAs(UnmanagedType.BStr)] string htmlId, [MarshalAs(UnmanagedType.BStr)] out string casODS, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(8)]
        int GetRootObject([MarshalAs(UnmanagedType.BStr)] out string casODS, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(9)]
        int GetObjectContents([In] int nMode, [In, MarshalAs(UnmanagedType.BStr)] string casODS, [MarshalAs(UnmanagedType.BStr)] out string casContentXML, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(10)]
        int GetObjectDefinitions([In, MarshalAs(UnmanagedType.BStr)] string ver, [MarshalAs(UnmanagedType.BStr)] out string casDefnXML, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
        
        [DispIdAttribute(11)]
        int Submit([In, MarshalAs(UnmanagedType.BStr)] string casODS, [In, MarshalAs(UnmanagedType.BStr)] string methodName, [In, MarshalAs(UnmanagedType.Struct)] object Args, [MarshalAs(UnmanagedType.Struct)] out object retVal, [MarshalAs(UnmanagedType.BStr)] out string errMsg);
    }

    /// <summary>
    /// The sink object the COM connection point calls back into; each one holds a single subscriber
    /// delegate and the cookie that identifies its registration.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public sealed class _ISSCASEvents_SinkHelper : _ISSCASEvents {
        
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise; Unadvise needs exactly this value to detach
        /// the sink, so it must be kept for as long as the sink is registered.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Delegate that receives the forwarded event; while it is null, incoming calls are
        /// dropped.
        /// </summary>
        public _ISSCASEvents_RecordEventHandler m_RecordDelegate;

        /// <summary>
        /// Internal, so only code in this assembly, here the event provider, creates sinks; both
        /// fields start empty and are filled in after Advise succeeds.
        /// </summary>
        internal _ISSCASEvents_SinkHelper() {
            m_dwCookie = 0;
            m_RecordDelegate = null;
        }

        /// <summary>
        /// Called by the component when it raises Record; because c is passed by reference, a value
        /// the handler assigns to it is handed back through the same argument.
        /// </summary>
        public void Record(string a, string b, ref object c) {
            if (m_RecordDelegate != null) {
                m_RecordDelegate(a, b, ref c);
            }
            else {
                return;
            }
        }
    }

    internal sealed partial class _ISSCASEvents_EventProvider : _ISSCASEvents_Event, IDisposable {
        
        /// <summary>
        /// One sink per subscribed delegate, in subscription order; null before the first
        /// subscription and again after the last one is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Set once by the constructor from the COM object the events come from; Init queries it
        /// for the connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Null until the first handler is added; the add accessor uses this null check to decide
        /// whether Init must run.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Looks up the connection point for the event interface whose identifier is built from the
        /// byte array, then starts a fresh sink list for the handlers that follow.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempCP;
            System.Guid g = new System.Guid(new byte[] {
                        191,
                        106,
                        80,
                        97,
                        230,
                        213,
                        117,
                        65,
                        132,
                        21,
                        168,
                        251,
                        90,
                        2,
                        226,
                        178});
            // If the component has no connection point for this identifier, the COM call fails
            // with an exception, which leaves m_ConnectionPoint null so a later add tries again.
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out tempCP);
            m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempCP));
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        public event _ISSCASEvents_RecordEventHandler Record {
        add {
            // The lock on this provider keeps a concurrent add or remove from seeing the sink list
            // and connection point out of step.
            System.Threading.Monitor.Enter(this);
            try {
                if ((m_ConnectionPoint == null)) {
                    Init();
                }
                // Each handler gets its own sink and its own Advise, so adding the same delegate
                // twice registers two sinks and it runs twice for every event.
                _ISSCASEvents_SinkHelper sinkHelper = new _ISSCASEvents_SinkHelper();
                int cookie = 0;
                // If Advise throws, the sink never reaches the list and the finally block still
                // releases the lock.
                m_ConnectionPoint.Advise(sinkHelper, out cookie);
                sinkHelper.m_dwCookie = cookie;
                // An event that arrives between Advise and this assignment finds no delegate and
                // is dropped by the sink's null check.
                sinkHelper.m_RecordDelegate = value;
                m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        remove {
            System.Threading.Monitor.Enter(this);
            try {
                // The list is still null if no handler was ever added, so removing then does
                // nothing.
                if ((m_aEventSinkHelpers != null)) {
                    // count is taken before any removal, so below it means how many sinks existed
                    // before this call.
                    int count = m_aEventSinkHelpers.Count;
                    for (int index = 0; (index < count); index = (index + 1)) {
                        _ISSCASEvents_SinkHelper sinkHelper = ((_ISSCASEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                        // Delegate Equals compares target and method; only the first matching sink
                        // is removed, so a delegate added twice needs two removals.
                        if (((sinkHelper.m_RecordDelegate != null) 
                                    && sinkHelper.m_RecordDelegate.Equals(value))) {
                            m_aEventSinkHelpers.RemoveAt(index);
                            // Unadvise uses the stored cookie, so the component stops calling this
                            // sink.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                            // count == 1 means the list just became empty; for example, with two
                            // handlers the first removal keeps the connection point and the second
                            // releases it and nulls both fields, so the next add runs Init again.
                            if ((count == 1)) {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // The loop stops here because the list has shrunk and count no longer
                            // matches it.
                            break;
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        }
        
        /// <summary>
        /// The cast makes a COM QueryInterface call; a container that lacks
        /// IConnectionPointContainer makes it throw InvalidCastException.
        /// </summary>
        public _ISSCASEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }

        /// <summary>
        /// Runs the finalizer's cleanup immediately, and SuppressFinalize then keeps the garbage
        /// collector from running it a second time.
        /// </summary>
        public void Dispose() {
            Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
