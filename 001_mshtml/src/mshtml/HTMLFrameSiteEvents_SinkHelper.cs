/*
 * Holds one optional callback per event and forwards each incoming event call to it, so a caller
 * can subscribe to only the events it cares about. Methods whose event can report an answer return
 * the callback's bool, and return false when no callback is set. The void methods do nothing at
 * all without a callback. The internal constructor starts every callback slot as null and
 * m_dwCookie at zero, so a fresh instance ignores every event until slots are assigned. The class
 * attributes mark it hidden in the type library and stop a class interface from being generated
 * for COM.
 */
using System.Runtime.InteropServices;

namespace mshtml
{
    [TypeLibType((short)TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed partial class HTMLFrameSiteEvents_SinkHelper
    {
        /// <summary>
        /// Drag leave carries no answer back, so it is void and an unset slot just means the event
        /// is dropped silently.
        /// </summary>
        public void ondragleave()
        {
            // The null test keeps an unset slot from being invoked, which would throw
            // NullReferenceException; unset is the normal state right after construction.
            if (m_ondragleaveDelegate != null)
            {
                // The callback runs on the calling thread, and ondragleave returns only after it
                // finishes.
                m_ondragleaveDelegate();
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits. With no callback, nothing is invoked and ondrop returns
        /// false. With a callback that returns true, ondrop returns true. An unset slot therefore
        /// always reads as false, never as true.
        /// </summary>
        public bool ondrop()
        {
            return this.m_ondropDelegate != null && this.m_ondropDelegate();
        }

        /// <summary>
        /// Each clipboard method from here through onpaste follows the ondrop pattern, so none of
        /// them returns true unless a callback is set and returns true.
        /// </summary>
        public bool onbeforecut()
        {
            return this.m_onbeforecutDelegate != null && this.m_onbeforecutDelegate();
        }

        public bool oncut()
        {
            return this.m_oncutDelegate != null && this.m_oncutDelegate();
        }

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
        /// oncontextmenu reports the callback's answer in the same way, so it is false whenever no
        /// callback is set.
        /// </summary>
        public bool oncontextmenu()
        {
            return this.m_oncontextmenuDelegate != null && this.m_oncontextmenuDelegate();
        }

        /// <summary>
        /// The row and cell notifications that follow are void, so their callbacks cannot pass
        /// anything back through this helper.
        /// </summary>
        public void onrowsdelete()
        {
            if (m_onrowsdeleteDelegate != null)
            {
                m_onrowsdeleteDelegate();
            }
        }

        public void onrowsinserted()
        {
            if (m_onrowsinsertedDelegate != null)
            {
                m_onrowsinsertedDelegate();
            }
        }

        public void oncellchange()
        {
            if (m_oncellchangeDelegate != null)
            {
                m_oncellchangeDelegate();
            }
        }

        /// <summary>
        /// onreadystatechange, onbeforeeditfocus, onlayoutcomplete and onpage are plain void
        /// notifications with the same null-guarded call.
        /// </summary>
        public void onreadystatechange()
        {
            if (m_onreadystatechangeDelegate != null)
            {
                m_onreadystatechangeDelegate();
            }
        }

        public void onbeforeeditfocus()
        {
            if (m_onbeforeeditfocusDelegate != null)
            {
                m_onbeforeeditfocusDelegate();
            }
        }

        public void onlayoutcomplete()
        {
            if (m_onlayoutcompleteDelegate != null)
            {
                m_onlayoutcompleteDelegate();
            }
        }

        public void onpage()
        {
            if (m_onpageDelegate != null)
            {
                m_onpageDelegate();
            }
        }

        /// <summary>
        /// onbeforedeactivate and onbeforeactivate return the callback's bool, while onactivate and
        /// ondeactivate further down are void. Only the "before" forms can hand back an answer.
        /// </summary>
        public bool onbeforedeactivate()
        {
            return this.m_onbeforedeactivateDelegate != null && this.m_onbeforedeactivateDelegate();
        }

        public bool onbeforeactivate()
        {
            return this.m_onbeforeactivateDelegate != null && this.m_onbeforeactivateDelegate();
        }

        /// <summary>
        /// Within the move group, onmove and onmoveend are void but onmovestart returns bool. The
        /// same split holds for onresizestart, which returns bool, and onresizeend, which is void.
        /// </summary>
        public void onmove()
        {
            if (m_onmoveDelegate != null)
            {
                m_onmoveDelegate();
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
            if (m_onmoveendDelegate != null)
            {
                m_onmoveendDelegate();
            }
        }

        public bool onresizestart()
        {
            return this.m_onresizestartDelegate != null && this.m_onresizestartDelegate();
        }

        public void onresizeend()
        {
            if (m_onresizeendDelegate != null)
            {
                m_onresizeendDelegate();
            }
        }

        /// <summary>
        /// onmouseenter and onmouseleave are void, while onmousewheel just below returns the
        /// callback's bool, or false with no callback.
        /// </summary>
        public void onmouseenter()
        {
            if (m_onmouseenterDelegate != null)
            {
                m_onmouseenterDelegate();
            }
        }

        public void onmouseleave()
        {
            if (m_onmouseleaveDelegate != null)
            {
                m_onmouseleaveDelegate();
            }
        }

        public bool onmousewheel()
        {
            return this.m_onmousewheelDelegate != null && this.m_onmousewheelDelegate();
        }

        public void onactivate()
        {
            if (m_onactivateDelegate != null)
            {
                m_onactivateDelegate();
            }
        }

        public void ondeactivate()
        {
            if (m_ondeactivateDelegate != null)
            {
                m_ondeactivateDelegate();
            }
        }

        public void onfocusin()
        {
            if (m_onfocusinDelegate != null)
            {
                m_onfocusinDelegate();
            }
        }

        public void onfocusout()
        {
            if (m_onfocusoutDelegate != null)
            {
                m_onfocusoutDelegate();
            }
        }

        /// <summary>
        /// onload is void, so a subscriber learns of the load but cannot return a value through
        /// this method.
        /// </summary>
        public void onload()
        {
            if (m_onloadDelegate != null)
            {
                m_onloadDelegate();
            }
        }

        /// <summary>
        /// onhelp, onclick, ondblclick and onkeypress all return bool by the same short-circuit
        /// rule. For example, onclick with no callback yields false.
        /// </summary>
        public bool onhelp()
        {
            return this.m_onhelpDelegate != null && this.m_onhelpDelegate();
        }

        public bool onclick()
        {
            return this.m_onclickDelegate != null && this.m_onclickDelegate();
        }

        public bool ondblclick()
        {
            return this.m_ondblclickDelegate != null && this.m_ondblclickDelegate();
        }

        public bool onkeypress()
        {
            return this.m_onkeypressDelegate != null && this.m_onkeypressDelegate();
        }

        /// <summary>
        /// Unlike onkeypress above, key down and key up are void, so a subscriber to them has no
        /// way to return a value here.
        /// </summary>
        public void onkeydown()
        {
            if (m_onkeydownDelegate != null)
            {
                m_onkeydownDelegate();
            }
        }

        public void onkeyup()
        {
            if (m_onkeyupDelegate != null)
            {
                m_onkeyupDelegate();
            }
        }

        /// <summary>
        /// The mouse movement and button methods through onmouseup are all void and differ only in
        /// which slot they read.
        /// </summary>
        public void onmouseout()
        {
            if (m_onmouseoutDelegate != null)
            {
                m_onmouseoutDelegate();
            }
        }

        public void onmouseover()
        {
            if (m_onmouseoverDelegate != null)
            {
                m_onmouseoverDelegate();
            }
        }

        public void onmousemove()
        {
            if (m_onmousemoveDelegate != null)
            {
                m_onmousemoveDelegate();
            }
        }

        public void onmousedown()
        {
            if (m_onmousedownDelegate != null)
            {
                m_onmousedownDelegate();
            }
        }

        public void onmouseup()
        {
            if (m_onmouseupDelegate != null)
            {
                m_onmouseupDelegate();
            }
        }

        /// <summary>
        /// onselectstart returns bool, so its callback's true or false is passed straight back to
        /// the caller.
        /// </summary>
        public bool onselectstart()
        {
            return this.m_onselectstartDelegate != null && this.m_onselectstartDelegate();
        }

        public void onfilterchange()
        {
            if (m_onfilterchangeDelegate != null)
            {
                m_onfilterchangeDelegate();
            }
        }

        public bool ondragstart()
        {
            return this.m_ondragstartDelegate != null && this.m_ondragstartDelegate();
        }

        /// <summary>
        /// In the update group, onbeforeupdate and onerrorupdate return bool while onafterupdate is
        /// void. Only the calls before and on error carry an answer.
        /// </summary>
        public bool onbeforeupdate()
        {
            return this.m_onbeforeupdateDelegate != null && this.m_onbeforeupdateDelegate();
        }

        public void onafterupdate()
        {
            if (m_onafterupdateDelegate != null)
            {
                m_onafterupdateDelegate();
            }
        }

        public bool onerrorupdate()
        {
            return this.m_onerrorupdateDelegate != null && this.m_onerrorupdateDelegate();
        }

        /// <summary>
        /// onrowexit returns bool but onrowenter, just below, is void.
        /// </summary>
        public bool onrowexit()
        {
            return this.m_onrowexitDelegate != null && this.m_onrowexitDelegate();
        }

        public void onrowenter()
        {
            if (m_onrowenterDelegate != null)
            {
                m_onrowenterDelegate();
            }
        }

        /// <summary>
        /// The data set notifications ondatasetchanged, ondataavailable and ondatasetcomplete are
        /// all void.
        /// </summary>
        public void ondatasetchanged()
        {
            if (m_ondatasetchangedDelegate != null)
            {
                m_ondatasetchangedDelegate();
            }
        }

        public void ondataavailable()
        {
            if (m_ondataavailableDelegate != null)
            {
                m_ondataavailableDelegate();
            }
        }

        public void ondatasetcomplete()
        {
            if (m_ondatasetcompleteDelegate != null)
            {
                m_ondatasetcompleteDelegate();
            }
        }

        public void onlosecapture()
        {
            if (m_onlosecaptureDelegate != null)
            {
                m_onlosecaptureDelegate();
            }
        }

        /// <summary>
        /// onpropertychange, onscroll, onfocus, onblur and onresize are void notifications, each a
        /// no-op while its slot is null.
        /// </summary>
        public void onpropertychange()
        {
            if (m_onpropertychangeDelegate != null)
            {
                m_onpropertychangeDelegate();
            }
        }

        public void onscroll()
        {
            if (m_onscrollDelegate != null)
            {
                m_onscrollDelegate();
            }
        }

        public void onfocus()
        {
            if (m_onfocusDelegate != null)
            {
                m_onfocusDelegate();
            }
        }

        public void onblur()
        {
            if (m_onblurDelegate != null)
            {
                m_onblurDelegate();
            }
        }

        public void onresize()
        {
            if (m_onresizeDelegate != null)
            {
                m_onresizeDelegate();
            }
        }

        /// <summary>
        /// ondrag, ondragenter and ondragover return bool, while ondragend is void. Together with
        /// ondragleave and ondrop at the top, they form the drag set.
        /// </summary>
        public bool ondrag()
        {
            return this.m_ondragDelegate != null && this.m_ondragDelegate();
        }

        public void ondragend()
        {
            if (m_ondragendDelegate != null)
            {
                m_ondragendDelegate();
            }
        }

        public bool ondragenter()
        {
            return this.m_ondragenterDelegate != null && this.m_ondragenterDelegate();
        }

        public bool ondragover()
        {
            return this.m_ondragoverDelegate != null && this.m_ondragoverDelegate();
        }

        /// <summary>
        /// Being internal, the constructor can be called only from code in the same assembly.
        /// Callers assign the slots they need after construction.
        /// </summary>
        internal HTMLFrameSiteEvents_SinkHelper()
        {
            // m_dwCookie starts at zero, and the constructor sets no other value for it.
            m_dwCookie = 0;
            // Each slot is set to null explicitly. This gives the same result as C# default field
            // values, so every forwarding method is a no-op or returns false until its slot is
            // assigned.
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
            m_onbeforeeditfocusDelegate = null;
            m_onlayoutcompleteDelegate = null;
            m_onpageDelegate = null;
            m_onbeforedeactivateDelegate = null;
            m_onbeforeactivateDelegate = null;
            m_onmoveDelegate = null;
            m_oncontrolselectDelegate = null;
            m_onmovestartDelegate = null;
            m_onmoveendDelegate = null;
            m_onresizestartDelegate = null;
            m_onresizeendDelegate = null;
            m_onmouseenterDelegate = null;
            m_onmouseleaveDelegate = null;
            m_onmousewheelDelegate = null;
            m_onactivateDelegate = null;
            m_ondeactivateDelegate = null;
            m_onfocusinDelegate = null;
            m_onfocusoutDelegate = null;
            m_onloadDelegate = null;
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
            // ondragover's slot is the last one cleared. Any event added to this helper would need
            // its slot cleared in this list as well to keep the all-null start.
            m_ondragoverDelegate = null;
        }

    }
}
