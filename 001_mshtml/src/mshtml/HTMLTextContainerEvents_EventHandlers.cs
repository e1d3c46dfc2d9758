/*
 * Declares the delegate types that give the handler signatures for text-container events of the
 * mshtml COM library, in two parallel groups. The Events2 group hands each handler an
 * IHTMLEventObj that describes the event, while the Events group takes no parameters, so its
 * handlers receive no event data through their arguments. In both groups some handlers return bool
 * and the rest return void, and every event name that appears in both groups has the same return
 * type in each. The file holds only signatures, with no state and no required call order; the code
 * that raises or subscribes to the events decides when each delegate runs.
 */
namespace mshtml
{
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// ComVisible(false) keeps this delegate type out of what is exposed to COM. The In attribute
    /// marks pEvtObj as passed only into the handler, and MarshalAs(UnmanagedType.Interface)
    /// marshals it as an interface pointer typed by IHTMLEventObj. Every Events2 declaration below
    /// repeats this exact attribute pattern, so changing the marshalling on one event alone would
    /// make its signature differ from the rest.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onafterupdateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// The bool a handler returns goes back to whoever invokes the delegate. All the
    /// before-prefixed Events2 events (activate, copy, cut, deactivate, paste, update) return bool,
    /// while onactivate and onafterupdate above return void. A C# method group or lambda converts
    /// to only one of these shapes, so a handler written for one cannot be passed where the other
    /// is expected.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforeactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforecopyEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforecutEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforedeactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforepasteEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onbeforeupdateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onblurEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_oncellchangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onchangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// onclick returns bool, while onblur, oncellchange and onchange above return void. A lambda
    /// whose body ends without returning a value compiles only against the void types, so moving a
    /// handler from onchange to onclick means adding a return statement to its body.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onclickEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_oncontextmenuEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_oncontrolselectEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_oncopyEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_oncutEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// The three data events ondataavailable, ondatasetchanged and ondatasetcomplete all return
    /// void, so handlers for them have no result to hand back to the invoker. Only the
    /// IHTMLEventObj argument links them to the event.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondataavailableEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondatasetchangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondatasetcompleteEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondblclickEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondeactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondragEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// In the drag family, ondragend and ondragleave return void, while ondrag, ondragenter,
    /// ondragover, ondragstart and ondrop return bool. A single method cannot serve both kinds, so
    /// a shared drag handler needs one wrapper per return type.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondragendEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondragenterEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_ondragleaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondragoverEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondragstartEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_ondropEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// onerrorupdate returns bool, like onbeforeupdate, whereas onafterupdate returns void. Of the
    /// three update events, only onafterupdate gives its invoker no result.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onerrorupdateEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onfilterchangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onfocusEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onfocusinEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onfocusoutEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onhelpEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onkeydownEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// The key events are split: onkeypress returns bool, while onkeydown above and onkeyup below
    /// return void. A handler that covers all three keys therefore needs the bool shape for
    /// keypress and the void shape for the others.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onkeypressEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onkeyupEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onlayoutcompleteEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onlosecaptureEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmousedownEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmouseenterEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmouseleaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmousemoveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmouseoutEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmouseoverEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmouseupEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// onmousewheel is the only mouse event in the Events2 group with a bool return. onmousedown,
    /// onmouseenter, onmouseleave, onmousemove, onmouseout, onmouseover and onmouseup all return
    /// void.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onmousewheelEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmoveEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onmoveendEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// Of the move events, only onmovestart returns bool; onmove and onmoveend return void. The
    /// same start-returns-bool pattern holds for the resize events below.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onmovestartEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onpageEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onpasteEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onpropertychangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onreadystatechangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onresizeEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onresizeendEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// onresizestart returns bool, while onresize and onresizeend above return void. This matches
    /// the move events, where only the start event hands a result back.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onresizestartEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onrowenterEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// onrowexit returns bool, unlike onrowenter, onrowsdelete and onrowsinserted, which all return
    /// void. The last Events2 declarations follow the same split: onscroll and onselect are void,
    /// and onselectstart is bool.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onrowexitEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onrowsdeleteEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onrowsinsertedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onscrollEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents2_onselectEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents2_onselectstartEventHandler([In, MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// The parameterless group starts here. Because these delegates take no arguments, a handler
    /// subscribed through one gets no event details from its parameters, unlike the Events2
    /// delegate of the same event name, which passes IHTMLEventObj. With no parameters there is
    /// nothing to marshal, so only ComVisible(false) is applied.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onactivateEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onafterupdateEventHandler();

    /// <summary>
    /// As in the Events2 group, the before-prefixed events here return bool. The value flows back
    /// to the invoker, just as with their Events2 counterparts.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforeactivateEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforecopyEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforecutEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforedeactivateEventHandler();

    /// <summary>
    /// onbeforeeditfocus is declared only in this parameterless group, with no Events2 delegate of
    /// that name in this file. Unlike the other before-prefixed handlers around it, it returns
    /// void.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onbeforeeditfocusEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforepasteEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onbeforeupdateEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onblurEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_oncellchangeEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onchangeEventHandler();

    /// <summary>
    /// onclick, oncontextmenu, oncontrolselect, oncopy and oncut return bool here, matching their
    /// Events2 versions. Code that wires both groups to one handler body can keep the same return
    /// value for each.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onclickEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_oncontextmenuEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_oncontrolselectEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_oncopyEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_oncutEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondataavailableEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondatasetchangedEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondatasetcompleteEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondblclickEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondeactivateEventHandler();

    /// <summary>
    /// The drag events follow the same bool and void split as in the Events2 group: ondragend and
    /// ondragleave are void, and the other drag events are bool.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondragEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondragendEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondragenterEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_ondragleaveEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondragoverEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondragstartEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_ondropEventHandler();

    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onerrorupdateEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onfilterchangeEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onfocusEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onfocusinEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onfocusoutEventHandler();

    /// <summary>
    /// onhelp returns bool in both groups, unlike the focus events just above, which are all void.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onhelpEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onkeydownEventHandler();

    /// <summary>
    /// onkeypress is again the only bool key event, matching the Events2 group, while onkeydown and
    /// onkeyup stay void.
    /// </summary>
    [ComVisible(false)]
    public delegate bool HTMLTextContainerEvents_onkeypressEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onkeyupEventHandler();

    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onlayoutcompleteEventHandler();

    /// <summary>
    /// onlosecapture returns void in both groups, like onlayoutcomplete above it.
    /// </summary>
    [ComVisible(false)]
    public delegate void HTMLTextContainerEvents_onlosecaptureEventHandler();
}
