/*
 * Turns browser DOM events and Win32 mouse, menu and value notifications for one Internet Explorer
 * window into recorded DOMAction objects, and raises each through OnDOMActionCreated. OnRawEvent
 * (legacy IHTMLEventObj) and OnRawEvent2 (DOM IDOMEvent) run under a lock on the instance and pair
 * related events through the _last element fields: mousedown with mouseup, keydown with keyup,
 * focus or keypress with a value change, and dragstart with drop. An action is built only when a
 * pair completes. Before building, page scripts for ADF, EnterpriseOne and JET are asked through
 * JavaScriptExecutionUtil whether they record or ignore the event, and extensions may claim it.
 * Left clicks wait in the static _lastMouseActions list until either the DOM mouseup or a Win32
 * hook flush sends them, whichever runs first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

using log4net;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// Each instance is bound to one window index and one document. Its constructor subscribes to
    /// the WindowsMonitor singleton, and Dispose removes those handlers; until then the singleton
    /// keeps calling this instance. Most state is per instance, but the tag table and the pending
    /// mouse actions are static and shared by every window.
    /// </summary>
    public sealed class DOMActionCreator
    {
        /// <summary>
        /// Attribute name written onto an element once the Win32 hook has sent its click.
        /// IsHandledByWin32Hook reads it back with a case-insensitive "true" test, so later DOM
        /// mouse and select events on that element are skipped.
        /// </summary>
        public const string Oracle_Openscript_WebDOM_HandleByWin32Hook = "Oracle_OS_WebDOM_HandleByWin32Hook";
        static ILog _logger = LogManager.GetLogger(typeof(DOMActionCreator));
        /// <summary>
        /// Lower-case tag names, filled with object, applet and embed by the first constructor that
        /// finds the table empty. CreateClickAction builds Click actions only for tags not in it.
        /// IsSupportedMouseClickElement returns true only for tags in it, which routes those
        /// elements to MouseClick.
        /// </summary>
        private static Dictionary<string, bool> _unSupportedTags = new Dictionary<string, bool>();
        private static Dictionary<string, bool> _siebelClassIDs = new Dictionary<string, bool>();
        
        /// <summary>
        /// Left-button mousedown element whose click is pending. Mouseup turns it into the clicked
        /// element and clears it. A select element here makes the next change event record a
        /// Select.
        /// </summary>
        private IHTMLElement _lastMouseDownElement;
        /// <summary>
        /// Set on every mousedown whatever the button. It is one of the three elements that let a
        /// value change on the focused field count as user typing.
        /// </summary>
        private IHTMLElement _lastMouseFocusElement;
        private IHTMLElement _lastMouseClickedElement;

        /// <summary>
        /// Element of the last keydown other than Enter or Tab. A keyup on the same element records
        /// the text or checkbox action and clears it.
        /// </summary>
        private IHTMLElement _lastKeyDownElement;
        /// <summary>
        /// Element of the last keypress other than Enter. It is cleared after a text action is
        /// made, so the same typing is not recorded twice.
        /// </summary>
        private IHTMLElement _lastKeyPressElement;
        /// <summary>
        /// Only OnRawEvent2 sets it, on a matched keyup. It counts as one of the typing sources for
        /// a later value change.
        /// </summary>
        private IHTMLElement _lastKeyUpElement;
        /// <summary>
        /// Last focused element. It is used ahead of document.activeElement when deciding whether a
        /// value change belongs to the focused field.
        /// </summary>
        private IHTMLElement _lastFocusElement;

        /// <summary>
        /// Left mousedown element kept only for double-click matching. A dblclick on a different
        /// element records nothing.
        /// </summary>
        private IHTMLElement _lastMouseDownElementForDb;

        /// <summary>
        /// Element and type of the last event processed inside the lock. ShouldIgnoreDOMAction uses
        /// the pair to return its previous answer for a repeat instead of calling the page script
        /// again.
        /// </summary>
        private IHTMLElement _lastEventElement;


        /// <summary>
        /// Select element opened by mouse or key. The next change, propertychange or MSAA value
        /// change from that same element records a Select and clears it, so one selection yields
        /// one action.
        /// </summary>
        private IHTMLSelectElement _lastSelectElement;
        private IHTMLElement _lastContextMenuSrc;
        /// <summary>
        /// Element from the last dragstart. A drop on a different element turns the pair into a
        /// DragTo action.
        /// </summary>
        private IHTMLElement _lastDragStartElement;
        /// <summary>
        /// Collector for this window index, taken from the recorder at construction. It holds the
        /// HTTP web action, takes custom page captures and gives the browser document for point hit
        /// tests.
        /// </summary>
        private BrowserActionCollector _browserActionCollector;

        /// <summary>
        /// Document against which the ADF, EnterpriseOne and JET page functions run. The Document
        /// setter can replace it.
        /// </summary>
        private IHTMLDocument2 _document;


        private int _windowIndex;

        private string _lastEventType;

        /// <summary>
        /// Signature of OnDOMActionCreated; each recorded action is passed to it one at a time.
        /// </summary>
        public delegate void DOMActionHandler(DOMAction action);

        public IHTMLElement LastMouseRightButtonDownElement
        {
            get { return _lastMouseRightButtonDownElement; }
            // Releases the previous COM element before storing the new one. Assigning null, as the
            // popup menu handler does after use, therefore also frees the element.
            set
            {
                if (_lastMouseRightButtonDownElement != null)
                {
                    ComUtil.SafeReleaseComObject(_lastMouseRightButtonDownElement);
                }
                _lastMouseRightButtonDownElement = value;
            }
        }
        public DateTime LastMouseRightButtonDownTime
        {
            get { return _lastMouseRightButtonDownTime; }
            set { _lastMouseRightButtonDownTime = value; }
        }

        /// <summary>
        /// Static, so the pending left-click actions are shared by every instance. The mouse event
        /// handlers and both flush methods read and clear them.
        /// </summary>
        public static List<DOMAction> LastMouseActions
        {
            get { return _lastMouseActions; }
            set { DOMActionCreator._lastMouseActions = value; }
        }
        public BrowserActionCollector BrowserActionCollector
        {
            get { return _browserActionCollector; }
        }
        /// <summary>
        /// Write only. Swapping it changes which document later script calls and client id lookups
        /// use.
        /// </summary>
        public mshtml.IHTMLDocument2 Document
        {
            set { _document = value; }
        }

        /// <summary>
        /// E-ONE
        /// </summary>
        private bool _isHandledByCustomer = false;
        /// <summary>
        /// Last answer of ShouldIgnoreDOMAction, returned again when the same element sends the
        /// same event type twice in a row.
        /// </summary>
        private bool _isShouldIgnored = false;
        /// <summary>
        /// Read only by the debug log in OnRawEvent and by IsDuplicatedEvent.
        /// </summary>
        private IHTMLEventObj _lastEvent = null;
        private static List<DOMAction> _lastMouseActions;
        /// <summary>
        /// EnterpriseOne pairing state, kept apart from the general fields. HandledByEOneScript
        /// tracks its mousedown/mouseup, keydown/keyup, focus/value change and select/change pairs
        /// with these.
        /// </summary>
        private IHTMLElement _lastEOneKeyDownElement = null;
        private IHTMLElement _lastEOneMouseDownElement = null;
        private IHTMLElement _lastEOneFocusElement = null;
        private IHTMLSelectElement _lastEOneSelectElement = null;

        /// <summary>
        /// Element under the last right mouse button press, set from outside this class. The popup
        /// menu handler turns it into a ClickContextMenu action.
        /// </summary>
        private IHTMLElement _lastMouseRightButtonDownElement;
        private DateTime _lastMouseRightButtonDownTime;

        public DOMActionCreator(int windowIndex, mshtml.IHTMLDocument2 document)
        {
            _windowIndex = windowIndex;
            _document = document;
            // The recorder's collector for windowIndex must already exist, since the list is
            // indexed directly.
            _browserActionCollector = IEManager.Instance.ActionRecorder.BrowserActionCollectors[windowIndex];
            WindowsMonitor wm = WindowsMonitor.GetInstance();
            // Hooked to the shared monitor, so menu clicks and MSAA value changes reach this
            // instance until Dispose runs.
            wm.OnPopupMenuClick += new WindowsMonitor.PopupMenuHandler(Win32OnPopupMenuClick);
            wm.OnValueChange += new WindowsMonitor.ValueChangeHandler(Win32OnValueChange);
            // The table is static, so only the first instance fills it. Later instances see a
            // count of three and skip.
            if (_unSupportedTags.Count == 0)
            {
                _unSupportedTags.Add("object", true);
                _unSupportedTags.Add("applet", true);
                _unSupportedTags.Add("embed", true);
            }
        }
        public event DOMActionHandler OnDOMActionCreated;

        /// <summary>
        /// Removing a newly created delegate works because delegates for the same method on the
        /// same instance compare equal. This detaches exactly the handlers the constructor added.
        /// </summary>
        public void Dispose()
        {
            WindowsMonitor wm = WindowsMonitor.GetInstance();
            wm.OnPopupMenuClick -= new WindowsMonitor.PopupMenuHandler(Win32OnPopupMenuClick);
            wm.OnValueChange -= new WindowsMonitor.ValueChangeHandler(Win32OnValueChange);
        }

        /// <summary>
        /// Handles events delivered as DOM IDOMEvent objects. The left button here is 0, as in the
        /// DOM standard, unlike OnRawEvent, where the legacy event reports 1. The "input" event
        /// plays the part that propertychange plays on the legacy path.
        /// </summary>
        public void OnRawEvent2(IHTMLElement currentTarget, IDOMEvent e)
        {
            string type = e.type;
            IHTMLElement src = e.srcElement;

            // Stays -1 for events that are not mouse events, so a keyboard event never passes a
            // button test.
            int button = -1;
            if (e is IDOMMouseEvent)
            {

                button = (e as IDOMMouseEvent).button;
            }

            // The lock serialises event handling with FlushRecordedActions and
            // FlushRecordedActionsIfHandledByWin32Hook. Those share the pending mouse actions and
            // the paired element fields.
            lock (this)
            {
                // In HTTP request mode every event other than hover, attribute and value-change
                // events updates the collector's last HTTP action. Processing then continues, so
                // DOM actions are still built.
                if (RecorderModeType.HttpRequest == ActionRecorder.RecorderMode)
                {
                    if (String.Compare("mouseover", type) != 0 && String.Compare("mouseout", type) != 0
                        && String.Compare("propertychange", type) != 0 && String.Compare("change", type) != 0 && String.Compare("DOMAttrModified", type) != 0)
                    {
                        UpdateWebHTTPAction(src, type);
                    }
                }

                // If an EnterpriseOne or JET page script reports the event as recorded, the
                // built-in logic stops here. Clearing the pending mouse actions on mouseup stops a
                // later Win32 flush from sending a second click.
                if (HandledByCustomScript(src, e))
                {
                    // release resource must be done before any return
                    ComUtil.SafeReleaseComObject(src);
                    if (e.type == "mouseup")
                    {
                        _lastMouseActions = null;
                    }
                    return;
                }
                // For event types the ADF script may want, the ADF check runs next. A true answer
                // ends handling the same way.
                if (IsEventShouldHandleByCustomer(e))
                {
                    bool ret = ShouldHandleByCustomScript(src, e);
                    if (ret)
                    {
                        if (e.type == "mouseup")
                        {
                            _lastMouseActions = null;
                        }
                        return;
                    }
                }
                switch (type)
                {
                    case "mousedown":
                        // Every button updates the focus element, so a right-click into a field
                        // still lets its later value change count as typing.
                        _lastMouseFocusElement = src;
                        if (button == 0)
                        {
                            _lastMouseDownElementForDb = src;
                            // An element already marked by the Win32 hook gets no pending click
                            // here; only the double-click tracking above is updated.
                            if (!IsHandledByWin32Hook(src))
                            {
                                _lastMouseDownElement = src;
                                // Builds the click once per press. The list is kept until the
                                // matching mouseup or a Win32 flush sends it.
                                if (_lastMouseActions == null)
                                {
                                    _lastMouseActions = CreateMouseAction(_lastMouseDownElement);
                                }                                
                            }
                        }

                        break;
                    case "mouseup":
                        if (button == 0)
                        {
                            
                            // A select opened with the mouse records nothing yet. It is remembered
                            // so that the following change event records the chosen option.
                            if (_lastMouseDownElement is IHTMLSelectElement)
                            {
                                _lastSelectElement = _lastMouseDownElement as IHTMLSelectElement;
                            
                            }
                            else
                            {
                                // A null list means the Win32 flush already sent this click, or
                                // the press was never recorded, so nothing is sent twice. The
                                // actions are rebuilt from the pressed element rather than reused,
                                // so values are read at mouseup. A checkbox still holds its old
                                // state at this point, which CreateCheckAction inverts.
                                if (_lastMouseActions != null)
                                {
                                    _lastMouseActions = null;
                                    _lastMouseClickedElement = _lastMouseDownElement;
                                    _lastMouseDownElement = null;
                                    List<DOMAction> actions = CreateMouseAction(_lastMouseClickedElement);
                                    if (actions != null)
                                    {
                                        foreach (DOMAction action in actions)
                                        {
                                            SendAction(action);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // A double-click is recorded only when its source is the same element as the
                    // last left mousedown. The stored element is cleared, so one press cannot feed
                    // two double-clicks.
                    case "dblclick":
                        bool different;
                        if (_lastMouseDownElementForDb == null)
                        {
                            different = true;
                        }
                        else
                        {
                            different = (_lastMouseDownElementForDb != src);
                        }
                        if (!different)
                        {
                            _lastMouseDownElementForDb = null;
                            CreateActionAndSend(src, typeof(DoubleClick), "dblclick");                            
                        }
                        break;
                    // Enter (13) and Tab (9) are recorded at keydown and are not paired with a
                    // keyup. Clearing the keydown element means the following keyup makes no
                    // SetText.
                    case "keydown":
                        if (((IDOMKeyboardEvent)e).keyCode == 13) //enter key
                        {
                            CreateActionAndSend(src, typeof(EnterPressed), "keyup");
                            _lastKeyDownElement = null;
                        }
                        else if (((IDOMKeyboardEvent)e).keyCode == 9)
                        {
                            CreateActionAndSend(src, typeof(TabPressed), "keyup");
                            _lastKeyDownElement = null;
                        }
                        else
                        {
                            _lastKeyDownElement = src;
                            if (_lastKeyDownElement is IHTMLSelectElement)
                            {
                                _lastSelectElement = _lastKeyDownElement as IHTMLSelectElement;
                            }
                        }                        
                        break;
                    // A keyup records only when its element matches the last keydown. For example,
                    // typing "a" in a text box gives keydown then keyup on the same input, which
                    // produces one SetText carrying the box's current value.
                    case "keyup":
                        bool isEqual;
                        if (_lastKeyDownElement == null)
                        {
                            isEqual = false;
                        }
                        else
                        {
                            isEqual = (_lastKeyDownElement == src);
                        }
                        if (isEqual)
                        {
                            _lastKeyUpElement = src;
                            // Every input other than a checkbox, including buttons and radios,
                            // gets a SetText here. CreateTextChangeAction sets no value for input
                            // types outside its text-like list.
                            if (src is IHTMLInputElement)
                            {
                                IHTMLInputElement input = src as IHTMLInputElement;
                                if (input != null && input.type != null && "checkbox".Equals(input.type.ToLower()))
                                {
                                    CreateActionAndSend(src, typeof(Check), "keyup");                                                                 
                                }
                                else
                                {
                                    CreateActionAndSend(src, typeof(SetText), "keyup");
                                }
                            }
                            else if (src is IHTMLTextAreaElement
                                || SetText.IsContentEditable(src))
                            {
                                CreateActionAndSend(src, typeof(SetText), "keyup");
                            }                                                            
                            // Both are cleared so the next keystroke starts a new pair.
                            _lastKeyDownElement = null;
                            _lastKeyPressElement = null;
                        }                                                
                        break;
                    // Only a change from the remembered select counts. Selects marked by the Win32
                    // hook are skipped, because the hook flush records their clicks.
                    case "change":
                        if (_lastSelectElement == src)
                        {
                            _lastSelectElement = null;
                            if (!IsHandledByWin32Hook(src))
                            {
                                CreateActionAndSend(src, typeof(Select), "change");
                                
                            }
                        }
                        break;

                    // A value change counts as typing only when the changed element is the focused
                    // one and is also the last keypress, mouse press or matched keyup element, so
                    // changes to other fields are ignored. Only textareas and the text-like input
                    // types (text, password, email, number, search, tel, url) record SetText.
                    case "input":
                        var sdocument = src.document as IHTMLDocument2;
                        // Falls back to the document's active element when no focus event has been
                        // seen by this instance.
                        IHTMLElement lastFocusElement = (_lastFocusElement != null) ? _lastFocusElement : sdocument.activeElement;
                        ComUtil.SafeReleaseComObject(sdocument);

                        if (lastFocusElement != null && 
                            lastFocusElement == src 
                            && (lastFocusElement == _lastKeyPressElement
                            || lastFocusElement == _lastMouseFocusElement
                            || lastFocusElement == _lastKeyUpElement))
                        {
                            if (src is IHTMLTextAreaElement)
                            {
                                CreateActionAndSend(src, typeof(SetText), "propertychange");
                            }
                            if (src is IHTMLInputElement)
                            {
                                IHTMLInputElement input = src as IHTMLInputElement;
                                // "text" and "password" are compared exactly as reported, while
                                // the other type names are lowered before comparison.
                                if (input != null && input.type != null
                                    && ("text".Equals(input.type) || "password".Equals(input.type) || "email".Equals(input.type.ToLower())
                                         || "number".Equals(input.type.ToLower()) || "search".Equals(input.type.ToLower())
                                         || "tel".Equals(input.type.ToLower()) || "url".Equals(input.type.ToLower())))
                                {
                                    CreateActionAndSend(src, typeof(SetText), "propertychange");
                                }
                            }
                            // After this, the next value change needs a new keypress, mouse press
                            // or keyup on the field before it records again.
                            _lastKeyPressElement = null;
                        }
                        break;
                        
                    case "focus":
                        _lastFocusElement = src;
                        break;
                    case "contextmenu":
                        break;
                    // Enter clears the keypress element instead of setting it, so Enter never
                    // marks a field as typed into; its action comes from keydown.
                    case "keypress":
                        if (((IDOMKeyboardEvent) e).keyCode == 13)
                        {
                            _lastKeyPressElement = null;
                            break;
                        }
                        _lastKeyPressElement = src;
                        break;
                    case "submit":
                        break;
                    case "dragstart":
                        _lastDragStartElement = src;
                        break;
                    // A DragTo is recorded only when a dragstart was seen and the drop element
                    // differs from it. different1 is true when the two match, so a drop onto the
                    // dragged element itself records nothing.
                    case "drop":
                        bool different1;
                        if (_lastDragStartElement == null)
                        {
                            different1 = true;
                        }
                        else
                        {
                            different1 = (_lastDragStartElement == src);
                        }
                        if (!different1)
                        {
                            CreateDragToAction(_lastDragStartElement, src);
                            _lastDragStartElement = null;
                        }
                        break;
                    default:
                        break;
                }

                // Stored after every event, whichever branch ran, for the repeat check in
                // ShouldIgnoreDOMAction.
                _lastEventElement = src;
                _lastEventType = type;
            }
        }

        /// <summary>
        /// Handles legacy IHTMLEventObj events, where the left button is reported as 1. It follows
        /// the same pairing rules as OnRawEvent2, but watches propertychange instead of input, and
        /// propertychange can also complete a select.
        /// </summary>
        public void OnRawEvent(IHTMLEventObj e)
        {
            IHTMLElement src = e.srcElement;
            string type = e.type;
            IHTMLEventObj2 e2 = e as IHTMLEventObj2;
            int button = e.button;
            // For documents in mode 11 or higher this method only releases the source element and
            // records nothing.
            if (HTMLUtil.GetDocumentMode(src) >= 11)
            {
                ComUtil.SafeReleaseComObject(src);
            }
            else
            {
                if (_lastEvent != null) _logger.Debug("isBubbleEvent :" + _lastEvent.Equals(e) + "---_lastEvent type:" + _lastEvent.type + "----e:" + e.type);
                // Same lock, HTTP update, custom-script checks and early returns as in
                // OnRawEvent2. Here the source element is released before every early return.
                lock (this)
                {
                    if (RecorderModeType.HttpRequest == ActionRecorder.RecorderMode)
                    {
                        if (String.Compare("mouseover", type) != 0 && String.Compare("mouseout", type) != 0
                            && String.Compare("propertychange", type) != 0 && String.Compare("change", type) != 0)
                        {
                            UpdateWebHTTPAction(src, type);
                        }
                    }

                    if (HandledByCustomScript(src, e))
                    {
                        // release resource must be done before any return
                        ComUtil.SafeReleaseComObject(src);
                        if (e.type == "mouseup")
                        {
                            LastMouseActions = null;
                        }                        
                        return;
                    }

                    if (IsEventShouldHandleByCustomer(e))
                    {
                        bool ret = ShouldHandleByCustomScript(src, e);
                        if (ret)
                        {
                            // release resource must be done before any return
                            ComUtil.SafeReleaseComObject(src);
                            if (e.type == "mouseup")
                            {
                                LastMouseActions = null;
                            }                            
                            return;
                        }
                    }
                    switch (type)
                    {
                        case "mousedown":
                            _lastMouseFocusElement = src; //GALDELIX 7264 assign the focus to this element for the input mechanism.
                            // Legacy left button is 1; right and middle presses only update the
                            // focus element above.
                            if (button == 1)
                            {
                                _lastMouseDownElementForDb = src;
                                if (!IsHandledByWin32Hook(src))
                                {
                                    _lastMouseDownElement = src;
                                    if (_lastMouseActions == null)
                                    {
                                        _lastMouseActions = CreateMouseAction(_lastMouseDownElement);
                                    }
                                    
                                }
                            }
                            break;
                        case "mouseup":
                            if (button == 1)
                            {
                                if (_lastMouseDownElement is IHTMLSelectElement)
                                {
                                    _lastSelectElement = _lastMouseDownElement as IHTMLSelectElement;
                                }
                                else 
                                {
                                    if (_lastMouseActions != null)
                                    {
                                        _lastMouseActions = null;
                                        _lastMouseClickedElement = _lastMouseDownElement;
                                        _lastMouseDownElement = null;
                                        List<DOMAction> actions = CreateMouseAction(_lastMouseClickedElement);
                                        if (actions != null)
                                        {
                                            foreach (DOMAction action in actions)
                                            {
                                                SendAction(action);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case "dblclick":
                            bool different;
                            if (_lastMouseDownElementForDb == null)
                            {
                                different = true;
                            }
                            else
                            {
                                different = (_lastMouseDownElementForDb != src);
                            }
                            if (!different)
                            {
                                _lastMouseDownElementForDb = null;
                                CreateActionAndSend(src, typeof(DoubleClick), "dblclick");                                
                            }
                            break;
                        case "keydown":
                            if (e.keyCode == 13) //enter key
                            {
                                CreateActionAndSend(src, typeof(EnterPressed), "keyup");
                                _lastKeyDownElement = null;
                            }
                            else if (e.keyCode == 9)
                            {
                                CreateActionAndSend(src, typeof(TabPressed), "keyup");
                                _lastKeyDownElement = null;
                            }
                            else
                            {
                                _lastKeyDownElement = src;
                                if (_lastKeyDownElement is IHTMLSelectElement)
                                {
                                    _lastSelectElement = _lastKeyDownElement as IHTMLSelectElement;
                                }
                            }                            
                            break;
                        case "keyup":
                            bool isEqual;
                            if (_lastKeyDownElement == null)
                            {
                                isEqual = false;
                            }
                            else
                            {
                                isEqual = (_lastKeyDownElement == src);
                            }
                            if (isEqual)
                            {
                                if (src is IHTMLInputElement)
                                {
                                    IHTMLInputElement input = src as IHTMLInputElement;
                                    if (input != null && input.type != null && "checkbox".Equals(input.type.ToLower()))
                                    {                                        
                                        CreateActionAndSend(src, typeof(Check), "keyup");
                                    }
                                    else
                                    {                                        
                                        CreateActionAndSend(src, typeof(SetText), "keyup");
                                    }
                                }
                                else if (src is IHTMLTextAreaElement
                                    || SetText.IsContentEditable(src))
                                {                                    
                                    CreateActionAndSend(src, typeof(SetText), "keyup");
                                }                                
                                _lastKeyDownElement = null;
                                _lastKeyPressElement = null;
                            }
                            break;
                        case "change":
                            if (_lastSelectElement == src)
                            {
                                _lastSelectElement = null;
                                if (!IsHandledByWin32Hook(src))
                                {
                                    CreateActionAndSend(src, typeof(Select), "change");                                
                                }
                            }
                            break;
                        // A propertychange on the remembered select is checked first, so it
                        // records a Select before any text rule is tried. Otherwise only a change
                        // of the "value" property on a focused, typed-into textarea or text-like
                        // input records SetText; other property changes, such as style or class,
                        // are ignored.
                        case "propertychange":
                            // GALDELIX 7264 reorder to hit the select action first.
                            if (_lastSelectElement == src)
                            {
                                _lastSelectElement = null;
                                if (!IsHandledByWin32Hook(src))
                                {
                                    CreateActionAndSend(src, typeof(Select), "propertychange");
                                }
                            }
                            else
                            {
                                // Same focus fallback to the document's active element as the
                                // input case in OnRawEvent2.
                                var sdocument = src.document as IHTMLDocument2;
                                IHTMLElement lastFocusElement = (_lastFocusElement != null) ? _lastFocusElement : sdocument.activeElement;
                                ComUtil.SafeReleaseComObject(sdocument);
                                if (lastFocusElement != null && 
                                    lastFocusElement == src 
                                    && (lastFocusElement == _lastKeyPressElement
                                    || lastFocusElement == _lastMouseFocusElement
                                    || lastFocusElement == _lastKeyUpElement))
                                {
                                    if (src is IHTMLTextAreaElement)
                                    {
                                        if ("value".Equals(e2.propertyName))
                                        {
                                            CreateActionAndSend(src, typeof(SetText), "propertychange");
                                        }
                                    }
                                    if (src is IHTMLInputElement)
                                    {
                                        IHTMLInputElement input = src as IHTMLInputElement;
                                        if (input != null && input.type != null
                                            && ("text".Equals(input.type) || "password".Equals(input.type) || "email".Equals(input.type.ToLower())
                                                 || "number".Equals(input.type.ToLower()) || "search".Equals(input.type.ToLower())
                                                 || "tel".Equals(input.type.ToLower()) || "url".Equals(input.type.ToLower())))
                                        {
                                            if ("value".Equals(e2.propertyName))
                                            {
                                                CreateActionAndSend(src, typeof(SetText), "propertychange");
                                            }
                                        }
                                    }
                                    _lastKeyPressElement = null;
                                }
                            }
                            break;
                        case "focus":
                            _lastFocusElement = src;
                            break;
                            
                        case "keypress":
                            if (e.keyCode == 13)
                            {
                                _lastKeyPressElement = null;
                                break;
                            }
                            _lastKeyPressElement = src;
                            break;
                        case "submit":
                            break;
                        case "dragstart":
                            _lastDragStartElement = src;
                            break;
                        case "drop":
                            bool different1;
                            if (_lastDragStartElement == null)
                            {
                                different1 = true;
                            }
                            else
                            {
                                different1 = (_lastDragStartElement == src);
                            }
                            if (!different1)
                            {
                                CreateDragToAction(_lastDragStartElement, src);
                                _lastDragStartElement = null;
                            }
                            break;
                        default:
                            break;
                    }
                    _lastEventElement = src;
                    _lastEventType = type;
                }
            }
        }
        /* <GALDELIX EOne Start>
         */
        private bool ShouldHandleByCustomScript(IHTMLElement src, object e)
        {

            // Runs only when the ADF module is loaded. The page function isADFComponentRecorded
            // receives the element and the event. When the document's designMode is "on", the
            // function is called in the parent window's document instead. A result whose text is
            // not "true" or "false", in any case, makes Boolean.Parse throw, which is logged and
            // treated as false.
            if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.adf"))
            {
                object[] parameters = new List<object>() { src, e }.ToArray();
                bool ret = false;
                try
                {
                    object oResult = null;
                    if (_document.designMode.ToLower().Equals("on"))
                    {
                        IHTMLWindow2 window = _document.parentWindow;
                        IHTMLWindow2 parentWindow = window.parent;
                        if (parentWindow != null)
                        {
                            IHTMLDocument2 parentDocument = parentWindow.document;
                            oResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(parentDocument, "isADFComponentRecorded", parameters);
                            ComUtil.SafeReleaseComObject(parentDocument);
                        }
                        ComUtil.SafeReleaseComObject(parentWindow);
                        ComUtil.SafeReleaseComObject(window);
                    }
                    else
                    {
                        oResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(_document, "isADFComponentRecorded", parameters);
                    }
                    _logger.Debug("ShouldHandleByCustomScript:" + oResult);
                    if (oResult != null)
                    {
                        ret = Boolean.Parse(oResult.ToString());
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error execute isADFComponentRecorded method.", ex);
                }
                finally
                {
                    // The finally block stores the answer, true or false, even when the script
                    // call failed.
                    _isHandledByCustomer = ret;
                    
                }

                return ret;
            }
            return false;
        }
        /// <summary>
        /// Asks the EnterpriseOne adapter whether it handles this element for the action type,
        /// passing the type's short name such as "SetText" or "Select". Returns false when the
        /// module is absent or the call throws.
        /// </summary>
        private bool SupportedByEOne(IHTMLElement src, Type actionType)
        {
            bool result = false;
            try
            {
                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.enterpriseOne"))
                {
                    IHTMLDocument2 doc = src.document as IHTMLDocument2;
                    result = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(doc, "OATSEOneAdapter_SupportedByEOne", new object[] { src, actionType.Name });

                    ComUtil.SafeReleaseComObject(doc);
                }
            }
            catch (Exception e)
            {
                _logger.Debug("SupportedByEOne", e);
            }
            return result;
        }
        /* </GALDELIX EOne End>
         */
        public bool SupportedByCustomScript(IHTMLElement src, Type actionType)
        {
            // Only EnterpriseOne is consulted. A true answer makes CreateActionAndSend,
            // CreateActions and the click builders drop the built-in action.
            return SupportedByEOne(src, actionType);           
        }
        /// <summary>
        /// Asks the ADF page function isDOMActionIgnored whether the element and event type should
        /// produce no action. It is always false without the ADF module. A repeat of the same
        /// element and type returns the stored previous answer without a script call, and parse or
        /// call failures are logged and give false.
        /// </summary>
        private bool ShouldIgnoreDOMAction(IHTMLElement src,string eventType)
        {
            object[] parameters = new List<object>() { src, eventType }.ToArray();
            bool ret=false;
            if (!GlobalJS.hasModule("oracle.galdelix.scripting.modules.adf"))
            {
                return false;
            }
            try
            {
                //For processing repeated events
                if (src == _lastEventElement && eventType.Equals(_lastEventType))
                {
                    return _isShouldIgnored;
                }
                object oResult = null;
                // Same redirection to the parent window's document as in
                // ShouldHandleByCustomScript when the document is in design mode.
                if (_document.designMode.ToLower().Equals("on"))
                {
                    IHTMLWindow2 window = _document.parentWindow;
                    IHTMLWindow2 parentWindow = window.parent;
                    if (parentWindow != null)
                    {
                        IHTMLDocument2 parentDocument = parentWindow.document;
                        oResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(parentDocument, "isDOMActionIgnored", parameters);
                        ComUtil.SafeReleaseComObject(parentDocument);
                    }
                    ComUtil.SafeReleaseComObject(parentWindow);
                    ComUtil.SafeReleaseComObject(window);
                }
                else
                {
                    oResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(_document, "isDOMActionIgnored", parameters);
                }
                if(oResult!=null){
                    ret = Boolean.Parse(oResult.ToString());
                }
                return ret;
            }
            catch(Exception ex){
                _logger.Debug("Error execute isDOMActionIgnored method.",ex);
            }
            finally
            {
                _isShouldIgnored = ret;
            }
            _logger.Debug("ShouldIgnoreDOMAction:"+ret);
           
            return ret;
        }
        /// <summary>
        /// Only the pairing of a file input with SetText is refused; Click and other types on the
        /// same input are still built. A null input type throws inside the try, which is logged and
        /// lets the action through.
        /// </summary>
        private bool ShouldNotCreateAction(IHTMLElement src, Type actionType)
        {
            //if you change src.value change for file selection dialog , source will be  modified.
            //The action should not be recored.
            try
            {
                if (src is IHTMLInputElement)
                {
                    IHTMLInputElement input = src as IHTMLInputElement;
                    if ("file".Equals(input.type.ToLower()))
                    {
                        if (actionType.Equals(typeof(SetText)))
                        {
                            return true;
                        }
                    }


                }
            }
            catch(Exception ex)
            {
                _logger.Debug("ShouldNotCreateAction Error:",ex);
            }
            
            return false;
        }
        /// <summary>
        /// True only when the element carries the hook attribute with a value whose text equals
        /// "true" ignoring case. A null element, a missing attribute (null or DBNull) or a COM
        /// failure gives false.
        /// </summary>
        public bool IsHandledByWin32Hook(IHTMLElement el)
        {
            if (el != null)
            {
                try
                {
                    var oValue=el.getAttribute(Oracle_Openscript_WebDOM_HandleByWin32Hook, 0);

                    return oValue != null  
                        && !(oValue is System.DBNull) 
                        && string.Compare(oValue.ToString(), "true", true) == 0;
                }
                catch(Exception e)
                {
                    _logger.Debug("IsHandledByWin32Hook:"+e);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an empty list, never null, when EnterpriseOne or an extension claims the action
        /// or a file input refuses SetText. Otherwise the list holds one action from CreateAction,
        /// which the Select, SetText or Check helper then fills in for its type.
        /// </summary>
        private List<DOMAction> CreateActions(IHTMLElement src, Type actionType)
        {
            List<DOMAction> retns = new List<DOMAction>();           

            /* <GALDELIX EOne Start>
            *  For EOne kinds of components, the original DOM Event should be ignored. 
            */
            if (SupportedByCustomScript(src, actionType))
            {
                return retns;
            }
            /* </GALDELIX EOne End>
             */
            //Fire customize action creator event
            if (ExtensionManager.OnBeforeCreateAction(OpenScriptToolBar.WebDOM_GUID, null, src, actionType))
                return retns;

            DOMAction action=null;
            if (!ShouldNotCreateAction(src, actionType))
            {
                action = CreateAction(src, actionType);
                retns.Add(action);
            }
            // The helpers take the action by ref and write it back to the local variable only. The
            // list keeps the original reference, which is the same object they changed.
            if (retns.Count > 0)
            {
                for (int i = 0; i < retns.Count; i++)
                {
                    DOMAction at = retns[i];
                    if (at is Select)
                        CreateSelectAction(src, ref at);
                    else if (at is SetText)
                        CreateTextChangeAction(src, ref at);
                    else if (action is Check)
                        CreateCheckAction(src, ref at);
                }                
            }                
            return retns;
        }
        /// <summary>
        /// Three checks run before building: an ADF ignore for the given event type, EnterpriseOne
        /// support, and an ADF ignore for "contextmenu". Any true answer drops the action. The type
        /// argument only feeds the first check, for example "keyup" for typing and "change" for
        /// selects.
        /// </summary>
        private void CreateActionAndSend(IHTMLElement src, Type actionType, string type)
        {            
            if (ShouldRecordBaseAction(src, type))
            {
                return;
            }
            if (SupportedByCustomScript(src, actionType)) 
            {
                return;
            }
            if(ShouldIgnoreDOMAction(src,"contextmenu"))
            {                
                return;
            }
            List<DOMAction> actions = CreateActions(src, actionType);
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    SendAction(action);
                }
            }                
            
        }
        /// <summary>
        /// Builds an action of the given type whose Src is the root element and whose OriginalSrc
        /// is the element itself; the path and tree come from the element. A null identification
        /// name returns null.
        /// </summary>
        private DOMAction CreateCustomAction(IHTMLElement src, String identificationName, Type actionType, IHTMLElement root)
        {
            if (identificationName == null)
                return null;
            var action = Activator.CreateInstance(actionType) as DOMAction;
            action.Src = root;
            action.OriginalSrc = src;
            action.IdentificationName = identificationName;
            action.Path = DOMPathCreator.GenerateDomPath(src, false);
            action.RootNode = TreeUtil.BuildTree(src);
            return action;
        }
        /// <summary>
        /// In HTTP request mode a custom action only updates the last HTTP web action, with a
        /// leading "Custom_" removed, so "Custom_click" becomes "click". Otherwise the module id
        /// selects the EnterpriseOne or JET builder, and any other id records nothing.
        /// </summary>
        public void CreateCustomAction(String ModuleId, IHTMLElement src, IHTMLElement orginalSrc, String componentType, String actionType, object[] parameterArray,List<NameValuePair> actionAttributes,List<NameValuePair> objectAttributes)
        {
            if (RecorderModeType.HttpRequest == ActionRecorder.RecorderMode)
            {
                if (actionType.StartsWith("Custom_"))
                {
                    actionType = actionType.Substring("Custom_".Length);
                }
                UpdateWebHTTPAction(orginalSrc, actionType);
            }
            else
            {
                switch (ModuleId)
                {
                    case "oracle.galdelix.scripting.modules.enterpriseOne":
                        CreateEOneAction(src, orginalSrc, componentType, actionType, parameterArray, actionAttributes, objectAttributes);
                        break;
                    case "oracle.galdelix.scripting.modules.jet":
                        CreateJETAction(src, orginalSrc, componentType, actionType, parameterArray, actionAttributes, objectAttributes);
                        break;
                }
            }
        }
        //E-ONE customer create action
        public void CreateEOneAction(IHTMLElement src, IHTMLElement orginalSrc, String componentType, String actionType, object[] parameterArray, List<NameValuePair> actionAttributes, List<NameValuePair> objectAttributes)
        {
            // The action name is "Custom_EOne_" followed by the action type. Path and element tree
            // come from the original element, not from src. Each attribute list is unescaped and
            // added as a single entry.
            var action = new DOMAction();
            var doc = _document as IHTMLDocument3;
            action.Name = "Custom_EOne_" + actionType;
            action.Src = src;
            action.OriginalSrc = orginalSrc;
            action.IdentificationName = componentType;
            action.Path = DOMPathCreator.GenerateDomPath(orginalSrc, false);
            action.RootNode = TreeUtil.BuildTree(orginalSrc);

            action.CustomActionAttributes.Add(StringUtil.Unescape(actionAttributes));
            action.CustomObjectAttributes.Add(StringUtil.Unescape(objectAttributes));
            SendAction(action);
        }//JET  customer create action
        /// <summary>
        /// Unlike the EnterpriseOne builder, the name prefix is "Custom_oj", path and tree come
        /// from src with the component type passed to the tree builder, and the parameter array is
        /// unescaped into the action's attributes.
        /// </summary>
        public void CreateJETAction(IHTMLElement src, IHTMLElement orginalSrc, String componentType, String actionType, object[] parameterArray, List<NameValuePair> actionAttributes, List<NameValuePair> objectAttributes)
        {
            var action = new DOMAction();
            var doc = _document as IHTMLDocument3;
            action.Name = "Custom_oj" + actionType;
            action.Src = src;
            action.OriginalSrc = orginalSrc;
            action.IdentificationName = componentType;
            action.Path = DOMPathCreator.GenerateDomPath(src, false);
            action.RootNode = TreeUtil.BuildTree(src, componentType);

            action.CustomActionAttributes.Add(StringUtil.Unescape(actionAttributes));
            action.CustomObjectAttributes.Add(StringUtil.Unescape(objectAttributes));
            action.Attributes.AddRange(StringUtil.Unescape(parameterArray));
            SendAction(action);
        }
        /// <summary>
        /// Src is looked up by cleintID in _document, so it is null when no element has that id.
        /// OriginalSrc, path and tree use the element passed in. Any failure is logged as an error,
        /// and then nothing is sent.
        /// </summary>
        public void CreateCustomAction(IHTMLElement src, String actionType, object[] parameters, String cleintID,String componentType,String absoluteLocator)
        {
            try
            {
                if (RecorderModeType.HttpRequest == ActionRecorder.RecorderMode)
                {
                    if (actionType.StartsWith("Custom_"))
                    {
                        actionType = actionType.Substring("Custom_".Length);
                    }
                    UpdateWebHTTPAction(src, actionType);
                    return;
                }
                var action = new DOMAction();
                var doc = _document as IHTMLDocument3;

                var idSrc = doc.getElementById(cleintID);
                action.Name = actionType;
                action.Src = idSrc;
                action.OriginalSrc = src;
                action.IdentificationName = componentType;
                action.Path = DOMPathCreator.GenerateDomPath(src, false);
                action.RootNode = TreeUtil.BuildTree(src);
                action.AbsoluteLocator = absoluteLocator;

                // Each parameter is unescaped by the page function ADFUnescapeString in the source
                // element's document. A null parameter becomes an empty string, so positions in
                // Attributes still match the parameter array.
                if (parameters != null)
                {
                    foreach (var o in parameters)
                    {
                        if (o != null)
                        {
                            _logger.Debug("parameter before unescape:" + o);
                            string str = JavaScriptExecutionUtil.ExecJavaScriptFunction(src.document as IHTMLDocument2, "ADFUnescapeString", new object[] { o.ToString() });
                            _logger.Debug("parameter After unescape:" + str);
                            action.Attributes.Add(str);
                        }
                        else
                        {
                            _logger.Debug("parameter is null.");
                            action.Attributes.Add("");
                        }
                    }
                       
                }
                _logger.Debug("action After unescape:"+action);
                SendAction(action);
            }
            catch(Exception e)
            {
                _logger.Error("Create action failed.", e);
            }
        }
        /// <summary>
        /// The action type needs a public parameterless constructor, since Activator creates it.
        /// Only Src and Path are set; callers add type-specific values.
        /// </summary>
        private DOMAction CreateAction(IHTMLElement src, Type actionType)
        {
            var action = Activator.CreateInstance(actionType) as DOMAction;
            action.Src = src;
            action.Path = DOMPathCreator.GenerateDomPath(src, false);
            return action;
        }
        /// <summary>
        /// Value comes from the element: a text-like input gives its value, a textarea its value,
        /// and a content-editable element its innerHTML with OpenScript attributes removed. Other
        /// inputs, and an input with a null type, leave Value unset.
        /// </summary>
        private void CreateTextChangeAction(IHTMLElement element, ref DOMAction action)
        {
            SetText a = action as SetText;
            if(element is IHTMLInputElement) 
            {
                IHTMLInputElement input = element as IHTMLInputElement;
                if (input.type == null)
                    return;
                if ("text".Equals(input.type) || "password".Equals(input.type) || "email".Equals(input.type.ToLower()) 
                     || "number".Equals(input.type.ToLower())
                     || "search".Equals(input.type.ToLower())
                     || "tel".Equals(input.type.ToLower())
                     || "url".Equals(input.type.ToLower()))
                {
                    a.Value = input.value;
                }
            }
            else if (element is IHTMLTextAreaElement)
            {
                IHTMLTextAreaElement a1 = element as IHTMLTextAreaElement;
                a.Value = a1.value;
            }
            else if (SetText.IsContentEditable(element))
            {
                a.Value = DOMPathNode.RemoveOpenScriptAttributes(element.innerHTML);
            }
            action = a;
        }
        /// <summary>
        /// Stores the opposite of the current checked state. The action is built at mousedown,
        /// mouseup or keyup, before the click toggles the box, so the recorded value is the state
        /// after the click: an unchecked box records true.
        /// </summary>
        private void CreateCheckAction(IHTMLElement element, ref DOMAction action)
        {
            Check a = action as Check;
            if (element is IHTMLInputElement)
            {
                IHTMLInputElement input = element as IHTMLInputElement;
                if ("checkbox".Equals(input.type.ToLower()))
                {
                    a.Value = !input.@checked;
                }
            }
            action = a;
        }
        /// <summary>
        /// Public entry for callers outside the DOM handlers. It passes the same ignore and
        /// custom-script checks as a keyup.
        /// </summary>
        public void CreateSetTextActionAndSend(IHTMLElement element)
        {
            CreateActionAndSend(element, typeof(SetText), "keyup");
        }
        /// <summary>
        /// Records a single option chosen by index rather than by reading selected flags. It checks
        /// ADF ignore rules, EnterpriseOne, the ADF custom-script check with a synthetic event
        /// whose propertyName is "onchange", and extensions, stopping at the first that claims the
        /// action.
        /// </summary>
        public void CreateSelectOneActionAndSend(IHTMLElement element, int selectedIndex)
        {
            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
            if (ShouldIgnoreDOMAction(element, "click")||ShouldIgnoreDOMAction(element, "mouseup") || ShouldIgnoreDOMAction(element, "mouseup"))
            {
                return;
            }
            if (SupportedByCustomScript(element, typeof(Select)))
            {
                return;
            }

            var document = element.document as IHTMLDocument4;
            object temp = null;
            // Passing null as the template gives an empty event object, on which only propertyName
            // is then set.
            var eventObj = document.CreateEventObject(ref temp) as IHTMLEventObj2;
            eventObj.propertyName = "onchange";
            if (ShouldHandleByCustomScript(element, eventObj as IHTMLEventObj))
            {
                return;
            }
            //Fire customize action creator event
            bool ret=ExtensionManager.OnBeforeCreateAction(OpenScriptToolBar.WebDOM_GUID, null, element, typeof(Select));
            if (ret)
            {
                _logger.Debug("CreateSelectOneActionAndSend supported by Extension");
                return;
            }
            // The root tree node holds the select's relevant attributes and gets one child with
            // optionIndex, optionText and optionValue for the matching option. For example,
            // selectedIndex 2 on options A, B, C adds a child and a SelectOption for C. If no
            // option has that index, the action is still sent with no options.
            TreeNode root = new TreeNode();
            root.Attributes = DOMPathNode.GetRelevantAttributes(element);
            DOMAction action = CreateAction(element, typeof(Select));
            Select select = action as Select;
            for (int i = 0; i < selectElement.length; i++)
            {
                IHTMLOptionElement option = selectElement.item(i, 0) as IHTMLOptionElement;
                if (option == null)
                    continue;
                if (option.index == selectedIndex)
                {
                    TreeNode child = new TreeNode();
                    child.Attributes = new Dictionary<string, string>();
                    child.Attributes.Add("optionIndex", option.index.ToString());
                    child.Attributes.Add("optionText", option.text);
                    child.Attributes.Add("optionValue", option.value);
                    root.AddChild(child);
                    

                    Select.SelectOption o = new Select.SelectOption();
                    o.Index = option.index;
                    o.Text = option.text;
                    o.Value = option.value;
                    select.Options.Add(o);
                    ComUtil.SafeReleaseComObject(option);
                    break;
                }
                ComUtil.SafeReleaseComObject(option);
            }

            select.RootNode = root;
            action = select;
            SendAction(action);
            
        }
        /// <summary>
        /// Adds every selected option in order. For a single select the loop stops at the first
        /// selected option; for a multiple select it scans them all. Example: a single select with
        /// A, B (selected), C yields Options [B] and stops at index 1.
        /// </summary>
        private void CreateSelectAction(IHTMLElement element, ref DOMAction action)
        {
            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
            Select select = action as Select;
            for (int i = 0; i < selectElement.length; i++)
            {
                IHTMLOptionElement option = selectElement.item(i, 0) as IHTMLOptionElement;
                if (option == null)
                    continue;
                Select.SelectOption o = new Select.SelectOption();
                o.Index = option.index;
                o.Text = option.text;
                o.Value = option.value;

                if (option.selected)
                {
                    select.Options.Add(o);
                    if (!(selectElement.multiple))
                    {
                        ComUtil.SafeReleaseComObject(option);
                        break;
                    }
                }
                ComUtil.SafeReleaseComObject(option);
            }
            action = select;
        }
        //For supporting drag action on form customer component
        private void CreateDragToAction(IHTMLElement sourceElement, IHTMLElement targetElement)
        {
            // Built through CreateActions, so EnterpriseOne and extensions can claim the drag, and
            // nothing is sent when the list is empty. Only the first action is used, with the drop
            // element's path as the target.
            List<DOMAction> actions=CreateActions(sourceElement, typeof(DragTo));
            if (actions != null && actions.Count > 0)
            {
                DragTo action =actions[0] as DragTo;
                action.TargetObjectPath = DOMPathCreator.GenerateDomPath(targetElement, false);
                SendAction(action);
            }
        }
        /// <summary>
        /// Records a ShowContextMenu action; type names the event used for the first ADF ignore
        /// check.
        /// </summary>
        public void CreateContextMenuActionAndSend(IHTMLElement src, string type)
        {
            CreateActionAndSend(src, typeof(ShowContextMenu), type);
        }
        /// <summary>
        /// Runs the Siebel Open UI hook first, so any page capture it triggers is recorded before
        /// the action. OnDOMActionCreated is invoked without a null check, so a handler must be
        /// attached before any action is sent.
        /// </summary>
        private void SendAction(DOMAction action)
        {
            OnBeforeSendAction(action);
            OnDOMActionCreated(action);
        }
        /// <summary>
        /// Acts only with the Open UI module loaded and an action source present. When the document
        /// element carries the synced marker and its class does not include "siebui-busy", the
        /// marker is reset to "0" and a custom page is captured with the group title, so one sync
        /// gives one capture.
        /// </summary>
        private void OnBeforeSendAction(DOMAction action)
        {
            if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.openui")
                && action.Src != null)
            {
                var doc = action.Src.document as IHTMLDocument3;
                var be = doc.documentElement;
                var openUISynced = be.getAttribute(SiebelOpenUIExtension.GALDELIX_OPENUI_SYNCED, 0);
                var currentClassName = be.className;
                _logger.Debug("OnBeforeSendAction openUISynced:" + openUISynced + " className" + currentClassName);
                if (openUISynced != null  
                    && openUISynced.ToString().Equals(SiebelOpenUIExtension.GALDELIX_OPENUI_SYNCED)
                    && (currentClassName == null || (currentClassName != null && !currentClassName.Contains("siebui-busy"))))
                {
                    be.setAttribute(SiebelOpenUIExtension.GALDELIX_OPENUI_SYNCED, "0", 0);
                    var title = SiebelOpenUIExtension.GetGroupTitle(doc as IHTMLDocument2);                    
                    _browserActionCollector.CaptureCustomPage(SiebelOpenUIExtension.GALDELIX_OPENUI_SYNCED, title);
                }
                ComUtil.SafeReleaseComObject(be);
                ComUtil.SafeReleaseComObject(doc);
            }
        }
        /// <summary>
        /// mshtml is a COM library that expects an STA thread. When called from another apartment,
        /// the work runs on a new STA thread and the caller waits for it, then returns the captured
        /// list. Null means no element, an extension claim, an ADF or EnterpriseOne claim, or a tag
        /// listed in _unSupportedTags.
        /// </summary>
        public List<DOMAction> CreateClickAction(IntPtr handle, int x, int y)
        {
            List<DOMAction> actions = null;
            Thread t;
            var s = new ThreadStart(() =>
            {
                actions = CreateClickAction(handle, new Point(x, y));
            });
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                t = new Thread(s);
                t.TrySetApartmentState(ApartmentState.STA);
                t.Start();
                t.Join();
            }
            else
            {
                actions = CreateClickAction(handle, new Point(x, y));
            }
            return actions;
        }
        /// <summary>
        /// Acts only on windows of class "Internet Explorer_Server", compared ignoring case. The
        /// element under clickPoint is found in the collector's browser document. Extensions, ADF
        /// ignore rules and EnterpriseOne are asked in turn before CreateActions builds the Click.
        /// Errors are logged and give null.
        /// </summary>
        private List<DOMAction> CreateClickAction(IntPtr rootElementHandle, Point clickPoint)
        {
            _logger.Debug("CreateClickAction entered");
            string windowClass = Win32API.GetWindowClass(rootElementHandle);
            if (String.Compare("Internet Explorer_Server", windowClass, true) == 0)
            {
                try
                {

                    IHTMLElement element = null;
                    var doc = _browserActionCollector.Browser.Document as IHTMLDocument2;
                    // When nothing is found, element stays null, which is logged as an error and
                    // returns null.
                    ComUtil.TryGetElementFromPoint(doc, clickPoint, out element);
                    ComUtil.SafeReleaseComObject(doc);
                    if (element == null)
                    {
                        _logger.Error("Create click action failed");
                        return null;
                    }
                    bool ret = ExtensionManager.OnBeforeCreateAction(
                        OpenScriptToolBar.WebDOM_GUID, null, element, typeof(Click));
                    if (ret)
                    {
                        _logger.Debug(" CreateClickAction return null");
                        return null;
                    }
                    string tagName = element.tagName.ToLower();
                    // object, applet and embed elements are released here and get no Click.
                    if (!_unSupportedTags.ContainsKey(tagName))
                    {
                        if (ShouldIgnoreDOMAction(element, "click"))
                        {
                            ComUtil.SafeReleaseComObject(element);
                            return null;
                        }
                        if (SupportedByCustomScript(element, typeof(Click)))
                        {
                            ComUtil.SafeReleaseComObject(element);
                            return null;
                        }
                        // The element is not released on this path, since the returned actions
                        // keep it as their source.
                        List<DOMAction> actions = CreateActions(element, typeof(Click));
                        _logger.Debug(" CreateClickAction return clickAction");
                        return actions;
                    }
                    ComUtil.SafeReleaseComObject(element);
                }
                catch (Exception e)
                {
                    _logger.Error("Create click action failed:", e);
                }

            }
            _logger.Debug(" CreateClickAction return null");
            return null;
        }

        /// <summary>
        /// Unlike CreateClickAction, the STA thread is started but not joined, so the action is
        /// sent later on that thread and the caller returns at once.
        /// </summary>
        public void CreateMouseClickAction(IntPtr handle, int x, int y)
        {
            object parameters = new object[] { handle, new Point(x, y) };
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Thread t = new Thread(CreateMouseClickAction);
                t.TrySetApartmentState(ApartmentState.STA);
                t.Start(parameters);
            }
            else
            {
                CreateMouseClickAction(parameters);
            }
        }
        /// <summary>
        /// The element is found at the centre of a window, while the offset uses the click point.
        /// For an Internet Explorer_Server window the parent chain is walked: no parent at all, or
        /// reaching an IEFrame or WindowsForms window, records nothing. Reaching another Internet
        /// Explorer_Server stops the walk with rootElementHandle as the window just below it, so
        /// only such nested windows, or windows of other classes, continue.
        /// </summary>
        private void CreateMouseClickAction(object paras)
        {
            if (paras == null)
                return;
            try
            {
                object[] paraArray = paras as object[];
                IntPtr rootElementHandle = (IntPtr)paraArray[0];
                string windowClass = Win32API.GetWindowClass(rootElementHandle);
                Point dbClickPoint = (Point)paraArray[1];
                if (String.Compare("Internet Explorer_Server", windowClass, true) == 0)
                {
                    bool isValid = false;
                    IntPtr parentHandle = Win32API.GetParent(rootElementHandle);
                    if (parentHandle == IntPtr.Zero)
                    {
                        isValid = true;
                    }
                    else
                    {
                        // Each pass moves one window up; the walk ends at a top window, a frame
                        // window of the listed classes, or another Internet Explorer_Server.
                        while (parentHandle != IntPtr.Zero)
                        {
                            string className = Win32API.GetWindowClass(parentHandle);
                            if (String.Compare("IEFrame", className, true) == 0
                                || (className.StartsWith("WindowsForms")))
                            {
                                isValid = true;
                                break;
                            }
                            if (String.Compare("Internet Explorer_Server", className, true) == 0)
                            {
                                break;
                            }
                            rootElementHandle = parentHandle;
                            parentHandle = Win32API.GetParent(rootElementHandle);
                        }
                    }

                    if (isValid)
                    {
                        return;
                    }
                }

                // Nothing is recorded unless mouse click recording is switched on in the global
                // settings.
                if (!GlobalSettings.IsRecordMouseClick)
                {
                    return;
                }

                // Centre of the window reached by the walk, or of the original window when its
                // class was not Internet Explorer_Server.
                Point centerPoint = Win32API.GetWindowCenterPoint(rootElementHandle);

                IHTMLElement element = null;
                var doc = _browserActionCollector.Browser.Document as IHTMLDocument2;
                ComUtil.TryGetElementFromPoint(doc, centerPoint, out element);
                ComUtil.SafeReleaseComObject(doc);
                if (element == null)
                    return;
                // Only object, applet and embed elements that no extension claimed become
                // MouseClick actions. ADF ignore rules for click, mouseup or mousedown, or
                // EnterpriseOne support, can still stop them.
                if (IsSupportedMouseClickElement(element))
                {
                    if (ShouldRecordBaseAction(element, "click") || ShouldRecordBaseAction(element, "mouseup") || ShouldRecordBaseAction(element, "mousedown"))
                    {
                        return;
                    }
                    
                    if (SupportedByCustomScript(element, typeof(MouseClick)))
                    {
                        return;
                    }
                                        
                    // The offset is computed from the original click point, not from the window
                    // centre used for hit testing.
                    List<DOMAction> actions = CreateMouseClickAction(element, dbClickPoint.X, dbClickPoint.Y);
                    SendAction(actions[0]);
                }
                ComUtil.SafeReleaseComObject(element);
            }
            catch (Exception e)
            {
                _logger.Debug("Create click at action failed: " + e.ToString());
            }
        }
        /// <summary>
        /// Holds a single MouseClick whose offsets are the click position relative to the element,
        /// as MouseUtil computes them.
        /// </summary>
        private List<DOMAction> CreateMouseClickAction(IHTMLElement ele, int x, int y)
        {
            List<DOMAction> actions = new List<DOMAction>();
            MouseClick action = new MouseClick(ele);
            action.Path = DOMPathCreator.GenerateDomPath(ele, false);
            Point offsetPoint = MouseUtil.GetOffsetPositionInElement(ele, x, y);
            action.OffsetX = offsetPoint.X;
            action.OffsetY = offsetPoint.Y;
            actions.Add(action);
            return actions;
        }
        /// <summary>
        /// Scroll positions are stored as strings; the arguments come in the order scrollTop, then
        /// scrollLeft.
        /// </summary>
        private List<DOMAction> CreateScrollAction(IHTMLElement ele, int scrollTop, int scrollLeft)
        {
            List<DOMAction> actions = new List<DOMAction>();
            Scroll action = new Scroll(ele);
            action.Path = DOMPathCreator.GenerateDomPath(ele, false);
            action.ScrollLeft = scrollLeft.ToString();
            action.ScrollTop = scrollTop.ToString();
            actions.Add(action);
            return actions;
        }
        /// <summary>
        /// Keeps one HTTP web action per collector. The first event creates it, and later events
        /// reset its type to unknown before classifying again. A submit marks it as a form submit
        /// and moves the source to the enclosing form when one is found. Mouse presses and clicks
        /// move the source to the enclosing link. A path is generated only when the final source is
        /// an anchor or a form.
        /// </summary>
        private void UpdateWebHTTPAction(IHTMLElement src, string eventType)
        {
            try
            {
                //submit--form,checkbox
                //mousedown,mouseup,click--link
                var webAction = _browserActionCollector.LastUserAction;
                if (webAction == null)
                {
                    _browserActionCollector.LastUserAction = new HTTPWebAction(src);
                    webAction = _browserActionCollector.LastUserAction;
                }
                else
                {
                    webAction.ActionType = HTTPWebAction.HTTPWebActionType.UnKnown;
                }
                webAction.EventType = eventType;
                if (String.Compare("submit", eventType) == 0)
                {
                    webAction.ActionType = HTTPWebAction.HTTPWebActionType.FormSubmit;
                    IHTMLElement formElement = HTTPWebAction.getForm(src);
                    if (formElement != null)
                    {
                        src = formElement;
                    }
                }
                else if (String.Compare("mousedown", eventType) == 0
                    || String.Compare("mouseup", eventType) == 0
                    || String.Compare("click", eventType) == 0)
                {
                    IHTMLElement linkElement = HTTPWebAction.getLink(src);
                    if (linkElement != null)
                    {
                        src = linkElement;
                    }
                }
                webAction.Src = src;
                webAction.setLocation();
                if (src is IHTMLAnchorElement || src is IHTMLFormElement)
                {
                    webAction.GenerateHTTPWebPath();
                }
                 
            }
            catch (Exception e)
            {
                _logger.Error("UpdateHTTPWebAction failed: " + e);
            }
        }
        /// <summary>
        /// True only for elements that no extension claimed and whose lower-case tag is object,
        /// applet or embed. Null gives false.
        /// </summary>
        public static bool IsSupportedMouseClickElement(IHTMLElement element)
        {
            if (element != null)
            {
                bool ret = ExtensionManager.OnBeforeCreateAction(
                        OpenScriptToolBar.WebDOM_GUID, null, element, typeof(Click));
                if (!ret)
                {
                    String tagName = element.tagName.ToLower();
                    return _unSupportedTags.ContainsKey(tagName);
                }
            }
            return false;
        }
        /// <summary>
        /// Turns a popup menu click into a ClickContextMenu on the element under the last right
        /// button press. MSAA child ids start at 1, so the item index is one less: the third item,
        /// id 3, gives index 2. Clearing the element afterwards releases it, so only the first menu
        /// click after a right press records.
        /// </summary>
        private void Win32OnPopupMenuClick(IntPtr handle, MSAAObject obj)
        {
            if (LastMouseRightButtonDownElement != null)
            {
                ClickContextMenu action = (ClickContextMenu)CreateAction(LastMouseRightButtonDownElement, typeof(ClickContextMenu));
                action.MenuItem = obj.Name;
                action.MenuItemIndex = obj.GetChildID() - 1;
                SendAction(action);
                LastMouseRightButtonDownElement = null;
            }
        }
        /// <summary>
        /// Maps an MSAA value change back to an HTML element. Only a select that matches the
        /// remembered select records a Select. Clearing the remembered select means a DOM change
        /// arriving later for the same choice records nothing. The element is released in every
        /// case.
        /// </summary>
        private void Win32OnValueChange(MSAAObject obj)
        {
            IHTMLElement element = ComUtil.MSAAToIHTMLElement(obj.GetIAccInterface());
            if (element != null)
            {
                if (element is IHTMLSelectElement)
                {
                    if (_lastSelectElement == element)
                    {
                        _lastSelectElement = null;
                        if (!IsHandledByWin32Hook(element))
                        {
                            CreateActionAndSend(element, typeof(Select), "change");                            
                        }
                    }
                }
            }
            ComUtil.SafeReleaseComObject(element);
        }
        /// <summary>
        /// Returns null when not recording, or when an ADF ignore rule covers click, mouseup or
        /// mousedown. A checkbox gives Check. With mouse click recording on, an object, applet or
        /// embed element gives a MouseClick at the current cursor position. Every other element
        /// gives Click.
        /// </summary>
        private List<DOMAction> CreateMouseAction(IHTMLElement element)
        {
            List<DOMAction> actions = null;
            if (IEManager.IsRecording)
            {

                if (ShouldRecordBaseAction(element,"click")|| ShouldRecordBaseAction(element,"mouseup")|| ShouldRecordBaseAction(element,"mousedown"))
                {
                    return null;
                }
                IHTMLInputElement src = element as IHTMLInputElement;
                if (src != null && src.type != null && "checkbox".Equals(src.type.ToLower()))
                {
                    actions = CreateActions(element, typeof(Check));
                }
                else
                {
                    if (GlobalSettings.IsRecordMouseClick && IsSupportedMouseClickElement(element))
                    {

                        Point point = MouseOp.GetMousePos();
                        actions = CreateMouseClickAction(element, point.X, point.Y);
                    }
                    else
                    {
                        actions = CreateActions(element, typeof(Click));
                    }
                }
            }
            return actions;
        }

        public void Win32OnMouseClick()
        {
            // Waiting 200 ms before flushing means a DOM mouseup handled within that time sends
            // the pending click first and leaves nothing to flush.
            Thread.Sleep(200);
            FlushRecordedActions();
        }

        /// <summary>
        /// Sends every pending click and marks each source with the hook attribute, so DOM
        /// mousedown, change and select handling skip those elements afterwards. A failure to set
        /// the attribute is logged, and the action is still sent.
        /// </summary>
        public void FlushRecordedActions()
        {
            lock (this)
            {
                if (_lastMouseActions != null)
                {
                    foreach (DOMAction action in _lastMouseActions)
                    {
                        //It is some kind of complicated ideas that specifies whether 
                        //the click event should be taken over by WIN32 or not.
                        //It seems that no problem found in recording , however. 
                        //there are severe problems in replaying when we let Win32Hook take over.
                        //For actions like "click link",after this action dreciptor , there will be 
                        //a web navigating action following. The error occurs only when these two action
                        //(click link,and web navigating) are too closed. whick means Win32Hook maybe don't have
                        //sufficient time to trigger this link clicking.

                        //And it still have severe problems now.
                        //SiebelQuery65
                        try
                        {
                            action.Src.setAttribute(Oracle_Openscript_WebDOM_HandleByWin32Hook, "true", 0);
                        }
                        catch (Exception e)
                        {
                            _logger.Debug("Win32OnMouseClick", e);
                        }
                        SendAction(action);
                    }
                    // Cleared inside the lock, so a mouseup arriving after the flush finds null
                    // and does not send the same click again.
                    _lastMouseActions = null;
                }
            }
        }
        /// <summary>
        /// Sends only the pending actions whose source already carries the hook attribute. The rest
        /// are dropped, since the list is cleared either way.
        /// </summary>
        public void FlushRecordedActionsIfHandledByWin32Hook()
        {
            lock (this)
            {
                if (_lastMouseActions != null)
                {
                    foreach (DOMAction action in _lastMouseActions)
                    {
                        //It is some kind of complicated ideas that specifies whether 
                        //the click event should be taken over by WIN32 or not.
                        //It seems that no problem found in recording , however. 
                        //there are severe problems in replaying when we let Win32Hook take over.
                        //For actions like "click link",after this action dreciptor , there will be 
                        //a web navigating action following. The error occurs only when these two action
                        //(click link,and web navigating) are too closed. whick means Win32Hook maybe don't have
                        //sufficient time to trigger this link clicking.

                        //And it still have severe problems now.
                        //SiebelQuery65
                        if (IsHandledByWin32Hook(action.Src))
                        {
                            SendAction(action);
                        }
                    }
                    _lastMouseActions = null;
                }
            }
        }
        ///
        /// E-ONE && JET
        /// 
        public bool HandledByCustomScript(IHTMLElement src, object e)
        {
            // Returns false when global scripting is off. EnterpriseOne is asked first, and JET
            // only if EnterpriseOne declines. An exception from either is logged and counts as not
            // handled.
            try
            {
                if (GlobalJS.IsEnabled)
                {
                    if (HandledByEOneScript(src, e))
                    {
                        return true;
                    }
                    if (HandledByJETScript(src, e))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
            return false;
        }
        /// <summary>
        /// keydown and keyup always count, and propertychange counts only for the "value" property.
        /// Every other type gives false.
        /// </summary>
        public bool IsEOneEvent(IHTMLElement src, IHTMLEventObj e)
        {
            string eventType = e.type;
            IHTMLEventObj2 e2 = e as IHTMLEventObj2;
            switch (eventType)
            {
                case "keydown":
                    return true;
                case "keyup":
                    return true;
                case "propertychange":
                    return "value" == e2.propertyName;
            }
            return false;
        }
        /// <summary>
        /// Keeps its own pairing state and calls the page function OATSEOneAdapter_HandledByEOne
        /// only when a pair completes. The pairs are mouseup after a mousedown, keyup on the
        /// keydown element, change on the remembered select, and a value propertychange on the
        /// focused element. Other events only update state and return false.
        /// </summary>
        public bool HandledByEOneScript(IHTMLElement src, object e)
        {
            bool handled = false;
            try
            {

                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.enterpriseOne"))
                {
                    switch (DOMEventUtil.getEventType(e))
                    {
                        case "mousedown":
                            _lastEOneMouseDownElement = src;
                            if (src is IHTMLSelectElement)
                            {
                                _lastEOneSelectElement = src as IHTMLSelectElement;
                            }
                            break;
                        case "mouseup":
                            if (_lastEOneMouseDownElement != null)
                            {
                                // The mousedown element, not the mouseup source, is passed, so the
                                // adapter judges the element that was pressed.
                                handled = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(_document, "OATSEOneAdapter_HandledByEOne", new object[] { _lastEOneMouseDownElement, e });
                                _lastEOneMouseDownElement = null;
                            }
                            break;
                        case "keydown":
                            _lastEOneKeyDownElement = src;
                            if (src is IHTMLSelectElement)
                            {
                                _lastEOneSelectElement = src as IHTMLSelectElement;
                            }
                            break;
                        case "keyup":
                            if (src == _lastEOneKeyDownElement)
                            {
                                handled = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(_document, "OATSEOneAdapter_HandledByEOne", new object[] { src, e });
                                _lastEOneKeyDownElement = null;
                            }
                            break;
                        case "change":
                            if (src == _lastEOneSelectElement)
                            {
                                handled = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(_document, "OATSEOneAdapter_HandledByEOne", new object[] { src, e });
                                _lastEOneSelectElement = null;
                            }
                            break;
                        case "propertychange":
                            IHTMLEventObj2 e2 = e as IHTMLEventObj2;
                            if ("value" == e2.propertyName)
                            {
                                if (src == _lastEOneFocusElement)
                                {
                                    handled = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(_document, "OATSEOneAdapter_HandledByEOne", new object[] { src, e });
                                    _lastEOneFocusElement = null;
                                }
                            }
                            break;
                        case "focus":
                            _lastEOneFocusElement = src;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("HandledByEOneScript", ex);
            }
            return handled;
        }
        /// <summary>
        /// The JET adapter is asked about every event while the module is loaded, without any
        /// pairing.
        /// </summary>
        public bool HandledByJETScript(IHTMLElement src, object e)
        {
            bool handled = false;
            try
            {
                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
                {
                    handled = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnBool(_document, "OATSJETAdapter_HandledByJET", new object[] { src, e });
                }
            }
            catch (Exception e1)
            {
                _logger.Debug("HandledByJETScript", e1);
            }
            return handled;
        }
        /// <summary>
        /// Decides which events the ADF script is consulted for. For propertychange: a "text" input
        /// whose value changed, or a textarea or body with any property other than the internal
        /// element id attribute. mouseover counts only on elements with an af_menu class, change
        /// only on selects, and DOMAttrModified only for value or title. Any other type counts when
        /// it is one of the listed mouse, key, scroll, contextmenu or input events.
        /// </summary>
        public bool IsEventShouldHandleByCustomer(Object e)
        {
            var ele = DOMEventUtil.getSrcElementOrTarget(e);
            var eventType = DOMEventUtil.getEventType(e);
            if (ele != null && eventType != null)
            {
                if (eventType.Equals("propertychange"))
                {
                    if (ele is IHTMLInputElement)
                    {
                        IHTMLInputElement input = ele as IHTMLInputElement;
                        IHTMLEventObj2 psevt = e as IHTMLEventObj2;
                        if (input.type.Equals("text")
                        && psevt.propertyName.Equals("value"))
                        {
                            ComUtil.SafeReleaseComObject(ele);
                            return true;
                        }
                    }
                    else if (ele is IHTMLTextAreaElement 
                        || ele is IHTMLBodyElement)
                    {
                        IHTMLEventObj2 psevt = e as IHTMLEventObj2;
                        if (!psevt.propertyName.Equals("Oracle_OS_WebDOM_ElementID"))
                        {
                            ComUtil.SafeReleaseComObject(ele);
                            return true;
                        }
                    }
                    ComUtil.SafeReleaseComObject(ele);
                    return false;
                }
                else if (eventType.Equals("mouseover"))
                {
                    if (ele.className != null && ele.className.Contains("af_menu"))
                    {
                        ComUtil.SafeReleaseComObject(ele);
                        return true;
                    }
                }
                else if (eventType.Equals("change"))
                {
                    if (ele is IHTMLSelectElement)
                    {
                        ComUtil.SafeReleaseComObject(ele);
                        return true;
                    }
                }
                else if (eventType.Equals("DOMAttrModified"))
                {
                    var evt = e as IDOMMutationEvent;
                    if (evt.attrName == "value" || evt.attrName == "title")
                    {
                        ComUtil.SafeReleaseComObject(ele);
                        return true;
                    }
                }
                else
                {
                    ComUtil.SafeReleaseComObject(ele);
                    return (eventType.Equals("contextmenu") 
                        || eventType.Equals("scroll") 
                        || eventType.Equals("keyup") 
                        || eventType.Equals("click") 
                        || eventType.Equals("keydown") 
                        || eventType.Equals("mouseup") 
                        || eventType.Equals("mousedown") 
                        || eventType.Equals("mouseover") 
                        || eventType.Equals("dblclick") 
                        || eventType.Equals("input"));
                }
            }
            ComUtil.SafeReleaseComObject(ele);
            return false;
        }
        /// <summary>
        /// True only when the event has the same type and source element as _lastEvent and the type
        /// is click, mouseup, mousedown or mouseover. A key event with a different key code becomes
        /// the new _lastEvent and gives false; every other case gives false.
        /// </summary>
        private bool IsDuplicatedEvent(IHTMLEventObj e)
        {
            if ((_lastEvent == null && e != null)
                || (_lastEvent != null && e != null && (!_lastEvent.type.Equals(e.type) || _lastEvent.srcElement != e.srcElement)))
            {
                return false;
            }
            else if (_lastEvent != null && e != null&& _lastEvent.srcElement == e.srcElement && _lastEvent.type.Equals(e.type))
            {
                string eventType = e.type;
                if (eventType.Equals("click")
                    || eventType.Equals("mouseup")
                    || eventType.Equals("mousedown")
                    || eventType.Equals("mouseover"))
                {
                    return true;
                }
                else if (eventType.Equals("keyup") || eventType.Equals("keydown"))
                {
                    if (e.keyCode != _lastEvent.keyCode)
                    {
                        _lastEvent = e;
                        return false;
                    }
                    else if (e.srcElement is IHTMLInputTextElement)
                    {
                        
                        _logger.Debug("isEqual:" + (e.srcElement as IHTMLInputTextElement).value + "----last value:" + (_lastEvent.srcElement as IHTMLInputTextElement).value);
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// True means the ADF script ignores the action, and callers then build nothing. A null
        /// element is never ignored.
        /// </summary>
        private bool ShouldRecordBaseAction(IHTMLElement src,string type)
        {
            if(src==null)return false;
            return ShouldIgnoreDOMAction(src, type);
        }
        /// <summary>
        /// True when the document's container window handle is non-zero and that window has no
        /// parent window.
        /// </summary>
        private static bool IsCreatedByPopup(IHTMLDocument doc)
        {
            //may return window handle or root handle.
            IntPtr hwnd = ComUtil.GetDocContainerHandle(doc);
            if ((hwnd != IntPtr.Zero)
                && (Win32API.GetParent(hwnd) == IntPtr.Zero))
            {
                return true;
            }
            return false;
        }
    }
}
