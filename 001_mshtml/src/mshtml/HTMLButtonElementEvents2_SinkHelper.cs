/*
 * Passes a fixed set of element event notifications on to handler delegates, one field per event.
 * Each public method reads its own field and does nothing when that field is null. Otherwise it
 * casts the field to the matching handler type and calls it with the event object it received.
 * Methods typed bool hand the handler's answer back to their caller, or false when no handler is
 * set. The internal constructor starts every handler field at null and the cookie field at zero,
 * so a new instance forwards nothing until those fields are assigned.
 */
namespace mshtml
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed partial class HTMLButtonElementEvents2_SinkHelper {
        /// <summary>
        /// Void handlers give nothing back, so this method only decides whether to call one; with a
        /// null field the notification is dropped and the method returns normally.
        /// </summary>
        public void ondragleave(IHTMLEventObj a) {
            // The field is read once for the null test and again for the call, so nothing may set
            // it to null between those two reads, or the call throws NullReferenceException.
            if (m_ondragleaveDelegate != null) {
                ((HTMLButtonElementEvents2_ondragleaveEventHandler)m_ondragleaveDelegate)(a);
                // This return ends the method just as falling off the end would; no other step
                // follows the handler call.
                return;
            }
        }

        /// <summary>
        /// Bool methods follow one rule: a set handler decides the result, and an unset one yields
        /// false, so the caller always gets an answer even with no subscriber.
        /// </summary>
        public bool ondrop(IHTMLEventObj a) {
            if (m_ondropDelegate != null) {
                // The field is cast rather than called directly, so it must hold an
                // HTMLButtonElementEvents2_ondropEventHandler; a delegate of any other type makes
                // the cast throw InvalidCastException before any handler runs.
                return ((HTMLButtonElementEvents2_ondropEventHandler)m_ondropDelegate)(a);
            }
            // default(bool) is false. For example, an ondrop call with no handler stored returns
            // false, while a stored handler that returns true makes ondrop return true.
            return default(bool);
        }

        public bool onbeforecut(IHTMLEventObj a) {
            if (m_onbeforecutDelegate != null) {
                // If the stored delegate combines several handlers, each runs in order and only
                // the last one's value is returned; with handlers returning true then false,
                // onbeforecut returns false.
                return ((HTMLButtonElementEvents2_onbeforecutEventHandler)m_onbeforecutDelegate)(a);
            }
            return default(bool);
        }

        public bool oncut(IHTMLEventObj a) {
            if (m_oncutDelegate != null) {
                // The event object is passed on unchanged and is not checked here, so a null
                // argument reaches the handler as null.
                return ((HTMLButtonElementEvents2_oncutEventHandler)m_oncutDelegate)(a);
            }
            return default(bool);
        }

        public bool onbeforecopy(IHTMLEventObj a) {
            if (m_onbeforecopyDelegate != null) {
                // An exception thrown by the handler is not caught here and goes straight back to
                // whoever called onbeforecopy.
                return ((HTMLButtonElementEvents2_onbeforecopyEventHandler)m_onbeforecopyDelegate)(a);
            }
            return default(bool);
        }

        public bool oncopy(IHTMLEventObj a) {
            if (m_oncopyDelegate != null) {
                return ((HTMLButtonElementEvents2_oncopyEventHandler)m_oncopyDelegate)(a);
            }
            return default(bool);
        }

        public bool onbeforepaste(IHTMLEventObj a) {
            if (m_onbeforepasteDelegate != null) {
                return ((HTMLButtonElementEvents2_onbeforepasteEventHandler)m_onbeforepasteDelegate)(a);
            }
            return default(bool);
        }

        public bool onpaste(IHTMLEventObj a) {
            // Each bool method uses its own field and handler type, so setting m_onpasteDelegate
            // affects only onpaste and leaves the other clipboard methods returning false.
            if (m_onpasteDelegate != null) {
                return ((HTMLButtonElementEvents2_onpasteEventHandler)m_onpasteDelegate)(a);
            }
            return default(bool);
        }

        public bool oncontextmenu(IHTMLEventObj a) {
            if (m_oncontextmenuDelegate != null) {
                return ((HTMLButtonElementEvents2_oncontextmenuEventHandler)m_oncontextmenuDelegate)(a);
            }
            return default(bool);
        }

        public void onrowsdelete(IHTMLEventObj a) {
            // When no handler is set, onrowsdelete has no effect, and the event object is not read
            // or kept.
            if (m_onrowsdeleteDelegate != null) {
                ((HTMLButtonElementEvents2_onrowsdeleteEventHandler)m_onrowsdeleteDelegate)(a);
                return;
            }
        }

        public void onrowsinserted(IHTMLEventObj a) {
            if (m_onrowsinsertedDelegate != null) {
                ((HTMLButtonElementEvents2_onrowsinsertedEventHandler)m_onrowsinsertedDelegate)(a);
                return;
            }
        }

        public void oncellchange(IHTMLEventObj a) {
            if (m_oncellchangeDelegate != null) {
                ((HTMLButtonElementEvents2_oncellchangeEventHandler)m_oncellchangeDelegate)(a);
                return;
            }
        }

        public void onreadystatechange(IHTMLEventObj a) {
            // The handler runs on the thread that calls onreadystatechange; nothing in this method
            // switches threads or queues the call.
            if (m_onreadystatechangeDelegate != null) {
                ((HTMLButtonElementEvents2_onreadystatechangeEventHandler)m_onreadystatechangeDelegate)(a);
                return;
            }
        }

        public void onlayoutcomplete(IHTMLEventObj a) {
            if (m_onlayoutcompleteDelegate != null) {
                ((HTMLButtonElementEvents2_onlayoutcompleteEventHandler)m_onlayoutcompleteDelegate)(a);
                return;
            }
        }

        public void onpage(IHTMLEventObj a) {
            if (m_onpageDelegate != null) {
                ((HTMLButtonElementEvents2_onpageEventHandler)m_onpageDelegate)(a);
                return;
            }
        }

        public void onmouseenter(IHTMLEventObj a) {
            // Void methods ignore any result a handler could produce, so their handler types need
            // not return a value.
            if (m_onmouseenterDelegate != null) {
                ((HTMLButtonElementEvents2_onmouseenterEventHandler)m_onmouseenterDelegate)(a);
                return;
            }
        }

        public void onmouseleave(IHTMLEventObj a) {
            if (m_onmouseleaveDelegate != null) {
                ((HTMLButtonElementEvents2_onmouseleaveEventHandler)m_onmouseleaveDelegate)(a);
                return;
            }
        }

        public void onactivate(IHTMLEventObj a) {
            if (m_onactivateDelegate != null) {
                ((HTMLButtonElementEvents2_onactivateEventHandler)m_onactivateDelegate)(a);
                return;
            }
        }

        public void ondeactivate(IHTMLEventObj a) {
            if (m_ondeactivateDelegate != null) {
                ((HTMLButtonElementEvents2_ondeactivateEventHandler)m_ondeactivateDelegate)(a);
                return;
            }
        }

        public bool onbeforedeactivate(IHTMLEventObj a) {
            if (m_onbeforedeactivateDelegate != null) {
                // The handler's result is returned directly, with no change or inversion between
                // the handler and the caller.
                return ((HTMLButtonElementEvents2_onbeforedeactivateEventHandler)m_onbeforedeactivateDelegate)(a);
            }
            // Without a handler onbeforedeactivate returns false, the same value a handler that
            // returns false would give.
            return default(bool);
        }

        public bool onbeforeactivate(IHTMLEventObj a) {
            if (m_onbeforeactivateDelegate != null) {
                return ((HTMLButtonElementEvents2_onbeforeactivateEventHandler)m_onbeforeactivateDelegate)(a);
            }
            return default(bool);
        }

        public void onfocusin(IHTMLEventObj a) {
            if (m_onfocusinDelegate != null) {
                ((HTMLButtonElementEvents2_onfocusinEventHandler)m_onfocusinDelegate)(a);
                return;
            }
        }

        public void onfocusout(IHTMLEventObj a) {
            if (m_onfocusoutDelegate != null) {
                ((HTMLButtonElementEvents2_onfocusoutEventHandler)m_onfocusoutDelegate)(a);
                return;
            }
        }

        public void onmove(IHTMLEventObj a) {
            if (m_onmoveDelegate != null) {
                ((HTMLButtonElementEvents2_onmoveEventHandler)m_onmoveDelegate)(a);
                return;
            }
        }

        public bool oncontrolselect(IHTMLEventObj a) {
            if (m_oncontrolselectDelegate != null) {
                // A cast failure here leaves the caller without a result: the InvalidCastException
                // replaces the return value rather than falling back to false.
                return ((HTMLButtonElementEvents2_oncontrolselectEventHandler)m_oncontrolselectDelegate)(a);
            }
            return default(bool);
        }

        public bool onmovestart(IHTMLEventObj a) {
            if (m_onmovestartDelegate != null) {
                return ((HTMLButtonElementEvents2_onmovestartEventHandler)m_onmovestartDelegate)(a);
            }
            return default(bool);
        }

        public void onmoveend(IHTMLEventObj a) {
            if (m_onmoveendDelegate != null) {
                ((HTMLButtonElementEvents2_onmoveendEventHandler)m_onmoveendDelegate)(a);
                return;
            }
        }

        public bool onresizestart(IHTMLEventObj a) {
            if (m_onresizestartDelegate != null) {
                return ((HTMLButtonElementEvents2_onresizestartEventHandler)m_onresizestartDelegate)(a);
            }
            return default(bool);
        }

        public void onresizeend(IHTMLEventObj a) {
            if (m_onresizeendDelegate != null) {
                ((HTMLButtonElementEvents2_onresizeendEventHandler)m_onresizeendDelegate)(a);
                return;
            }
        }

        public bool onmousewheel(IHTMLEventObj a) {
            if (m_onmousewheelDelegate != null) {
                // The cast and call run on every mousewheel notification, so a handler set here
                // runs as often as the method is called.
                return ((HTMLButtonElementEvents2_onmousewheelEventHandler)m_onmousewheelDelegate)(a);
            }
            return default(bool);
        }

        public bool onhelp(IHTMLEventObj a) {
            if (m_onhelpDelegate != null) {
                return ((HTMLButtonElementEvents2_onhelpEventHandler)m_onhelpDelegate)(a);
            }
            return default(bool);
        }

        public bool onclick(IHTMLEventObj a) {
            if (m_onclickDelegate != null) {
                // Each notification makes exactly one call on the stored delegate, so a handler
                // added twice to a combined delegate runs twice per click.
                return ((HTMLButtonElementEvents2_onclickEventHandler)m_onclickDelegate)(a);
            }
            // A click with no handler stored yields false here.
            return default(bool);
        }

        public bool ondblclick(IHTMLEventObj a) {
            if (m_ondblclickDelegate != null) {
                return ((HTMLButtonElementEvents2_ondblclickEventHandler)m_ondblclickDelegate)(a);
            }
            return default(bool);
        }

        public bool onkeypress(IHTMLEventObj a) {
            if (m_onkeypressDelegate != null) {
                return ((HTMLButtonElementEvents2_onkeypressEventHandler)m_onkeypressDelegate)(a);
            }
            return default(bool);
        }

        public void onkeydown(IHTMLEventObj a) {
            if (m_onkeydownDelegate != null) {
                ((HTMLButtonElementEvents2_onkeydownEventHandler)m_onkeydownDelegate)(a);
                // After the keydown handler returns, control goes straight back to the caller with
                // nothing more done.
                return;
            }
        }

        public void onkeyup(IHTMLEventObj a) {
            if (m_onkeyupDelegate != null) {
                ((HTMLButtonElementEvents2_onkeyupEventHandler)m_onkeyupDelegate)(a);
                return;
            }
        }

        public void onmouseout(IHTMLEventObj a) {
            if (m_onmouseoutDelegate != null) {
                ((HTMLButtonElementEvents2_onmouseoutEventHandler)m_onmouseoutDelegate)(a);
                return;
            }
        }

        public void onmouseover(IHTMLEventObj a) {
            if (m_onmouseoverDelegate != null) {
                ((HTMLButtonElementEvents2_onmouseoverEventHandler)m_onmouseoverDelegate)(a);
                return;
            }
        }

        public void onmousemove(IHTMLEventObj a) {
            if (m_onmousemoveDelegate != null) {
                ((HTMLButtonElementEvents2_onmousemoveEventHandler)m_onmousemoveDelegate)(a);
                return;
            }
        }

        public void onmousedown(IHTMLEventObj a) {
            if (m_onmousedownDelegate != null) {
                ((HTMLButtonElementEvents2_onmousedownEventHandler)m_onmousedownDelegate)(a);
                return;
            }
        }

        public void onmouseup(IHTMLEventObj a) {
            if (m_onmouseupDelegate != null) {
                ((HTMLButtonElementEvents2_onmouseupEventHandler)m_onmouseupDelegate)(a);
                return;
            }
        }

        public bool onselectstart(IHTMLEventObj a) {
            if (m_onselectstartDelegate != null) {
                // Like every bool method here, onselectstart reports false when
                // m_onselectstartDelegate is null.
                return ((HTMLButtonElementEvents2_onselectstartEventHandler)m_onselectstartDelegate)(a);
            }
            return default(bool);
        }

        public void onfilterchange(IHTMLEventObj a) {
            if (m_onfilterchangeDelegate != null) {
                ((HTMLButtonElementEvents2_onfilterchangeEventHandler)m_onfilterchangeDelegate)(a);
                return;
            }
        }

        public bool ondragstart(IHTMLEventObj a) {
            if (m_ondragstartDelegate != null) {
                return ((HTMLButtonElementEvents2_ondragstartEventHandler)m_ondragstartDelegate)(a);
            }
            return default(bool);
        }

        public bool onbeforeupdate(IHTMLEventObj a) {
            if (m_onbeforeupdateDelegate != null) {
                // Replacing m_onbeforeupdateDelegate takes effect on the next call, because the
                // field is read fresh each time.
                return ((HTMLButtonElementEvents2_onbeforeupdateEventHandler)m_onbeforeupdateDelegate)(a);
            }
            return default(bool);
        }

        public void onafterupdate(IHTMLEventObj a) {
            if (m_onafterupdateDelegate != null) {
                ((HTMLButtonElementEvents2_onafterupdateEventHandler)m_onafterupdateDelegate)(a);
                return;
            }
        }

        public bool onerrorupdate(IHTMLEventObj a) {
            if (m_onerrorupdateDelegate != null) {
                // Handler exceptions are not caught here, so a failing onerrorupdate handler
                // reports its exception to the caller and does not return false.
                return ((HTMLButtonElementEvents2_onerrorupdateEventHandler)m_onerrorupdateDelegate)(a);
            }
            return default(bool);
        }

        public bool onrowexit(IHTMLEventObj a) {
            if (m_onrowexitDelegate != null) {
                return ((HTMLButtonElementEvents2_onrowexitEventHandler)m_onrowexitDelegate)(a);
            }
            return default(bool);
        }

        public void onrowenter(IHTMLEventObj a) {
            // The row-entry handler receives the same event object reference that onrowenter was
            // given.
            if (m_onrowenterDelegate != null) {
                ((HTMLButtonElementEvents2_onrowenterEventHandler)m_onrowenterDelegate)(a);
                return;
            }
        }

        public void ondatasetchanged(IHTMLEventObj a) {
            if (m_ondatasetchangedDelegate != null) {
                ((HTMLButtonElementEvents2_ondatasetchangedEventHandler)m_ondatasetchangedDelegate)(a);
                return;
            }
        }

        public void ondataavailable(IHTMLEventObj a) {
            if (m_ondataavailableDelegate != null) {
                ((HTMLButtonElementEvents2_ondataavailableEventHandler)m_ondataavailableDelegate)(a);
                return;
            }
        }

        public void ondatasetcomplete(IHTMLEventObj a) {
            if (m_ondatasetcompleteDelegate != null) {
                ((HTMLButtonElementEvents2_ondatasetcompleteEventHandler)m_ondatasetcompleteDelegate)(a);
                return;
            }
        }

        public void onlosecapture(IHTMLEventObj a) {
            if (m_onlosecaptureDelegate != null) {
                ((HTMLButtonElementEvents2_onlosecaptureEventHandler)m_onlosecaptureDelegate)(a);
                return;
            }
        }

        public void onpropertychange(IHTMLEventObj a) {
            if (m_onpropertychangeDelegate != null) {
                ((HTMLButtonElementEvents2_onpropertychangeEventHandler)m_onpropertychangeDelegate)(a);
                return;
            }
        }

        public void onscroll(IHTMLEventObj a) {
            if (m_onscrollDelegate != null) {
                ((HTMLButtonElementEvents2_onscrollEventHandler)m_onscrollDelegate)(a);
                return;
            }
        }

        public void onfocus(IHTMLEventObj a) {
            if (m_onfocusDelegate != null) {
                ((HTMLButtonElementEvents2_onfocusEventHandler)m_onfocusDelegate)(a);
                return;
            }
        }

        public void onblur(IHTMLEventObj a) {
            if (m_onblurDelegate != null) {
                ((HTMLButtonElementEvents2_onblurEventHandler)m_onblurDelegate)(a);
                return;
            }
        }

        /// <summary>
        /// Resizing is split across three fields: onresizestart returns a bool, while onresizeend
        /// and onresize return nothing, so their handler types differ.
        /// </summary>
        public void onresize(IHTMLEventObj a) {
            if (m_onresizeDelegate != null) {
                ((HTMLButtonElementEvents2_onresizeEventHandler)m_onresizeDelegate)(a);
                return;
            }
        }

        public bool ondrag(IHTMLEventObj a) {
            if (m_ondragDelegate != null) {
                // The drag handler's bool result is returned on each call; when several handlers
                // are combined, only the last one's value reaches the caller.
                return ((HTMLButtonElementEvents2_ondragEventHandler)m_ondragDelegate)(a);
            }
            return default(bool);
        }

        public void ondragend(IHTMLEventObj a) {
            if (m_ondragendDelegate != null) {
                ((HTMLButtonElementEvents2_ondragendEventHandler)m_ondragendDelegate)(a);
                return;
            }
        }

        public bool ondragenter(IHTMLEventObj a) {
            if (m_ondragenterDelegate != null) {
                return ((HTMLButtonElementEvents2_ondragenterEventHandler)m_ondragenterDelegate)(a);
            }
            return default(bool);
        }

        public bool ondragover(IHTMLEventObj a) {
            if (m_ondragoverDelegate != null) {
                // A mismatched delegate in m_ondragoverDelegate makes the cast throw
                // InvalidCastException, and the caller gets an exception instead of the default
                // false.
                return ((HTMLButtonElementEvents2_ondragoverEventHandler)m_ondragoverDelegate)(a);
            }
            // With no dragover handler stored the result is false.
            return default(bool);
        }

        /// <summary>
        /// The constructor is internal, so only code in the same assembly can create an instance.
        /// </summary>
        internal HTMLButtonElementEvents2_SinkHelper() {
            // The cookie field starts at zero; the methods in this class do not read it.
            m_dwCookie = 0;
            // Setting each handler field to null matches the value the runtime already gives new
            // fields, and it means every method starts in its no-handler branch.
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
            // Once this last assignment runs, every handler field is null, so every void method
            // does nothing and every bool method returns false until a field is set.
            m_ondragoverDelegate = null;
        }
    }
}
