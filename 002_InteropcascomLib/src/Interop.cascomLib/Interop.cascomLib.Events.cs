using System;
using System.Runtime.InteropServices;

namespace cascomLib {
    [ComImport]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FDispatchable)]
    [GuidAttribute("61506ABF-D5E6-4175-8415-A8FB5A02E2B2")]
    public interface _ISSCASEvents {
        
        [DispIdAttribute(1)]
        void Record([In, MarshalAs(UnmanagedType.BStr)] string casODS, [In, MarshalAs(UnmanagedType.BStr)] string actionName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object args);
    }

    [ComVisible(false)]
    public delegate void _ISSCASEvents_RecordEventHandler([In, MarshalAs(UnmanagedType.BStr)] string casODS, [In, MarshalAs(UnmanagedType.BStr)] string actionName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object args);

    [ComVisible(false)]
    [ComEventInterface(typeof(_ISSCASEvents), typeof(_ISSCASEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _ISSCASEvents_Event {
        event _ISSCASEvents_RecordEventHandler Record;
    }

    [ComImport]
    [GuidAttribute("F38A9AB5-8447-4124-890B-3144F455228E")]
    [CoClass(typeof(CSSCoCASClass))]
    public interface CSSCoCAS : ISSCAS, _ISSCASEvents_Event {
    }

    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FOleAutomation)]
    public interface ISSPropertySet {
    }

    internal sealed partial class _ISSCASEvents_EventProvider {
        
        public void Finalize() {
            System.Threading.Monitor.Enter(this);
            try {
                if (m_ConnectionPoint != null) {
                    foreach (_ISSCASEvents_SinkHelper sinkHelper in m_aEventSinkHelpers) {
                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    m_aEventSinkHelpers.Clear();
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                }
            }
            catch (Exception) {
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
