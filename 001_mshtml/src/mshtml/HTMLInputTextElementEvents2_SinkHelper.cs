/*
 * Relays events from an HTML text input element to managed callbacks. Each public method named
 * after an event reads its matching delegate field and, when one is assigned, calls it with the
 * event object it received. Which events reach managed code therefore depends only on which
 * delegate fields are non-null when a callback arrives. Methods returning void do nothing when the
 * field is null, while methods returning bool fall back to false. The internal constructor clears
 * each delegate field these methods read and zeroes the cookie, so a fresh helper forwards
 * nothing; the class attributes suppress a generated COM class interface and hide the type in a
 * type library.
 */
namespace mshtml
{
	using System.Runtime.InteropServices;

	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed partial class HTMLInputTextElementEvents2_SinkHelper
	{
		#region Methods

		/// <summary>
		/// Void handlers share one shape: a null test on the field, then a direct call that passes
		/// the event object through unchanged. With no delegate assigned, the event is simply
		/// dropped, and anything the delegate throws propagates out of this method to its caller.
		/// </summary>
		public void onload(mshtml.IHTMLEventObj a ) { if ( m_onloadDelegate != null ) m_onloadDelegate( a ); }
		public void onerror(mshtml.IHTMLEventObj a ) { if ( m_onerrorDelegate != null ) m_onerrorDelegate( a ); }
		public void onabort(mshtml.IHTMLEventObj a ) { if ( m_onabortDelegate != null ) m_onabortDelegate( a ); }
		public void ondragleave(mshtml.IHTMLEventObj a ) { if ( m_ondragleaveDelegate != null ) m_ondragleaveDelegate( a ); }
		/// <summary>
		/// Bool handlers return the delegate's own result, so the assigned callback decides the
		/// value handed back to the caller. For example, ondrop with a delegate that returns true
		/// yields true, and with the field null it yields false without using the event object at
		/// all.
		/// </summary>
		public bool ondrop(mshtml.IHTMLEventObj a ) { return ( m_ondropDelegate != null ) ? m_ondropDelegate( a ) : false; }
		public bool onbeforecut(mshtml.IHTMLEventObj a ) { return ( m_onbeforecutDelegate != null ) ? m_onbeforecutDelegate( a ) : false; }
		public bool oncut(mshtml.IHTMLEventObj a ) { return ( m_oncutDelegate != null ) ? m_oncutDelegate( a ) : false; }
		public bool onbeforecopy(mshtml.IHTMLEventObj a ) { return ( m_onbeforecopyDelegate != null ) ? m_onbeforecopyDelegate( a ) : false; }
		public bool oncopy(mshtml.IHTMLEventObj a ) { return ( m_oncopyDelegate != null ) ? m_oncopyDelegate( a ) : false; }
		public bool onbeforepaste(mshtml.IHTMLEventObj a ) { return ( m_onbeforepasteDelegate != null ) ? m_onbeforepasteDelegate( a ) : false; }
		public bool onpaste(mshtml.IHTMLEventObj a ) { return ( m_onpasteDelegate != null ) ? m_onpasteDelegate( a ) : false; }
		public bool oncontextmenu(mshtml.IHTMLEventObj a ) { return ( m_oncontextmenuDelegate != null ) ? m_oncontextmenuDelegate( a ) : false; }
		public void onrowsdelete(mshtml.IHTMLEventObj a ) { if ( m_onrowsdeleteDelegate != null ) m_onrowsdeleteDelegate( a ); }
		public void onrowsinserted(mshtml.IHTMLEventObj a ) { if ( m_onrowsinsertedDelegate != null ) m_onrowsinsertedDelegate( a ); }
		public void oncellchange(mshtml.IHTMLEventObj a ) { if ( m_oncellchangeDelegate != null ) m_oncellchangeDelegate( a ); }
		public void onreadystatechange(mshtml.IHTMLEventObj a ) { if ( m_onreadystatechangeDelegate != null ) m_onreadystatechangeDelegate( a ); }
		public void onlayoutcomplete(mshtml.IHTMLEventObj a ) { if ( m_onlayoutcompleteDelegate != null ) m_onlayoutcompleteDelegate( a ); }
		public void onpage(mshtml.IHTMLEventObj a ) { if ( m_onpageDelegate != null ) m_onpageDelegate( a ); }
		public void onmouseenter(mshtml.IHTMLEventObj a ) { if ( m_onmouseenterDelegate != null ) m_onmouseenterDelegate( a ); }
		public void onmouseleave(mshtml.IHTMLEventObj a ) { if ( m_onmouseleaveDelegate != null ) m_onmouseleaveDelegate( a ); }
		public void onactivate(mshtml.IHTMLEventObj a ) { if ( m_onactivateDelegate != null ) m_onactivateDelegate( a ); }
		public void ondeactivate(mshtml.IHTMLEventObj a ) { if ( m_ondeactivateDelegate != null ) m_ondeactivateDelegate( a ); }
		/// <summary>
		/// onbeforeactivate and onbeforedeactivate both return the delegate's result, while
		/// onactivate and ondeactivate return nothing. With no delegate assigned, the
		/// before-handlers report false.
		/// </summary>
		public bool onbeforedeactivate(mshtml.IHTMLEventObj a ) { return ( m_onbeforedeactivateDelegate != null ) ? m_onbeforedeactivateDelegate( a ) : false; }
		public bool onbeforeactivate(mshtml.IHTMLEventObj a ) { return ( m_onbeforeactivateDelegate != null ) ? m_onbeforeactivateDelegate( a ) : false; }
		public void onfocusin(mshtml.IHTMLEventObj a ) { if ( m_onfocusinDelegate != null ) m_onfocusinDelegate( a ); }
		public void onfocusout(mshtml.IHTMLEventObj a ) { if ( m_onfocusoutDelegate != null ) m_onfocusoutDelegate( a ); }
		public void onmove(mshtml.IHTMLEventObj a ) { if ( m_onmoveDelegate != null ) m_onmoveDelegate( a ); }
		public bool oncontrolselect(mshtml.IHTMLEventObj a ) { return ( m_oncontrolselectDelegate != null ) ? m_oncontrolselectDelegate( a ) : false; }
		public bool onmovestart(mshtml.IHTMLEventObj a ) { return ( m_onmovestartDelegate != null ) ? m_onmovestartDelegate( a ) : false; }
		public void onmoveend(mshtml.IHTMLEventObj a ) { if ( m_onmoveendDelegate != null ) m_onmoveendDelegate( a ); }
		public bool onresizestart(mshtml.IHTMLEventObj a ) { return ( m_onresizestartDelegate != null ) ? m_onresizestartDelegate( a ) : false; }
		public void onresizeend(mshtml.IHTMLEventObj a ) { if ( m_onresizeendDelegate != null ) m_onresizeendDelegate( a ); }
		public bool onmousewheel(mshtml.IHTMLEventObj a ) { return ( m_onmousewheelDelegate != null ) ? m_onmousewheelDelegate( a ) : false; }
		/// <summary>
		/// onchange is one of the value-returning handlers, so a change callback's result is passed
		/// straight back. A callback that returns false is indistinguishable, to the caller, from
		/// having no callback assigned.
		/// </summary>
		public bool onchange(mshtml.IHTMLEventObj a ) { return ( m_onchangeDelegate != null ) ? m_onchangeDelegate( a ) : false; }
		public void onselect(mshtml.IHTMLEventObj a ) { if ( m_onselectDelegate != null ) m_onselectDelegate( a ); }
		public bool onhelp(mshtml.IHTMLEventObj a ) { return ( m_onhelpDelegate != null ) ? m_onhelpDelegate( a ) : false; }
		/// <summary>
		/// onclick, ondblclick and onkeypress pass back the delegate's result, whereas the key and
		/// mouse handlers that follow are void. Those void handlers have no result to report, so
		/// only these three can answer the caller for keyboard and click input.
		/// </summary>
		public bool onclick(mshtml.IHTMLEventObj a ) { return ( m_onclickDelegate != null ) ? m_onclickDelegate( a ) : false; }
		public bool ondblclick(mshtml.IHTMLEventObj a ) { return ( m_ondblclickDelegate != null ) ? m_ondblclickDelegate( a ) : false; }
		public bool onkeypress(mshtml.IHTMLEventObj a ) { return ( m_onkeypressDelegate != null ) ? m_onkeypressDelegate( a ) : false; }
		public void onkeydown(mshtml.IHTMLEventObj a ) { if ( m_onkeydownDelegate != null ) m_onkeydownDelegate( a ); }
		public void onkeyup(mshtml.IHTMLEventObj a ) { if ( m_onkeyupDelegate != null ) m_onkeyupDelegate( a ); }
		public void onmouseout(mshtml.IHTMLEventObj a ) { if ( m_onmouseoutDelegate != null ) m_onmouseoutDelegate( a ); }
		public void onmouseover(mshtml.IHTMLEventObj a ) { if ( m_onmouseoverDelegate != null ) m_onmouseoverDelegate( a ); }
		public void onmousemove(mshtml.IHTMLEventObj a ) { if ( m_onmousemoveDelegate != null ) m_onmousemoveDelegate( a ); }
		public void onmousedown(mshtml.IHTMLEventObj a ) { if ( m_onmousedownDelegate != null ) m_onmousedownDelegate( a ); }
		public void onmouseup(mshtml.IHTMLEventObj a ) { if ( m_onmouseupDelegate != null ) m_onmouseupDelegate( a ); }
		public bool onselectstart(mshtml.IHTMLEventObj a ) { return ( m_onselectstartDelegate != null ) ? m_onselectstartDelegate( a ) : false; }
		public void onfilterchange(mshtml.IHTMLEventObj a ) { if ( m_onfilterchangeDelegate != null ) m_onfilterchangeDelegate( a ); }
		public bool ondragstart(mshtml.IHTMLEventObj a ) { return ( m_ondragstartDelegate != null ) ? m_ondragstartDelegate( a ) : false; }
		public bool onbeforeupdate(mshtml.IHTMLEventObj a ) { return ( m_onbeforeupdateDelegate != null ) ? m_onbeforeupdateDelegate( a ) : false; }
		public void onafterupdate(mshtml.IHTMLEventObj a ) { if ( m_onafterupdateDelegate != null ) m_onafterupdateDelegate( a ); }
		public bool onerrorupdate(mshtml.IHTMLEventObj a ) { return ( m_onerrorupdateDelegate != null ) ? m_onerrorupdateDelegate( a ) : false; }
		public bool onrowexit(mshtml.IHTMLEventObj a ) { return ( m_onrowexitDelegate != null ) ? m_onrowexitDelegate( a ) : false; }
		public void onrowenter(mshtml.IHTMLEventObj a ) { if ( m_onrowenterDelegate != null ) m_onrowenterDelegate( a ); }
		public void ondatasetchanged(mshtml.IHTMLEventObj a ) { if ( m_ondatasetchangedDelegate != null ) m_ondatasetchangedDelegate( a ); }
		public void ondataavailable(mshtml.IHTMLEventObj a ) { if ( m_ondataavailableDelegate != null ) m_ondataavailableDelegate( a ); }
		public void ondatasetcomplete(mshtml.IHTMLEventObj a ) { if ( m_ondatasetcompleteDelegate != null ) m_ondatasetcompleteDelegate( a ); }
		public void onlosecapture(mshtml.IHTMLEventObj a ) { if ( m_onlosecaptureDelegate != null ) m_onlosecaptureDelegate( a ); }
		public void onpropertychange(mshtml.IHTMLEventObj a ) { if ( m_onpropertychangeDelegate != null ) m_onpropertychangeDelegate( a ); }
		public void onscroll(mshtml.IHTMLEventObj a ) { if ( m_onscrollDelegate != null ) m_onscrollDelegate( a ); }
		public void onfocus(mshtml.IHTMLEventObj a ) { if ( m_onfocusDelegate != null ) m_onfocusDelegate( a ); }
		public void onblur(mshtml.IHTMLEventObj a ) { if ( m_onblurDelegate != null ) m_onblurDelegate( a ); }
		public void onresize(mshtml.IHTMLEventObj a ) { if ( m_onresizeDelegate != null ) m_onresizeDelegate( a ); }
		/// <summary>
		/// Drag handlers are split: ondrag, ondragenter, ondragover, ondragstart and ondrop return
		/// the delegate's result, while ondragend and ondragleave return nothing. Only the former
		/// can report a result back, and each of them reports false when its field is null.
		/// </summary>
		public bool ondrag(mshtml.IHTMLEventObj a ) { return ( m_ondragDelegate != null ) ? m_ondragDelegate( a ) : false; }
		public void ondragend(mshtml.IHTMLEventObj a ) { if ( m_ondragendDelegate != null ) m_ondragendDelegate( a ); }
		public bool ondragenter(mshtml.IHTMLEventObj a ) { return ( m_ondragenterDelegate != null ) ? m_ondragenterDelegate( a ) : false; }
		public bool ondragover(mshtml.IHTMLEventObj a ) { return ( m_ondragoverDelegate != null ) ? m_ondragoverDelegate( a ) : false; }

		/// <summary>
		/// Being internal, the constructor can only be called from within the same assembly. It
		/// leaves the helper in a state where every void handler is a no-op and every bool handler
		/// answers false.
		/// </summary>
		internal HTMLInputTextElementEvents2_SinkHelper()
		{
			// The cookie starts at zero; none of the handler methods read or change it.
			m_dwCookie = 0;
			// Setting the delegate fields to null repeats the default C# already gives reference
			// fields, but it spells out the starting state: until a field is assigned, its handler
			// method takes the null branch.
			m_onloadDelegate = null;
			m_onerrorDelegate = null;
			m_onabortDelegate = null;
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
			m_onselectDelegate = null;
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
			// ondragover is the last field cleared. The order here follows the handler list above,
			// so a handler added to the methods should get a matching line here to keep the
			// starting state explicit.
			m_ondragoverDelegate = null;
		}

		#endregion Methods
	}
}
