/*
 * Forwards each event-named call it receives to a matching delegate field, so that callers observe
 * events by assigning those fields. Every handler reads its own field, does nothing when that
 * field is null, and otherwise invokes it with no arguments. Handlers declared as bool pass back
 * the delegate's result and report false when no delegate is assigned, while void handlers just
 * return. The internal constructor sets every delegate field to null and m_dwCookie to zero. The
 * class is hidden from type library browsers, and ClassInterfaceType.None stops COM from
 * generating a class interface, so COM clients reach it only through interfaces it implements.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLMapEvents_SinkHelper
    {
        /// <summary>
        /// Void handlers give the caller nothing back, so with no delegate assigned the event is
        /// dropped, and with one assigned its side effects are all that happen.
        /// </summary>
        public void ondragleave()
        {
            // The null test keeps an unassigned field from being invoked, which would otherwise
            // throw NullReferenceException on every event that nobody listens to.
            if (this.m_ondragleaveDelegate != null)
            {
                this.m_ondragleaveDelegate();
            }
        }

        /// <summary>
        /// Bool handlers return false when their field is null and otherwise return whatever the
        /// delegate returns.
        /// </summary>
        public bool ondrop()
        {
            // The && short-circuits, so with a null field the right side never runs. Example:
            // field null gives false; a delegate returning true gives true; one returning false
            // gives false.
            return this.m_ondropDelegate != null && this.m_ondropDelegate();
        }

        /// <summary>
        /// A false result can come either from an unassigned field or from a delegate that returned
        /// false, and the caller cannot tell those two cases apart.
        /// </summary>
        public bool onbeforecut()
        {
            return this.m_onbeforecutDelegate != null && this.m_onbeforecutDelegate();
        }

        public bool oncut()
        {
            return this.m_oncutDelegate != null && this.m_oncutDelegate();
        }

        /// <summary>
        /// onbeforecopy and oncopy read separate fields, so assigning only one of them leaves the
        /// other answering false; the paste and cut pairs work the same way.
        /// </summary>
        public bool onbeforecopy()
        {
            return this.m_onbeforecopyDelegate != null && this.m_onbeforecopyDelegate();
        }

        public bool oncopy()
        {
            return this.m_oncopyDelegate != null && this.m_oncopyDelegate();
        }

        public bool onbeforepaste()
        {
            return this.m_onbeforepasteDelegate != null && this.m_onbeforepasteDelegate();
        }

        public bool onpaste()
        {
            return this.m_onpasteDelegate != null && this.m_onpasteDelegate();
        }

        /// <summary>
        /// Returns true only when m_oncontextmenuDelegate is assigned and itself returns true.
        /// </summary>
        public bool oncontextmenu()
        {
            return this.m_oncontextmenuDelegate != null && this.m_oncontextmenuDelegate();
        }

        /// <summary>
        /// onrowsdelete, onrowsinserted and oncellchange are void, so nothing their delegates do is
        /// reported back to the caller.
        /// </summary>
        public void onrowsdelete()
        {
            if (this.m_onrowsdeleteDelegate != null)
            {
                this.m_onrowsdeleteDelegate();
            }
        }

        public void onrowsinserted()
        {
            if (this.m_onrowsinsertedDelegate != null)
            {
                this.m_onrowsinsertedDelegate();
            }
        }

        public void oncellchange()
        {
            if (this.m_oncellchangeDelegate != null)
            {
                this.m_oncellchangeDelegate();
            }
        }

        /// <summary>
        /// The delegate receives no arguments, so it is told only that the call happened, not what
        /// the new state is.
        /// </summary>
        public void onreadystatechange()
        {
            if (this.m_onreadystatechangeDelegate != null)
            {
                this.m_onreadystatechangeDelegate();
            }
        }

        public void onbeforeeditfocus()
        {
            if (this.m_onbeforeeditfocusDelegate != null)
            {
                this.m_onbeforeeditfocusDelegate();
            }
        }

        public void onlayoutcomplete()
        {
            if (this.m_onlayoutcompleteDelegate != null)
            {
                this.m_onlayoutcompleteDelegate();
            }
        }

        public void onpage()
        {
            if (this.m_onpageDelegate != null)
            {
                this.m_onpageDelegate();
            }
        }

        /// <summary>
        /// Unlike ondeactivate, which is void, this handler returns the delegate's bool, or false
        /// when unassigned.
        /// </summary>
        public bool onbeforedeactivate()
        {
            return this.m_onbeforedeactivateDelegate != null && this.m_onbeforedeactivateDelegate();
        }

        /// <summary>
        /// Returns the delegate's bool, whereas onactivate, read from a different field, returns
        /// nothing.
        /// </summary>
        public bool onbeforeactivate()
        {
            return this.m_onbeforeactivateDelegate != null && this.m_onbeforeactivateDelegate();
        }

        /// <summary>
        /// onmove, onmoveend and onresizeend are void, while onmovestart and onresizestart return
        /// bool; each reads only its own field.
        /// </summary>
        public void onmove()
        {
            if (this.m_onmoveDelegate != null)
            {
                this.m_onmoveDelegate();
            }
        }

        public bool oncontrolselect()
        {
            return this.m_oncontrolselectDelegate != null && this.m_oncontrolselectDelegate();
        }

        public bool onmovestart()
        {
            return this.m_onmovestartDelegate != null && this.m_onmovestartDelegate();
        }

        public void onmoveend()
        {
            if (this.m_onmoveendDelegate != null)
            {
                this.m_onmoveendDelegate();
            }
        }

        /// <summary>
        /// False when m_onresizestartDelegate is unassigned, in the same way as onmovestart.
        /// </summary>
        public bool onresizestart()
        {
            return this.m_onresizestartDelegate != null && this.m_onresizestartDelegate();
        }

        public void onresizeend()
        {
            if (this.m_onresizeendDelegate != null)
            {
                this.m_onresizeendDelegate();
            }
        }

        /// <summary>
        /// With no delegate assigned, the call returns at once and has no effect.
        /// </summary>
        public void onmouseenter()
        {
            if (this.m_onmouseenterDelegate != null)
            {
                this.m_onmouseenterDelegate();
            }
        }

        public void onmouseleave()
        {
            if (this.m_onmouseleaveDelegate != null)
            {
                this.m_onmouseleaveDelegate();
            }
        }

        /// <summary>
        /// If several handlers were combined into this field, invoking it runs them all and the
        /// bool returned is that of the last one invoked, as with any C# delegate.
        /// </summary>
        public bool onmousewheel()
        {
            return this.m_onmousewheelDelegate != null && this.m_onmousewheelDelegate();
        }

        public void onactivate()
        {
            if (this.m_onactivateDelegate != null)
            {
                this.m_onactivateDelegate();
            }
        }

        public void ondeactivate()
        {
            if (this.m_ondeactivateDelegate != null)
            {
                this.m_ondeactivateDelegate();
            }
        }

        public void onfocusin()
        {
            if (this.m_onfocusinDelegate != null)
            {
                this.m_onfocusinDelegate();
            }
        }

        public void onfocusout()
        {
            if (this.m_onfocusoutDelegate != null)
            {
                this.m_onfocusoutDelegate();
            }
        }

        /// <summary>
        /// Returns false unless m_onhelpDelegate is assigned and returns true.
        /// </summary>
        public bool onhelp()
        {
            return this.m_onhelpDelegate != null && this.m_onhelpDelegate();
        }

        /// <summary>
        /// onclick and ondblclick read different fields, so assigning m_onclickDelegate does not
        /// make ondblclick return true.
        /// </summary>
        public bool onclick()
        {
            return this.m_onclickDelegate != null && this.m_onclickDelegate();
        }

        public bool ondblclick()
        {
            return this.m_ondblclickDelegate != null && this.m_ondblclickDelegate();
        }

        /// <summary>
        /// onkeypress returns bool, while onkeydown and onkeyup below are void, so only the
        /// keypress delegate's result reaches the caller.
        /// </summary>
        public bool onkeypress()
        {
            return this.m_onkeypressDelegate != null && this.m_onkeypressDelegate();
        }

        public void onkeydown()
        {
            if (this.m_onkeydownDelegate != null)
            {
                this.m_onkeydownDelegate();
            }
        }

        public void onkeyup()
        {
            if (this.m_onkeyupDelegate != null)
            {
                this.m_onkeyupDelegate();
            }
        }

        /// <summary>
        /// The mouse-motion and button handlers here are void, so their delegates can act on these
        /// calls but cannot report a result.
        /// </summary>
        public void onmouseout()
        {
            if (this.m_onmouseoutDelegate != null)
            {
                this.m_onmouseoutDelegate();
            }
        }

        public void onmouseover()
        {
            if (this.m_onmouseoverDelegate != null)
            {
                this.m_onmouseoverDelegate();
            }
        }

        public void onmousemove()
        {
            if (this.m_onmousemoveDelegate != null)
            {
                this.m_onmousemoveDelegate();
            }
        }

        public void onmousedown()
        {
            if (this.m_onmousedownDelegate != null)
            {
                this.m_onmousedownDelegate();
            }
        }

        public void onmouseup()
        {
            if (this.m_onmouseupDelegate != null)
            {
                this.m_onmouseupDelegate();
            }
        }

        /// <summary>
        /// Returns false both when the field is unassigned and when the delegate itself returns
        /// false.
        /// </summary>
        public bool onselectstart()
        {
            return this.m_onselectstartDelegate != null && this.m_onselectstartDelegate();
        }

        public void onfilterchange()
        {
            if (this.m_onfilterchangeDelegate != null)
            {
                this.m_onfilterchangeDelegate();
            }
        }

        public bool ondragstart()
        {
            return this.m_ondragstartDelegate != null && this.m_ondragstartDelegate();
        }

        /// <summary>
        /// onbeforeupdate, onerrorupdate and onrowexit return bool, while onafterupdate and
        /// onrowenter are void.
        /// </summary>
        public bool onbeforeupdate()
        {
            return this.m_onbeforeupdateDelegate != null && this.m_onbeforeupdateDelegate();
        }

        public void onafterupdate()
        {
            if (this.m_onafterupdateDelegate != null)
            {
                this.m_onafterupdateDelegate();
            }
        }

        public bool onerrorupdate()
        {
            return this.m_onerrorupdateDelegate != null && this.m_onerrorupdateDelegate();
        }

        public bool onrowexit()
        {
            return this.m_onrowexitDelegate != null && this.m_onrowexitDelegate();
        }

        public void onrowenter()
        {
            if (this.m_onrowenterDelegate != null)
            {
                this.m_onrowenterDelegate();
            }
        }

        /// <summary>
        /// The three dataset handlers read three separate fields, so each has to be assigned on its
        /// own.
        /// </summary>
        public void ondatasetchanged()
        {
            if (this.m_ondatasetchangedDelegate != null)
            {
                this.m_ondatasetchangedDelegate();
            }
        }

        public void ondataavailable()
        {
            if (this.m_ondataavailableDelegate != null)
            {
                this.m_ondataavailableDelegate();
            }
        }

        public void ondatasetcomplete()
        {
            if (this.m_ondatasetcompleteDelegate != null)
            {
                this.m_ondatasetcompleteDelegate();
            }
        }

        public void onlosecapture()
        {
            if (this.m_onlosecaptureDelegate != null)
            {
                this.m_onlosecaptureDelegate();
            }
        }

        /// <summary>
        /// No property name or value is passed; the delegate is invoked with no arguments.
        /// </summary>
        public void onpropertychange()
        {
            if (this.m_onpropertychangeDelegate != null)
            {
                this.m_onpropertychangeDelegate();
            }
        }

        public void onscroll()
        {
            if (this.m_onscrollDelegate != null)
            {
                this.m_onscrollDelegate();
            }
        }

        public void onfocus()
        {
            if (this.m_onfocusDelegate != null)
            {
                this.m_onfocusDelegate();
            }
        }

        public void onblur()
        {
            if (this.m_onblurDelegate != null)
            {
                this.m_onblurDelegate();
            }
        }

        public void onresize()
        {
            if (this.m_onresizeDelegate != null)
            {
                this.m_onresizeDelegate();
            }
        }

        /// <summary>
        /// ondrag, ondragenter and ondragover return bool, while ondragend and ondragleave are
        /// void.
        /// </summary>
        public bool ondrag()
        {
            return this.m_ondragDelegate != null && this.m_ondragDelegate();
        }

        public void ondragend()
        {
            if (this.m_ondragendDelegate != null)
            {
                this.m_ondragendDelegate();
            }
        }

        /// <summary>
        /// Both ondragenter and ondragover follow the same null-then-invoke rule and return false
        /// when their field is unassigned.
        /// </summary>
        public bool ondragenter()
        {
            return this.m_ondragenterDelegate != null && this.m_ondragenterDelegate();
        }

        public bool ondragover()
        {
            return this.m_ondragoverDelegate != null && this.m_ondragoverDelegate();
        }

        /// <summary>
        /// Being internal, the constructor can be called only from code in the same assembly, and
        /// it leaves every handler in its unassigned state.
        /// </summary>
        internal HTMLMapEvents_SinkHelper()
        {
            // m_dwCookie starts at zero, and none of the handler methods read or write it.
            this.m_dwCookie = 0;
            // These explicit nulls match the defaults the runtime already gives fields, so each
            // handler acts as a no-op or returns false until its field is assigned.
            this.m_ondragleaveDelegate = null;
            this.m_ondropDelegate = null;
            this.m_onbeforecutDelegate = null;
            this.m_oncutDelegate = null;
            this.m_onbeforecopyDelegate = null;
            this.m_oncopyDelegate = null;
            this.m_onbeforepasteDelegate = null;
            this.m_onpasteDelegate = null;
            this.m_oncontextmenuDelegate = null;
            this.m_onrowsdeleteDelegate = null;
            this.m_onrowsinsertedDelegate = null;
            this.m_oncellchangeDelegate = null;
            this.m_onreadystatechangeDelegate = null;
            this.m_onbeforeeditfocusDelegate = null;
            this.m_onlayoutcompleteDelegate = null;
            this.m_onpageDelegate = null;
            this.m_onbeforedeactivateDelegate = null;
            this.m_onbeforeactivateDelegate = null;
            this.m_onmoveDelegate = null;
            this.m_oncontrolselectDelegate = null;
            this.m_onmovestartDelegate = null;
            this.m_onmoveendDelegate = null;
            this.m_onresizestartDelegate = null;
            this.m_onresizeendDelegate = null;
            this.m_onmouseenterDelegate = null;
            this.m_onmouseleaveDelegate = null;
            this.m_onmousewheelDelegate = null;
            this.m_onactivateDelegate = null;
            this.m_ondeactivateDelegate = null;
            this.m_onfocusinDelegate = null;
            this.m_onfocusoutDelegate = null;
            this.m_onhelpDelegate = null;
            // With m_onclickDelegate null after construction, onclick returns false until a
            // delegate is stored in it.
            this.m_onclickDelegate = null;
            this.m_ondblclickDelegate = null;
            this.m_onkeypressDelegate = null;
            this.m_onkeydownDelegate = null;
            this.m_onkeyupDelegate = null;
            this.m_onmouseoutDelegate = null;
            this.m_onmouseoverDelegate = null;
            this.m_onmousemoveDelegate = null;
            this.m_onmousedownDelegate = null;
            this.m_onmouseupDelegate = null;
            this.m_onselectstartDelegate = null;
            this.m_onfilterchangeDelegate = null;
            this.m_ondragstartDelegate = null;
            this.m_onbeforeupdateDelegate = null;
            this.m_onafterupdateDelegate = null;
            this.m_onerrorupdateDelegate = null;
            this.m_onrowexitDelegate = null;
            this.m_onrowenterDelegate = null;
            this.m_ondatasetchangedDelegate = null;
            this.m_ondataavailableDelegate = null;
            this.m_ondatasetcompleteDelegate = null;
            this.m_onlosecaptureDelegate = null;
            this.m_onpropertychangeDelegate = null;
            this.m_onscrollDelegate = null;
            this.m_onfocusDelegate = null;
            this.m_onblurDelegate = null;
            this.m_onresizeDelegate = null;
            this.m_ondragDelegate = null;
            this.m_ondragendDelegate = null;
            this.m_ondragenterDelegate = null;
            // The last field set here belongs to ondragover, so a fresh instance returns false
            // from it as well.
            this.m_ondragoverDelegate = null;
        }
    }
}
