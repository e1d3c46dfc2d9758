/*
 * Routes the events of a select element to per-event delegate fields: each public method named
 * after an event checks whether its own delegate field holds a handler and, if so, calls it with
 * the incoming IHTMLEventObj. Methods that return bool hand back the handler's result and return
 * false when no handler is stored, while void methods do nothing in that case. The internal
 * constructor zeroes a cookie field and clears every delegate field, so a new instance reacts to
 * no event until its fields are assigned. Each method reads only its own field, so handlers for
 * different events never affect one another. The attributes mark the class hidden in type-library
 * information and suppress a generated class interface, so COM reaches it only through interfaces
 * it implements.
 */
using System.Runtime.InteropServices;

namespace mshtml {
    [
    global::System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)
, 
    global::System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)
]
    public sealed partial class HTMLSelectElementEvents2_SinkHelper {
        /// <summary>
        /// When m_ondragleaveDelegate is null the method returns without doing anything; otherwise
        /// the same event object goes straight to the handler, and because the method is void
        /// nothing comes back to the caller.
        /// </summary>
        public void ondragleave (mshtml.IHTMLEventObj a) {
            if (m_ondragleaveDelegate != null) {
                m_ondragleaveDelegate(a);
                return;
            }
        }
        /// <summary>
        /// The &amp;&amp; short-circuits, so a null m_ondropDelegate is never invoked and the
        /// result is false; with a handler stored, its own return value passes through unchanged,
        /// so a handler returning true makes ondrop return true.
        /// </summary>
        public bool ondrop (mshtml.IHTMLEventObj a) {
            return m_ondropDelegate != null && m_ondropDelegate(a);
        }
        public bool onbeforecut (mshtml.IHTMLEventObj a) {
            return m_onbeforecutDelegate != null && m_onbeforecutDelegate(a);
        }
        /// <summary>
        /// Clipboard events come in pairs, such as onbeforecut and oncut, but each method reads
        /// only its own field; storing a handler for one leaves the other returning false.
        /// </summary>
        public bool oncut (mshtml.IHTMLEventObj a) {
            return m_oncutDelegate != null && m_oncutDelegate(a);
        }
        public bool onbeforecopy (mshtml.IHTMLEventObj a) {
            return m_onbeforecopyDelegate != null && m_onbeforecopyDelegate(a);
        }
        public bool oncopy (mshtml.IHTMLEventObj a) {
            return m_oncopyDelegate != null && m_oncopyDelegate(a);
        }
        public bool onbeforepaste (mshtml.IHTMLEventObj a) {
            return m_onbeforepasteDelegate != null && m_onbeforepasteDelegate(a);
        }
        public bool onpaste (mshtml.IHTMLEventObj a) {
            return m_onpasteDelegate != null && m_onpasteDelegate(a);
        }
        /// <summary>
        /// There is no fallback to any other field, so the answer depends only on
        /// m_oncontextmenuDelegate, and it is false while that field is null.
        /// </summary>
        public bool oncontextmenu (mshtml.IHTMLEventObj a) {
            return m_oncontextmenuDelegate != null && m_oncontextmenuDelegate(a);
        }
        /// <summary>
        /// Row and cell notifications here are void, so a handler can react to them but cannot pass
        /// a value back through this method.
        /// </summary>
        public void onrowsdelete (mshtml.IHTMLEventObj a) {
            if (m_onrowsdeleteDelegate != null) {
                m_onrowsdeleteDelegate(a);
                return;
            }
        }
        public void onrowsinserted (mshtml.IHTMLEventObj a) {
            if (m_onrowsinsertedDelegate != null) {
                m_onrowsinsertedDelegate(a);
                return;
            }
        }
        public void oncellchange (mshtml.IHTMLEventObj a) {
            if (m_oncellchangeDelegate != null) {
                m_oncellchangeDelegate(a);
                return;
            }
        }
        public void onreadystatechange (mshtml.IHTMLEventObj a) {
            if (m_onreadystatechangeDelegate != null) {
                m_onreadystatechangeDelegate(a);
                return;
            }
        }
        public void onlayoutcomplete (mshtml.IHTMLEventObj a) {
            if (m_onlayoutcompleteDelegate != null) {
                m_onlayoutcompleteDelegate(a);
                return;
            }
        }
        public void onpage (mshtml.IHTMLEventObj a) {
            if (m_onpageDelegate != null) {
                m_onpageDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Paired with onmouseleave below, but each consults a separate delegate, so handling entry
        /// does not mean exit is handled.
        /// </summary>
        public void onmouseenter (mshtml.IHTMLEventObj a) {
            if (m_onmouseenterDelegate != null) {
                m_onmouseenterDelegate(a);
                return;
            }
        }
        public void onmouseleave (mshtml.IHTMLEventObj a) {
            if (m_onmouseleaveDelegate != null) {
                m_onmouseleaveDelegate(a);
                return;
            }
        }
        /// <summary>
        /// onactivate and ondeactivate are void, while onbeforeactivate and onbeforedeactivate
        /// return bool; only the before forms can report a handler's result back.
        /// </summary>
        public void onactivate (mshtml.IHTMLEventObj a) {
            if (m_onactivateDelegate != null) {
                m_onactivateDelegate(a);
                return;
            }
        }
        public void ondeactivate (mshtml.IHTMLEventObj a) {
            if (m_ondeactivateDelegate != null) {
                m_ondeactivateDelegate(a);
                return;
            }
        }
        /// <summary>
        /// A freshly constructed sink answers false here, because the constructor leaves
        /// m_onbeforedeactivateDelegate null until something assigns it.
        /// </summary>
        public bool onbeforedeactivate (mshtml.IHTMLEventObj a) {
            return m_onbeforedeactivateDelegate != null && m_onbeforedeactivateDelegate(a);
        }
        public bool onbeforeactivate (mshtml.IHTMLEventObj a) {
            return m_onbeforeactivateDelegate != null && m_onbeforeactivateDelegate(a);
        }
        /// <summary>
        /// Kept apart from onfocus and onblur further down; a handler stored for one of these four
        /// is not called for the others.
        /// </summary>
        public void onfocusin (mshtml.IHTMLEventObj a) {
            if (m_onfocusinDelegate != null) {
                m_onfocusinDelegate(a);
                return;
            }
        }
        public void onfocusout (mshtml.IHTMLEventObj a) {
            if (m_onfocusoutDelegate != null) {
                m_onfocusoutDelegate(a);
                return;
            }
        }
        public void onmove (mshtml.IHTMLEventObj a) {
            if (m_onmoveDelegate != null) {
                m_onmoveDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Returns bool like onmovestart and onresizestart, whereas onmove, onmoveend and
        /// onresizeend are void, so only these start and select notifications carry a handler's
        /// result back.
        /// </summary>
        public bool oncontrolselect (mshtml.IHTMLEventObj a) {
            return m_oncontrolselectDelegate != null && m_oncontrolselectDelegate(a);
        }
        public bool onmovestart (mshtml.IHTMLEventObj a) {
            return m_onmovestartDelegate != null && m_onmovestartDelegate(a);
        }
        public void onmoveend (mshtml.IHTMLEventObj a) {
            if (m_onmoveendDelegate != null) {
                m_onmoveendDelegate(a);
                return;
            }
        }
        public bool onresizestart (mshtml.IHTMLEventObj a) {
            return m_onresizestartDelegate != null && m_onresizestartDelegate(a);
        }
        public void onresizeend (mshtml.IHTMLEventObj a) {
            if (m_onresizeendDelegate != null) {
                m_onresizeendDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Among the mouse methods only this one, onclick and ondblclick return bool; onmousedown,
        /// onmouseup, onmousemove, onmouseover, onmouseout, onmouseenter and onmouseleave are void.
        /// </summary>
        public bool onmousewheel (mshtml.IHTMLEventObj a) {
            return m_onmousewheelDelegate != null && m_onmousewheelDelegate(a);
        }
        /// <summary>
        /// The change notification is void, so whatever the handler does is not reported back
        /// through a return value.
        /// </summary>
        public void onchange (mshtml.IHTMLEventObj a) {
            if (m_onchangeDelegate != null) {
                m_onchangeDelegate(a);
                return;
            }
        }
        public bool onhelp (mshtml.IHTMLEventObj a) {
            return m_onhelpDelegate != null && m_onhelpDelegate(a);
        }
        /// <summary>
        /// Trace: with m_onclickDelegate null the left operand is false and the method returns
        /// false at once; a handler that returns false also yields false, so the caller cannot tell
        /// a missing handler from a handler that answered false.
        /// </summary>
        public bool onclick (mshtml.IHTMLEventObj a) {
            return m_onclickDelegate != null && m_onclickDelegate(a);
        }
        public bool ondblclick (mshtml.IHTMLEventObj a) {
            return m_ondblclickDelegate != null && m_ondblclickDelegate(a);
        }
        /// <summary>
        /// Of the three key methods only onkeypress returns a value; onkeydown and onkeyup below
        /// are void and ignore any outcome.
        /// </summary>
        public bool onkeypress (mshtml.IHTMLEventObj a) {
            return m_onkeypressDelegate != null && m_onkeypressDelegate(a);
        }
        public void onkeydown (mshtml.IHTMLEventObj a) {
            if (m_onkeydownDelegate != null) {
                m_onkeydownDelegate(a);
                return;
            }
        }
        public void onkeyup (mshtml.IHTMLEventObj a) {
            if (m_onkeyupDelegate != null) {
                m_onkeyupDelegate(a);
                return;
            }
        }
        public void onmouseout (mshtml.IHTMLEventObj a) {
            if (m_onmouseoutDelegate != null) {
                m_onmouseoutDelegate(a);
                return;
            }
        }
        public void onmouseover (mshtml.IHTMLEventObj a) {
            if (m_onmouseoverDelegate != null) {
                m_onmouseoverDelegate(a);
                return;
            }
        }
        public void onmousemove (mshtml.IHTMLEventObj a) {
            if (m_onmousemoveDelegate != null) {
                m_onmousemoveDelegate(a);
                return;
            }
        }
        public void onmousedown (mshtml.IHTMLEventObj a) {
            if (m_onmousedownDelegate != null) {
                m_onmousedownDelegate(a);
                return;
            }
        }
        public void onmouseup (mshtml.IHTMLEventObj a) {
            if (m_onmouseupDelegate != null) {
                m_onmouseupDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Like every bool method in this class, this defaults to false whenever its field is null.
        /// </summary>
        public bool onselectstart (mshtml.IHTMLEventObj a) {
            return m_onselectstartDelegate != null && m_onselectstartDelegate(a);
        }
        public void onfilterchange (mshtml.IHTMLEventObj a) {
            if (m_onfilterchangeDelegate != null) {
                m_onfilterchangeDelegate(a);
                return;
            }
        }
        /// <summary>
        /// The drag methods split: ondragstart, ondrag, ondragenter, ondragover and ondrop return
        /// bool, while ondragend and ondragleave are void.
        /// </summary>
        public bool ondragstart (mshtml.IHTMLEventObj a) {
            return m_ondragstartDelegate != null && m_ondragstartDelegate(a);
        }
        /// <summary>
        /// The data-update methods mix kinds: onbeforeupdate and onerrorupdate return the handler's
        /// bool, while onafterupdate is void.
        /// </summary>
        public bool onbeforeupdate (mshtml.IHTMLEventObj a) {
            return m_onbeforeupdateDelegate != null && m_onbeforeupdateDelegate(a);
        }
        public void onafterupdate (mshtml.IHTMLEventObj a) {
            if (m_onafterupdateDelegate != null) {
                m_onafterupdateDelegate(a);
                return;
            }
        }
        public bool onerrorupdate (mshtml.IHTMLEventObj a) {
            return m_onerrorupdateDelegate != null && m_onerrorupdateDelegate(a);
        }
        /// <summary>
        /// Returns bool while the matching onrowenter is void, so only leaving a row can yield a
        /// handler result here.
        /// </summary>
        public bool onrowexit (mshtml.IHTMLEventObj a) {
            return m_onrowexitDelegate != null && m_onrowexitDelegate(a);
        }
        public void onrowenter (mshtml.IHTMLEventObj a) {
            if (m_onrowenterDelegate != null) {
                m_onrowenterDelegate(a);
                return;
            }
        }
        /// <summary>
        /// Each data-source notification has its own field; assigning m_ondatasetchangedDelegate
        /// does not make ondataavailable or ondatasetcomplete call anything.
        /// </summary>
        public void ondatasetchanged (mshtml.IHTMLEventObj a) {
            if (m_ondatasetchangedDelegate != null) {
                m_ondatasetchangedDelegate(a);
                return;
            }
        }
        public void ondataavailable (mshtml.IHTMLEventObj a) {
            if (m_ondataavailableDelegate != null) {
                m_ondataavailableDelegate(a);
                return;
            }
        }
        public void ondatasetcomplete (mshtml.IHTMLEventObj a) {
            if (m_ondatasetcompleteDelegate != null) {
                m_ondatasetcompleteDelegate(a);
                return;
            }
        }
        public void onlosecapture (mshtml.IHTMLEventObj a) {
            if (m_onlosecaptureDelegate != null) {
                m_onlosecaptureDelegate(a);
                return;
            }
        }
        /// <summary>
        /// The event object passed in is the only data the handler receives; this method neither
        /// inspects nor alters it.
        /// </summary>
        public void onpropertychange (mshtml.IHTMLEventObj a) {
            if (m_onpropertychangeDelegate != null) {
                m_onpropertychangeDelegate(a);
                return;
            }
        }
        public void onscroll (mshtml.IHTMLEventObj a) {
            if (m_onscrollDelegate != null) {
                m_onscrollDelegate(a);
                return;
            }
        }
        public void onfocus (mshtml.IHTMLEventObj a) {
            if (m_onfocusDelegate != null) {
                m_onfocusDelegate(a);
                return;
            }
        }
        public void onblur (mshtml.IHTMLEventObj a) {
            if (m_onblurDelegate != null) {
                m_onblurDelegate(a);
                return;
            }
        }
        public void onresize (mshtml.IHTMLEventObj a) {
            if (m_onresizeDelegate != null) {
                m_onresizeDelegate(a);
                return;
            }
        }
        /// <summary>
        /// While m_ondragDelegate is unset, every call returns false, however often the event
        /// repeats.
        /// </summary>
        public bool ondrag (mshtml.IHTMLEventObj a) {
            return m_ondragDelegate != null && m_ondragDelegate(a);
        }
        public void ondragend (mshtml.IHTMLEventObj a) {
            if (m_ondragendDelegate != null) {
                m_ondragendDelegate(a);
                return;
            }
        }
        public bool ondragenter (mshtml.IHTMLEventObj a) {
            return m_ondragenterDelegate != null && m_ondragenterDelegate(a);
        }
        public bool ondragover (mshtml.IHTMLEventObj a) {
            return m_ondragoverDelegate != null && m_ondragoverDelegate(a);
        }
        /// <summary>
        /// Internal, so only code in the same assembly can create the sink; it puts every bool
        /// method in its false-returning state and every void method in its no-op state.
        /// </summary>
        internal HTMLSelectElementEvents2_SinkHelper () {
            // The cookie starts at 0; none of the event methods read it.
            m_dwCookie = 0;
            // Each field is cleared explicitly, one line per event, so the starting state of every
            // handler can be read here.
            m_ondragleaveDelegate = null;
            m_ondropDelegate = null;
            m_onbeforecutDelegate = null;
            m_oncutDelegate = null;
            m_onbeforecopyDelegate = null;
            m_oncopyDelegate = null;
            m_onbeforepasteDelegate = null;
            m_onpasteDelegate = null;
            m_oncontextmenuDelegate = null;
            m_onrowsdeleteDelegate = null;
            m_onrowsinsertedDelegate = null;
            m_oncellchangeDelegate = null;
            m_onreadystatechangeDelegate = null;
            m_onlayoutcompleteDelegate = null;
            m_onpageDelegate = null;
            m_onmouseenterDelegate = null;
            m_onmouseleaveDelegate = null;
            m_onactivateDelegate = null;
            m_ondeactivateDelegate = null;
            m_onbeforedeactivateDelegate = null;
            m_onbeforeactivateDelegate = null;
            m_onfocusinDelegate = null;
            m_onfocusoutDelegate = null;
            m_onmoveDelegate = null;
            m_oncontrolselectDelegate = null;
            m_onmovestartDelegate = null;
            m_onmoveendDelegate = null;
            m_onresizestartDelegate = null;
            m_onresizeendDelegate = null;
            m_onmousewheelDelegate = null;
            m_onchangeDelegate = null;
            m_onhelpDelegate = null;
            m_onclickDelegate = null;
            m_ondblclickDelegate = null;
            m_onkeypressDelegate = null;
            m_onkeydownDelegate = null;
            m_onkeyupDelegate = null;
            m_onmouseoutDelegate = null;
            m_onmouseoverDelegate = null;
            m_onmousemoveDelegate = null;
            m_onmousedownDelegate = null;
            m_onmouseupDelegate = null;
            m_onselectstartDelegate = null;
            m_onfilterchangeDelegate = null;
            m_ondragstartDelegate = null;
            m_onbeforeupdateDelegate = null;
            m_onafterupdateDelegate = null;
            m_onerrorupdateDelegate = null;
            m_onrowexitDelegate = null;
            m_onrowenterDelegate = null;
            m_ondatasetchangedDelegate = null;
            m_ondataavailableDelegate = null;
            m_ondatasetcompleteDelegate = null;
            m_onlosecaptureDelegate = null;
            m_onpropertychangeDelegate = null;
            m_onscrollDelegate = null;
            m_onfocusDelegate = null;
            m_onblurDelegate = null;
            m_onresizeDelegate = null;
            m_ondragDelegate = null;
            m_ondragendDelegate = null;
            m_ondragenterDelegate = null;
            // Clears the last of the 63 delegate fields, which appear here in the same order as
            // the event methods above, one field for each method.
            m_ondragoverDelegate = null;
        }
    }
}
