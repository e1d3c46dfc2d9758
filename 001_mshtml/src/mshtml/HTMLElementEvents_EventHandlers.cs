/*
 * Declares parameterless delegate types for handler methods. Some return bool, so they hand a
 * value back to whoever invokes them; the rest return void and hand back nothing. Each type is
 * marked not visible to COM, so it stays on the managed side and is left out of any type library
 * exported from the assembly. No state is shared and no call order is imposed.
 */
namespace mshtml {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// When several bool-returning handlers are combined into one multicast instance, invoking it
    /// runs them in order and yields only the last handler's result. Values returned by the earlier
    /// handlers are discarded.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_oncopyEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_oncutEventHandler();
    
    /// <summary>
    /// Switching any delegate here between void and bool changes the signature every subscribed
    /// method must match. Existing handler methods would then no longer convert to it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondataavailableEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondatasetchangedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondatasetcompleteEventHandler();
    
    /// <summary>
    /// The ComVisible(false) attribute covers only the delegate declared right after it. A delegate
    /// added without the attribute takes the assembly's default COM visibility, which is visible
    /// when the assembly does not set one.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondblclickEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondeactivateEventHandler();
    
    /// <summary>
    /// The drag group mixes both shapes. Ondrag, ondragenter, ondragover and ondragstart return
    /// bool, while ondragend and ondragleave return void, so one handler method cannot serve both
    /// kinds.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondragEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondragendEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondragenterEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_ondragleaveEventHandler();
    
    /// <summary>
    /// Delegates with the same shape are still distinct types. The same method group converts to
    /// both ondragenter and ondragover, but an instance of one cannot be assigned to a variable of
    /// the other.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondragoverEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondragstartEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_ondropEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onerrorupdateEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onfilterchangeEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onfocusEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onfocusinEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onfocusoutEventHandler();
    
    /// <summary>
    /// Handlers get no arguments, so any context they need must come from captured variables or
    /// fields.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onhelpEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onkeydownEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onkeypressEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onkeyupEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onlayoutcompleteEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onlosecaptureEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmousedownEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmouseenterEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmouseleaveEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmousemoveEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmouseoutEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmouseoverEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmouseupEventHandler();
    
    /// <summary>
    /// Mousewheel is the only mouse delegate here that returns bool; the other mouse delegates
    /// return void.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onmousewheelEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmoveEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onmoveendEventHandler();
    
    /// <summary>
    /// Of the move delegates, only movestart returns bool. Resize follows the same split: only
    /// resizestart returns bool.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onmovestartEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onpageEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onpasteEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onpropertychangeEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onreadystatechangeEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onresizeEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onresizeendEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onresizestartEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onrowenterEventHandler();
    
    /// <summary>
    /// Rowexit returns bool while rowenter returns void, so a handler for one cannot be reused for
    /// the other.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onrowexitEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onrowsdeleteEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onrowsinsertedEventHandler();
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void HTMLElementEvents_onscrollEventHandler();
    
    /// <summary>
    /// The final delegate returns bool like the clipboard and drag-start delegates. Calling it with
    /// no subscribers throws unless the caller checks for null first.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate bool HTMLElementEvents_onselectstartEventHandler();
}
