/*
 * Watches one browser document for user input and turns it into recorded actions. It marks and
 * hooks each eligible element under the body, receives the events those elements raise, and passes
 * them to a DOMActionCreator or to the action capturer, depending on the recording state.
 * RegisterDocument is the entry point: it gives the document a numeric ID, attaches handlers
 * through attachEvent and, in document mode 11 or later, also through addEventListener, then
 * installs the script helpers once the document is ready. Created actions come back through
 * OnDOMActionCreated and leave as OnDOMActionCollected, while markup changes reported by the
 * dirty-range sink leave as OnDocumentChange. The collector is passed to the JavaScriptUtil
 * registration calls, and its lowercase public methods serve as callbacks for page script; Dispose
 * undoes the registrations in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// AutoDual and ComVisible expose the public members through IDispatch, which lets attachEvent
    /// call OnEvent through DispId 0 and lets the hooks installed by RegisterJS reach the lowercase
    /// methods below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public sealed class DOMActionCollector : IHTMLChangeSink
    {
        /// <summary>
        /// Name of the expando attribute used as a per-element marker: SetEventRegistered writes
        /// "True" or "False" into it, IsEventRegistered reads it back, and ShouldRegisterDoc
        /// searches the body markup for it.
        /// </summary>
        public const string Oracle_OpenScript_WebDOM_ElementID = "Oracle_OS_WebDOM_ElementID";
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DOMActionCollector));
        public static int ClosedWindowIndex = -1;
        /// <summary>
        /// Counter for document IDs, shared by all collectors; RegisterDocument hands out its
        /// current value and then increments it, so the first document numbered gets 0.
        /// </summary>
        private static int _uniqueDocID;

        /// <summary>
        /// Matches the inside of each opening tag that does not carry the marker attribute. The
        /// lookbehind pins the match to just after a '&lt;', (?!/) skips closing tags, and no
        /// character up to '&gt;' may begin the marker name. For example, in &lt;div id="a"&gt; the
        /// match is div id="a"&gt;, while a tag that contains the marker attribute gives no match.
        /// </summary>
        private static Regex _nonRegisteredElement =
            new Regex("(?<=<)(?!/)(?:(?!" + Oracle_OpenScript_WebDOM_ElementID + ")[^>])+>", RegexOptions.Compiled);

        /// <summary>
        /// Tags whose elements never get handlers. ShouldRegisterEvents compares these
        /// case-insensitively with tagName, and ShouldRegisterDoc compares them with the start of
        /// each regex match.
        /// </summary>
        private static string[] _ignoreTags = {"option", "script", "object", "applet", "embed", "noscript"};

        
        /// <summary>
        /// Only ever cleared, together with _container2, in UnregisterChangeSink.
        /// </summary>
        private IHTMLChangeLog changeLog = null;
        private IHTMLDocument2 _document;
        private IntPtr _docHandle;
        private bool _isCreatedByPopup;
        private DOMActionCreator _actionCreator;
        /// <summary>
        /// Non-null only while the dirty-range sink is registered: RegisterChangeSink sets it once
        /// and UnregisterChangeSink clears it, so it also serves as the registered flag.
        /// </summary>
        private IMarkupContainer2 _container2 = null;
        /// <summary>
        /// Cookie returned by RegisterForDirtyRange; it is needed to undo that registration.
        /// </summary>
        private uint m_cookie = 0;
        /// <summary>
        /// Index into IEManager.UIContainers that picks the control whose thread owns the change
        /// sink; it is also given to the DOMActionCreator.
        /// </summary>
        private int _windowIndex = -1;
        private DOMEventListener _domEventListener;

        public DOMActionCollector(int windowIndex, IHTMLDocument2 doc)
        {
            _windowIndex = windowIndex;
            this._document = doc;
            this._docHandle = ComUtil.GetDocContainerHandle(doc);
            // A document whose container window has no parent counts as created by a popup; a zero
            // handle never counts.
            this._isCreatedByPopup = this._docHandle != IntPtr.Zero && Win32API.GetParent(this._docHandle) == IntPtr.Zero;
            this._actionCreator = new DOMActionCreator(windowIndex, doc);
            // Make sure the windowIndex passed to OnDOMActionCreated is correct
            this._actionCreator.OnDOMActionCreated += new DOMActionCreator.DOMActionHandler(OnDOMActionCreated);
            // Target of the addEventListener registrations made in document mode 11 or later. The
            // same instance must be passed to removeEventListener, or those registrations are not
            // removed.
            this._domEventListener = new DOMEventListener(this);
        }

        public IHTMLDocument2 Document
        {
            get { return this._document; }
            // Replacing the document releases the old one only when the new value wraps a
            // different COM object. Assigning the same underlying object again keeps the existing
            // wrapper and change-sink registration. Errors are logged, and the new value is still
            // stored and passed on to the action creator.
            set
            {
                if (this._document != null)
                {
                    try
                    {
                        IntPtr oldPtr = ComUtil.GetWrappedObjectPtr(this._document);
                        IntPtr newPtr = ComUtil.GetWrappedObjectPtr(value);
                        if (oldPtr != newPtr)
                        {
                            // The sink is removed before the old document is released; the removal
                            // runs on the UI container's thread.
                            this.UnregisterChangeSinkInUIThread();
                            // FinalReleaseComObject drops every reference held by this runtime
                            // wrapper, so the old document must not be touched after this point.
                            Marshal.FinalReleaseComObject(this._document);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Document error: " + ex);
                    }
                }
                this._document = value;
                this._actionCreator.Document = value;
            }
        }

        public IntPtr DocHandle
        {
            get { return this._docHandle; }
        }

        public bool IsCreatedByCreatePopup
        {
            get { return this._isCreatedByPopup; }
        }

        public DOMActionCreator ActionCreator
        {
            get { return this._actionCreator; }
        }


        /// <summary>
        /// Registration runs in three stages: number the document if it has no ID, hook every
        /// eligible element in body.all and then the body itself, and finally install the script
        /// helpers or defer them until readystatechange. If one element fails to register, the
        /// method returns early and skips the script stage. An exception thrown in the element
        /// stage is only logged, and the script stage still runs.
        /// </summary>
        public void RegisterDocument()
        {
            if (this._document == null)
                return;

            int uniqueDocID;
            try
            {
                lock (this)
                {
                    uniqueDocID = JavaScriptUtil.GetDocUniqueID(this._document);
                    // An ID below zero means the document has none yet. A document that already
                    // has an ID keeps it, so registering it again does not use up a new number.
                    if (uniqueDocID < 0)
                    {
                        JavaScriptUtil.SetDocUniqueID(this._document, _uniqueDocID++);
                    }
                }

                IHTMLElement bodyElement = this._document.body;
                IHTMLElementCollection bodyElementColl = null;
                if (bodyElement != null)
                {
                    bodyElementColl = bodyElement.all as IHTMLElementCollection;
                }

                if (bodyElement != null && bodyElementColl != null)
                {
                    // When ShouldRegisterDoc says no, no element is touched, but the collection
                    // and the body are still released below.
                    bool shouldReigsterDoc = this.ShouldRegisterDoc(this._document);
                    if (shouldReigsterDoc)
                    {
                        // Each enumerated element wrapper is released on every branch before the
                        // loop moves on.
                        foreach (IHTMLElement2 ele in bodyElementColl as IEnumerable)
                        {
                            if (!this.ShouldRegisterEvents(ele))
                            {
                                ComInterop.ComUtil.SafeReleaseComObject(ele);
                                continue;
                            }

                            // The marker makes repeated RegisterDocument calls act once per
                            // element: an element already marked is skipped instead of being
                            // hooked again.
                            if (this.IsEventRegistered(ele))
                            {
                                ComInterop.ComUtil.SafeReleaseComObject(ele);
                                continue;
                            }

                            if (!this.RegisterEventsOnElement(ele))
                            {
                                ComInterop.ComUtil.SafeReleaseComObject(ele);
                                ComInterop.ComUtil.SafeReleaseComObject(bodyElementColl);
                                ComInterop.ComUtil.SafeReleaseComObject(bodyElement);
                                _logger.Error("Can not register events on document.");
                                return;
                            }
                            else
                            {
                                ComInterop.ComUtil.SafeReleaseComObject(ele);
                            }
                        }

                        // body.all lists the descendants of body but not body itself, so the body
                        // is hooked separately.
                        if (!this.IsEventRegistered(bodyElement as IHTMLElement2))
                        {
                            if (!RegisterEventsOnElement(bodyElement as IHTMLElement2))
                            {
                                _logger.Error("Can not register events on document.");
                                ComInterop.ComUtil.SafeReleaseComObject(bodyElementColl);
                                ComInterop.ComUtil.SafeReleaseComObject(bodyElement);
                                return;
                            }
                        }
                    }
                }
                ComInterop.ComUtil.SafeReleaseComObject(bodyElementColl);
                ComInterop.ComUtil.SafeReleaseComObject(bodyElement);
            }
            catch (COMException ex)
            {
                _logger.Error(ex.Message, ex);
                // Continue even if the registration
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
            }

            try
            {
                // If the document is still loading, this object is attached as its
                // readystatechange handler. OnEvent then passes that event to IsDocumentEvent,
                // which runs RegisterJS once the document reports ready. Only RegisterJS runs on
                // that deferred path; RegisterCustomJs does not.
                if (JavaScriptUtil.IsDocStateReady(this._document))
                {
                    this.RegisterJS();
                    this.RegisterCustomJs();
                }
                else
                {
                    IHTMLDocument3 _doc3 = this._document as IHTMLDocument3;
                    if (_doc3 != null)
                        _doc3.attachEvent("onreadystatechange", this);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Regsiter javascript failed: " + ex.ToString());
            }
        }

        /// <summary>
        /// Passes this collector to each JavaScriptUtil registration so injected script can call
        /// back into its public methods. The calls run in sequence, and the first exception stops
        /// the rest, including the global script load; it is only logged at debug level.
        /// </summary>
        public void RegisterJS()
        {
            try
            {
                JavaScriptUtil.RegisterEvents(this._document, this);
                JavaScriptUtil.RegisterLogFunction(this._document, this);
                JavaScriptUtil.RegisterRecordFunction(this._document, this);
                // Register functions for extension
                JavaScriptUtil.RegisterFlexFunctions(this._document, this);
                JavaScriptUtil.InjectScript(this._document, this);

                // FOD: OPENSCRIPT-3362 fixed by registering the following js function
                JavaScriptUtil.DismissAlertDialog(this._document, this);

                // For loading global scripts
                GlobalJS.LoadScript(this._document);
            }
            catch (Exception e)
            {
                _logger.Debug("RegisterJS Error: ", e);
            }
        }

        /// <summary>
        /// Loads the global script into every frame document found under this document, then
        /// releases those frame documents. An exception skips the remaining frames and is logged at
        /// debug level.
        /// </summary>
        public void RegisterCustomJs()
        {
            try
            {
                //Load global script and template scripts.
                List<IHTMLDocument2> frameDocuments = FrameUtil.GetAllFrameDocuments(this._document);
                for (int i = 0; i < frameDocuments.Count; i++)
                {
                    GlobalJS.LoadScript(frameDocuments[i]);
                }
                foreach (IHTMLDocument2 item in frameDocuments)
                {
                    Marshal.ReleaseComObject(item);
                }

            }
            catch (Exception e)
            {
                _logger.Debug("RegisterCustomJs Error: ", e);
            }
        }


        /// <summary>
        /// Mirrors the element stage of RegisterDocument: it walks body.all, skips ignored tags and
        /// unmarked elements, unhooks the rest, then handles the body. It does not consult
        /// ShouldRegisterDoc, because the marker alone tells which elements were hooked.
        /// </summary>
        public void UnregisterEvents()
        {
            if (this._document == null)
                return;

            try
            {
                IHTMLElement bodyElement = this._document.body;
                IHTMLElementCollection bodyElementColl = null;
                if (bodyElement != null)
                {
                    bodyElementColl = bodyElement.all as IHTMLElementCollection;
                }
                
                if (bodyElement != null && bodyElementColl != null)
                {
                    foreach (IHTMLElement2 ele in bodyElementColl as IEnumerable)
                    {
                        if (!this.ShouldRegisterEvents(ele))
                        {
                            ComInterop.ComUtil.SafeReleaseComObject(ele);
                            continue;
                        }

                        if (!this.IsEventRegistered(ele))
                        {
                            ComInterop.ComUtil.SafeReleaseComObject(ele);
                            continue;
                        }

                        UnregisterEventsOnElement(ele);
                        ComInterop.ComUtil.SafeReleaseComObject(ele);
                    }

                    if (this.IsEventRegistered(bodyElement as IHTMLElement2))
                    {
                        this.UnregisterEventsOnElement(bodyElement as IHTMLElement2);
                    }
                }

                ComInterop.ComUtil.SafeReleaseComObject(bodyElementColl);
                ComInterop.ComUtil.SafeReleaseComObject(bodyElement);
            }
            catch (Exception e)
            {
                _logger.Error("UnregisterEvents error: " + e);
            }
        }

        /// <summary>
        /// Clears the marker before detaching, so a later RegisterDocument will hook this element
        /// again. The event list and the document-mode test must stay in step with
        /// RegisterEventsOnElement.
        /// </summary>
        private void UnregisterEventsOnElement(IHTMLElement2 el)
        {
            this.SetEventRegistered(el, false);

            el.detachEvent("onmousedown", this);
            el.detachEvent("onmouseup", this);
            el.detachEvent("onmouseover", this);
            el.detachEvent("onmouseout", this);
            el.detachEvent("onkeydown", this);
            el.detachEvent("onkeyup", this);
            el.detachEvent("onkeypress", this);
            el.detachEvent("ondblclick", this);
            el.detachEvent("onpropertychange", this);
            el.detachEvent("oncontextmenu", this);
            el.detachEvent("onchange", this);
            el.detachEvent("onsubmit", this);
            el.detachEvent("ondragstart", this);
            el.detachEvent("ondrop", this);
            el.detachEvent("onclick", this);
            el.detachEvent("onscroll", this);

            // Only elements in document mode 11 or later received addEventListener registrations,
            // so elements in lower modes stop here.
            if (HTMLUtil.GetDocumentMode(el) < 11)
                return;

            UnregisterEventsOnElement2(el);
        }

        /// <summary>
        /// A removal takes effect only with the same event names, the same listener instance and
        /// the same capture flag (false) that RegisterEventsOnElement2 used.
        /// </summary>
        private void UnregisterEventsOnElement2(IHTMLElement2 el)
        {
            IEventTarget eventTarget = el as IEventTarget;
            try
            {
                eventTarget.removeEventListener("input", this._domEventListener, false);
                eventTarget.removeEventListener("DOMAttrModified", this._domEventListener, false);
                eventTarget.removeEventListener("mousedown", this._domEventListener, false);
                eventTarget.removeEventListener("mouseup", this._domEventListener, false);
                eventTarget.removeEventListener("mouseover", this._domEventListener, false);
                eventTarget.removeEventListener("mouseout", this._domEventListener, false);
                eventTarget.removeEventListener("keydown", this._domEventListener, false);
                eventTarget.removeEventListener("keyup", this._domEventListener, false);
                eventTarget.removeEventListener("keypress", this._domEventListener, false);
                eventTarget.removeEventListener("dblclick", this._domEventListener, false);
                eventTarget.removeEventListener("contextmenu", this._domEventListener, false);
                eventTarget.removeEventListener("change", this._domEventListener, false);
                eventTarget.removeEventListener("submit", this._domEventListener, false);
                eventTarget.removeEventListener("dragstart", this._domEventListener, false);
                eventTarget.removeEventListener("drop", this._domEventListener, false);
                eventTarget.removeEventListener("click", this._domEventListener, false);
                eventTarget.removeEventListener("scroll", this._domEventListener, false);
            }
            catch (Exception ex)
            {
                _logger.Debug("UnregisterEventsOnElement2 failed: ", ex);
            }
        }

        /// <summary>
        /// Marks the element first, then attaches this object for each legacy event name;
        /// attachEvent calls back through DispId 0, which lands in OnEvent. Returns false if any
        /// call throws, and RegisterDocument then stops registering the document.
        /// </summary>
        private bool RegisterEventsOnElement(IHTMLElement2 el)
        {
            try
            {
                this.SetEventRegistered(el, true);
                el.attachEvent("onmousedown", this);
                el.attachEvent("onmouseup", this);
                el.attachEvent("onmouseover", this);
                el.attachEvent("onmouseout", this);
                el.attachEvent("onkeydown", this);
                el.attachEvent("onkeyup", this);
                el.attachEvent("onkeypress", this);
                el.attachEvent("ondblclick", this);
                el.attachEvent("onpropertychange", this);
                el.attachEvent("oncontextmenu", this);
                el.attachEvent("onchange", this);
                el.attachEvent("onsubmit", this);
                el.attachEvent("ondragstart", this);
                el.attachEvent("ondrop", this);
                el.attachEvent("onclick", this);
                el.attachEvent("onscroll", this);

                // For example, mode 10 gets attachEvent only and returns true. Mode 11 or later
                // also adds the standard listeners, so such elements have both kinds of
                // registration, and the result comes from RegisterEventsOnElement2.
                if (HTMLUtil.GetDocumentMode(el) < 11)
                    return true;

                return RegisterEventsOnElement2(el);
            }
            catch (Exception ex)
            {
                _logger.Debug("RegisterEventsOnElement failed: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Adds the same events under their standard names, plus input and DOMAttrModified, all
        /// with useCapture false; the shared _domEventListener receives every one of them.
        /// </summary>
        private bool RegisterEventsOnElement2(IHTMLElement2 el)
        {
            IEventTarget eventTarget = el as IEventTarget;
            try
            {
                eventTarget.addEventListener("input", this._domEventListener, false);
                eventTarget.addEventListener("DOMAttrModified", this._domEventListener, false);
                eventTarget.addEventListener("mousedown", this._domEventListener, false);
                eventTarget.addEventListener("mouseup", this._domEventListener, false);
                eventTarget.addEventListener("mouseover", this._domEventListener, false);
                eventTarget.addEventListener("mouseout", this._domEventListener, false);
                eventTarget.addEventListener("keydown", this._domEventListener, false);
                eventTarget.addEventListener("keyup", this._domEventListener, false);
                eventTarget.addEventListener("keypress", this._domEventListener, false);
                eventTarget.addEventListener("dblclick", this._domEventListener, false);
                eventTarget.addEventListener("contextmenu", this._domEventListener, false);
                eventTarget.addEventListener("change", this._domEventListener, false);
                eventTarget.addEventListener("submit", this._domEventListener, false);
                eventTarget.addEventListener("dragstart", this._domEventListener, false);
                eventTarget.addEventListener("drop", this._domEventListener, false);
                eventTarget.addEventListener("click", this._domEventListener, false);
                eventTarget.addEventListener("scroll", this._domEventListener, false);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Debug("RegisterEventsOnElement2 failed: ", ex);
                return false;
            }
        }

        /// <summary>
        /// Tears down in this order: the action creator, the element handlers, the dirty-range sink
        /// on the UI thread, the OnDocumentUnload event, and finally the document wrapper. The
        /// first three steps need the document still set. Any exception is logged and the document
        /// field is cleared.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._actionCreator.Dispose();
                this.UnregisterEvents();
                this.UnregisterChangeSinkInUIThread();
                this.OnDocumentUnload(this);

                Marshal.FinalReleaseComObject(this._document);
                this._document = null;
            }
            catch (Exception ex)
            {
                _logger.Debug("Dispose" + ex);
                if (this._document != null)
                {
                    this._document = null;
                }
            }
        }

        /// <summary>
        /// Public no-op, reachable through the dual COM interface.
        /// </summary>
        public void windowOnUnLoad()
        {
        }

        /// <summary>
        /// Decides whether the element walk is needed. With ActionRecorder.ForceRegisterDocs set,
        /// the answer is always yes. Markup that lacks the marker has never been hooked, so that is
        /// also yes. Otherwise the regex looks for an opening tag still missing the marker, and if
        /// there is none the answer is no.
        /// </summary>
        private bool ShouldRegisterDoc(IHTMLDocument2 doc)
        {
            if (ActionRecorder.ForceRegisterDocs)
            {
                return true;
            }

            IHTMLElement bodyElement = doc.body;
            string bodyHtml = bodyElement.outerHTML;
            ComUtil.SafeReleaseComObject(bodyElement);
            if (bodyHtml.IndexOf(DOMActionCollector.Oracle_OpenScript_WebDOM_ElementID) > 0)
            {
                MatchCollection mc = _nonRegisteredElement.Matches(bodyHtml);
                if (mc == null || mc.Count == 0)
                {
                    return false;
                }

                // The first inner test compares with "option" and the next with "script". No tag
                // starts with both, so the first match always returns true, and this loop yields
                // true whenever mc has any match. For <option value=1>, the "option" test fails to
                // return and the "script" test then returns true.
                for (int i = 0; i < mc.Count; i++)
                {
                    string eleTag = mc[i].Value.ToLower();
                    foreach (string ignoreTag in _ignoreTags)
                    {
                        if (!eleTag.StartsWith(ignoreTag))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Exact tag comparison that ignores case, so "SCRIPT" and "script" both return false. The
        /// same check runs when hooking and when unhooking elements.
        /// </summary>
        private bool ShouldRegisterEvents(IHTMLElement2 ele)
        {
            string tagName = ((IHTMLElement) ele).tagName;

            foreach (string ignoreTag in _ignoreTags)
            {
                if (string.Compare(tagName, ignoreTag, true) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the marker with flag 0. A missing attribute (null or DBNull), a wrapper that is
        /// not an IHTMLElement, or a failed read all count as not registered. Only a value equal to
        /// "true", ignoring case, counts as registered, which matches the "True" that
        /// SetEventRegistered writes for true.
        /// </summary>
        public bool IsEventRegistered(IHTMLElement2 ele)
        {
            IHTMLElement el = ele as IHTMLElement;
            if (el != null)
            {
                try
                {
                    object _attr = el.getAttribute(Oracle_OpenScript_WebDOM_ElementID, 0);
                    if (_attr != null && !(_attr is DBNull))
                    {
                        return string.Compare(_attr.ToString(), "true", true) == 0;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("IsEventRegistered:" + ex);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the flag as text: true gives "True" and false gives "False". Clearing therefore
        /// keeps the attribute with the value "False" rather than removing it. Failures are logged
        /// and ignored.
        /// </summary>
        public void SetEventRegistered(IHTMLElement2 ele, bool isRegistered)
        {
            try
            {
                IHTMLElement el = ele as IHTMLElement;
                if (el != null)
                {
                    el.setAttribute(Oracle_OpenScript_WebDOM_ElementID, isRegistered.ToString(), 0);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("SetEventRegistered:" + ex);
                return;
            }
        }

        /// <summary>
        /// Registers this object as the document's IHTMLChangeSink through IMarkupContainer2, so
        /// markup changes call Notify. It does nothing while a registration is held or when the
        /// document lacks IMarkupContainer2; errors are logged.
        /// </summary>
        public void RegisterChangeSink()
        {
            try
            {
                if (this._container2 == null)
                {
                    this._container2 =
                        this._document as IMarkupContainer2;
                    if (this._container2 != null)
                    {
                        this._container2.RegisterForDirtyRange(
                            this,
                            out this.m_cookie);
                        _logger.Debug("RegisterChangeSink m_cookie:" + this.m_cookie.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("RegisterChangeSink:", ex);
            }
        }

        public void UnregisterChangeSinkInUIThread()
        {
            _logger.Debug("UnregisterChangeSinkInUIThread m_cookie:" + this.m_cookie.ToString());
            try
            {
                // The sink is removed on the thread that owns the window's UI container:
                // Control.Invoke runs UnregisterChangeSink there and blocks until it finishes, and
                // otherwise it runs directly. A bad window index or a failed Invoke is caught and
                // logged.
                if (Core.IEManager.UIContainers[_windowIndex].InvokeRequired)
                {
                    //The container is created in another thread
                    Core.IEManager.UIContainers[_windowIndex].Invoke(
                                            (MethodInvoker)this.UnregisterChangeSink, null);
                }
                else
                {
                    this.UnregisterChangeSink();
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("UnregisterChangeSinkInUIThread" + DebugUtil.GetStack(), ex);
                return;
            }
        }

        /// <summary>
        /// Forgets the container and change log even when UnRegisterForDirtyRange throws, so a
        /// later RegisterChangeSink starts a fresh registration. With no container held, it does
        /// nothing.
        /// </summary>
        private void UnregisterChangeSink()
        {
            if (this._container2 != null)
            {
                try
                {
                    this._container2.UnRegisterForDirtyRange(this.m_cookie);
                }
                catch (Exception ex)
                {
                    _logger.Debug("UnregisterChangeSink:", ex);
                }
                this.changeLog = null;
                this._container2 = null;
            }
        }

        /// <summary>
        /// Replaces the page's modal dialog with an ExternalDialogForm. The form receives the URL,
        /// arguments and options, with the calling window as its opener. ShowDialog blocks until
        /// the form closes, and its ReturnValue becomes the script's result. Options that are not a
        /// string arrive as null.
        /// </summary>
        public object showModalDialog(string url, ref object varArgIn, ref object varOptions)
        {
            // Here we should record the cached actions
            // since a form issuing this call should be the opener while the 
            // recorded actions should also be done before this form is opened
            this._actionCreator.BrowserActionCollector.FlushRecordedActions();

            ExternalDialogForm dlg = new ExternalDialogForm();
            dlg.Url = url;
            dlg.Opener = this._document.parentWindow;
            dlg.DialogArguments = varArgIn;
            dlg.DialogOptions = varOptions as string;
            dlg.ShowDialog(this._document.parentWindow.opener as IWin32Window);
            return dlg.ReturnValue;
        }

        /// <summary>
        /// Shows the dialog without blocking and returns its DOM window instead of a return value.
        /// Unlike showModalDialog, it does not flush recorded actions first.
        /// </summary>
        public object showModelessDialog(string url, ref object varArgIn, ref object varOptions)
        {
            ExternalDialogForm dlg = new ExternalDialogForm();
            dlg.Url = url;
            dlg.Opener = this._document.parentWindow;
            dlg.DialogArguments = varArgIn;
            dlg.DialogOptions = varOptions as string;
            dlg.Show();
            // Some operation will lead to error if background thread doesn't wait for the UI initialization.
            while (dlg.Browser.Document == null)
            {
                // Polls every 100 ms, for as many rounds as it takes, until the dialog's browser
                // has a document whose window can be returned.
                Thread.Sleep(100);

            }
            return dlg.Browser.Document.Window.DomWindow;
        }


        void IHTMLChangeSink.Notify()
        {

            // Dirty-range callback; it raises OnDocumentChange for this collector with
            // registerFrames false and delay true.
            this.OnDocumentChange(this,false, true);

        }

        // attachEvent calls this function for IE7-IE10
        [DispId(0)]
        public void OnEvent(IHTMLEventObj e)
        {
            // readystatechange is consumed by IsDocumentEvent and never reaches recording. Other
            // events go to the action creator while connected and recording, or whenever the
            // recorder is in HttpRequest mode. Failing that, they go to the action capturer when
            // connected and in any capture mode; otherwise they are dropped.
            if (!this.IsDocumentEvent(e))
            {
                if ((IEManager.IsConnected && IEManager.IsRecording)
                    || ActionRecorder.RecorderMode == RecorderModeType.HttpRequest)
                {
                    this._actionCreator.OnRawEvent(e);
                }
                else if ((IEManager.IsConnected && (IEManager.IsCapturing || IEManager.IsCapturingTableTest
                                                    || IEManager.IsCapturingObjectTest
                                                    || IEManager.IsCapturingXmlTest
                                                    || IEManager.IsCapturingObjectDetailsView)))
                {
                    IEManager.Instance.ActionCapturer.OnRawEvent(e);
                }
            }

            // Need to call this to release the IHTMLEventObj
            ComUtil.SafeReleaseComObject(e);
        }

        // addEventListener calls this function for IE11
        public void OnEvent2(IHTMLElement currentTarget, IDOMEvent domEvent)
        {
            // Unlike OnEvent, this has no capture branch and does not release the event object.
            // Only recording or HttpRequest mode forwards the event, together with its
            // currentTarget.
            if (!this.IsDocumentEvent(domEvent))
            {
                if ((IEManager.IsConnected && IEManager.IsRecording)
                    || ActionRecorder.RecorderMode == RecorderModeType.HttpRequest)
                {
                    this._actionCreator.OnRawEvent2(currentTarget, domEvent);
                }
            }
        }

        /// <summary>
        /// Takes an object so that both IHTMLEventObj and IDOMEvent can be passed. Besides
        /// classifying the event, it has a side effect: each readystatechange that finds the
        /// document ready runs RegisterJS again.
        /// </summary>
        private bool IsDocumentEvent(object e)
        {
            if (DOMEventUtil.getEventType(e) == "readystatechange")
            {
                if (JavaScriptUtil.IsDocStateReady(this._document))
                {
                    this.RegisterJS();
                }
                return true;
            }
            return false;
        }

        public event DOMActionHandler OnDOMActionCollected;

        public void OnDOMActionCreated(DOMAction action)
        {
            // Relays each action from the DOMActionCreator with this collector as its source, so
            // subscribers know which document produced it. A handler must be subscribed before the
            // creator produces actions.
            this.OnDOMActionCollected(action, this);
        }

        public event DocumentChangeHandler OnDocumentChange;

        public delegate void DOMActionHandler(ActionBase e, DOMActionCollector source);

        public delegate void DocumentChangeHandler(DOMActionCollector DOMCollector, bool registerFrames, bool delay);

        public void recordCustomAction(string ModuleId, object objSrcElement, object objOrginalSrcElement,
                                       string componentType, string action, object objParameterArray,
                                       object objActionAttributes, object objObjectAttributes)
        {
            try
            {
                // ModuleId, both source elements and action are required, and if any is null the
                // call does nothing. The three optional arrays may be null or DBNull and are then
                // passed on as null. The action and object attributes are converted from COM
                // arrays into NameValuePair lists before CreateCustomAction.
                if (ModuleId != null && objSrcElement != null && objOrginalSrcElement != null && action != null)
                {
                    IHTMLElement srcElement = objSrcElement as IHTMLElement;
                    IHTMLElement orginalSrcElement = objOrginalSrcElement as IHTMLElement;
                    object[] parameterArray = (objParameterArray != null && !(objParameterArray is DBNull))
                                                  ? ArrayUtil.GetObjectArrayFromCOMObjectArray(objParameterArray)
                                                  : null;
                    object[] actionAttributes = (objActionAttributes != null && !(objActionAttributes is DBNull))
                                                    ? ArrayUtil.GetObjectArrayFromCOMObjectArray(objActionAttributes)
                                                    : null;
                    object[] objectAttributes = (objObjectAttributes != null && !(objObjectAttributes is DBNull))
                                                    ? ArrayUtil.GetObjectArrayFromCOMObjectArray(objObjectAttributes)
                                                    : null;
                    List<NameValuePair> _actionAttributes = ArrayUtil.ConvertToNameValuePair(actionAttributes);
                    List<NameValuePair> _objectAttributes = ArrayUtil.ConvertToNameValuePair(objectAttributes);

                    this._actionCreator.CreateCustomAction(ModuleId, srcElement, orginalSrcElement, componentType,
                                                           action, parameterArray, _actionAttributes,
                                                           _objectAttributes);
                }
            }
            catch (Exception e)
            {
                _logger.Debug("record custom event failed:", e);
            }
        }

        public void record(object srcElement, string action, object parameters, string cleintId, string componentType,
                           string absoluteLocator)
        {
            try
            {
                // Works only while recording. The source must be an IHTMLElement and parameters
                // must be a COM array. Each converted parameter is logged, and the action name
                // gets a prefix: action "select" is recorded as "Custom_select", together with the
                // client ID, component type and absolute locator.
                if (IEManager.IsRecording)
                {
                    if (action == null || srcElement == null || parameters == null || !(srcElement is IHTMLElement) ||
                        !ArrayUtil.IsArray(parameters))
                        return;
                    object[] paras = ArrayUtil.GetObjectArrayFromCOMObjectArray(parameters);
                    if (paras != null)
                    {
                        foreach (object p in paras)
                        {
                            if (p != null)
                            {
                                _logger.Debug("parameter:" + p.ToString());
                            }
                            else
                            {
                                _logger.Debug("parameter:null");
                            }
                        }
                        this._actionCreator.CreateCustomAction(srcElement as IHTMLElement, "Custom_" + action, paras,
                                                               cleintId, componentType, absoluteLocator);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("record custom event failed:", e);
            }
        }

        // Add this method to attach an event record flag to the source element
        // Here record-related attributes should be avoided to be attached to the element as the feature "get attribute" may be recorded
        public void attachEvent(object srcElement, string eventType)
        {
            // Only "onmouseover", in any letter case, sets the flag. For "onMouseOver", ToLower
            // gives "onmouseover", and the property attachedMouseOverEvent is set to the string
            // "true" on the element. Other event types are ignored.
            if ((srcElement is IHTMLElement) && !String.IsNullOrEmpty(eventType) && eventType.ToLower().Equals("onmouseover"))
            {
                _logger.Debug("attachEvent:" + ((IHTMLElement)srcElement).id);
                _logger.Debug("attachEvent eventType:" + eventType);
                ComUtil.PutPropertyToIDispatch(srcElement, "attachedMouseOverEvent", "true");
            }
        }

        // Add for flex custom control extension
        public void flexRecordEvent(object doc, string id, string action, object parameters, string isPassword)
        {
            // Forwards unchanged to FlexExtension.RecordEvent; flexGetEnvironment below likewise
            // returns FlexExtension.getEnvironment.
            FlexExtension.RecordEvent(doc, id, action, parameters, isPassword);
        }

        public string flexGetEnvironment()
        {
            return FlexExtension.getEnvironment();
        }

        public bool isRecording()
        {
            // Lets script ask whether IEManager is recording, the same flag that record checks.
            return IEManager.IsRecording;
        }

        // The injected window.alert calls this while AutoDismissAlert is set: the alert is not shown, its text is kept
        // for GetDismissedAlertDialog, as during playback
        public void dismissAlertDialog(Object str)
        {
            // str must not be null, since ToString is called on it.
            Playback.ActionPlayer.AddDismissedAlertDialog(str.ToString());
        }

        // Add for logging debug message to File
        public void debug(object str)
        {
            _logger.Debug(str);
        }
        /// <summary>
        /// info, warn and error work like debug, each writing the object at its own log4net level
        /// to this class's logger.
        /// </summary>
        public void info(object str)
        {
            _logger.Info(str);
        }
        public void warn(object str)
        {
            _logger.Warn(str);
        }
        public void error(object str)
        {
            _logger.Error(str);
        }
        /// <summary>
        /// Raised by Dispose with this collector before the document is released, so handlers can
        /// still read Document.
        /// </summary>
        public event DocumentUnloadHandler OnDocumentUnload;

        public delegate void DocumentUnloadHandler(DOMActionCollector DOMCollector);
    }
}
