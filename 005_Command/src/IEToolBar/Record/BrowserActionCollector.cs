using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using SHDocVw;
using mshtml;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using  Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// This class is used to collect the actions, the actions can be win32 actions and dom actions
    /// </summary>
    public sealed class BrowserActionCollector
    {
        private static ILog _logger = LogManager.GetLogger(typeof(BrowserActionCollector));

        /// <summary>
        /// The delegate that records the actions
        /// </summary>
        /// <param name="action"></param>
        public delegate void ActionHandler(ActionBase action);

        /// <summary>
        /// This event is raised when an action is collected
        /// </summary>
        public event ActionHandler OnActionCollected;

        private List<DOMActionCollector> _DOMActionCollectors;
        private DOMRegisterTimer _DOMRegisterTimer;

        /// <summary>
        /// Static and shared by all collectors: it holds the index of whichever browser last
        /// received focus while recording.
        /// </summary>
        private static int _focusedWindowIndex = 0;

        /// <summary>
        /// Static, so a user action stored by any window is consumed by whichever collector's
        /// BeforeNavigate reaches CreateNavigateAction first.
        /// </summary>
        private static Actions.DOMActions.HTTPWebAction _lastUserAction = null;

        /// <summary>
        /// Static and shared by all collectors. It holds the handle of the last popup document
        /// removed, so repeated destroy events for that handle return without scanning.
        /// </summary>
        private static IntPtr _lastRemovedPopuphandle = IntPtr.Zero;

        private BrowserActionCreator _browserActionCreator;

        private IntPtr _currentNavigationBrowserPointer = IntPtr.Zero;

        /// <summary>
        /// Set while RemoveCreatePopupDoc runs, so a nested call on the same thread returns at
        /// once. It is cleared in finally, so an exception does not leave it set.
        /// </summary>
        private bool _removeCreatePopupDocReEnterGuarded = false;

        /// <summary>
        /// True between DownloadBegin and DownloadComplete. While it is set, the Win32 create and
        /// destroy handlers ignore events.
        /// </summary>
        private bool _isDownloading = false;

        private WebBrowserClass _registeredBrowser;

        /// <summary>
        /// constructor
        /// </summary>
        public BrowserActionCollector()
        {
            _DOMActionCollectors = new List<DOMActionCollector>();
            _DOMRegisterTimer = new DOMRegisterTimer(this); 
        }

        /// <summary>
        /// The current browser object
        /// </summary>
        public WebBrowserClass Browser
        {
            get
            {
                return IEManager.GetBrowserByIndex(BrowserIndex);
            }
        }

        /// <summary>
        /// The collection of DOM action collectors, one for each frame in a frameset, plus one for the top level document
        /// </summary>
        public List<DOMActionCollector> DOMActionCollectors
        {
            get { return _DOMActionCollectors; }
            set { _DOMActionCollectors = value; }
        }

        public bool IsExternalDialog
        {
            get
            {
                return (DialogForm != null);
            }
        }

        public ExternalDialogForm DialogForm
        {
            get
            {
                // UIContainers is indexed by the same BrowserIndex as the recorder's collector
                // list.
                var parent = IEManager.UIContainers[BrowserIndex];
                if (parent is ExternalDialogForm)
                    return parent as ExternalDialogForm;
                return null;
            }
        }

        /// <summary>
        /// The index of the current browser
        /// </summary>
        public int BrowserIndex
        {
            get
            {
                // Computed on every access from this instance's position in the recorder's list,
                // so it shifts when earlier collectors are detached and is -1 once this one is
                // removed.
                return IEManager.Instance.ActionRecorder.BrowserActionCollectors.IndexOf(this);
            }
        }

        /// <summary>
        /// The focused index
        /// </summary>
        public static int FocusedWindowIndex
        {
            get { return _focusedWindowIndex; }
        }

        /// <summary>
        /// This is used as a way to transfer the http web action for a user initiated action (i.e. clicking a hyperlink, submitting a form,
        /// typing a url into the address bar)
        /// </summary>
        public Actions.DOMActions.HTTPWebAction LastUserAction
        {
            get { return _lastUserAction; }
            set { _lastUserAction = value; }
        }


        /// <summary>
        /// This method register interesting windows events to respond to
        /// </summary>
        private void RegisterWindowsActions()
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            // A new creator is made on each registration; unregistering must run before this
            // replaces the instance.
            _browserActionCreator = new BrowserActionCreator(this);

            monitor.OnTextChange += new WindowsMonitor.TextChangeHandler(_browserActionCreator.Win32TextChangeHandler);
            monitor.OnButtonClick += new WindowsMonitor.ButtonClickHandler(_browserActionCreator.Win32ButtonHandler);
            monitor.OnKeyUp += new WindowsMonitor.KeyUpHandler(_browserActionCreator.Win32KeyUpHandler);
            monitor.OnKeyDown += new WindowsMonitor.KeyDownHandler(_browserActionCreator.Win32KeyDownHandler);
            monitor.OnNewWindowPopup += new WindowsMonitor.NewWindowPopupHandler(_browserActionCreator.Win32NewWindowHandler);
            monitor.OnObjectCreate += new WindowsMonitor.ObjectCreateHandler(Win32ObjectCreateHandler);
            monitor.OnObjectDestroy += new WindowsMonitor.ObjectDestroyHandler(Win32ObjectDestroyHandler);
            monitor.OnObjectFocus += new WindowsMonitor.ObjectFocusHandler(Win32OnObjectFocusHandler);
            monitor.OnMouseDblClick += new WindowsMonitor.MouseDblClickHandler(_browserActionCreator.Win32MouseDblClickHandler);
            monitor.OnMouseClick += new WindowsMonitor.MouseClickHandler(_browserActionCreator.Win32MouseClickHandler);
            monitor.OnMouseDown += new WindowsMonitor.MouseDownHandler(_browserActionCreator.Win32MouseDownHandler);
            monitor.OnSelectChange += new WindowsMonitor.SelectChangeHandler(_browserActionCreator.Win32SelectChangeHandler);
            // The browser handle is set before Start, so the monitor knows which browser to follow
            // when it starts.
            monitor.CurrentBrowserHandle = BrowserUtil.GetBrowserHandler(BrowserIndex);
            monitor.Start();
        }

        /// <summary>
        /// This method unregister interesting windows events if not needed
        /// </summary>
        private void UnRegisterWindowsActions()
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            // Removing a newly built delegate works because delegates compare equal by target and
            // method. This needs the same _browserActionCreator instance that was used when
            // registering.
            monitor.OnTextChange -= new WindowsMonitor.TextChangeHandler(_browserActionCreator.Win32TextChangeHandler);
            monitor.OnButtonClick -= new WindowsMonitor.ButtonClickHandler(_browserActionCreator.Win32ButtonHandler);
            monitor.OnKeyUp -= new WindowsMonitor.KeyUpHandler(_browserActionCreator.Win32KeyUpHandler);
            monitor.OnKeyDown-= new WindowsMonitor.KeyDownHandler(_browserActionCreator.Win32KeyDownHandler);
            monitor.OnNewWindowPopup -= new WindowsMonitor.NewWindowPopupHandler(_browserActionCreator.Win32NewWindowHandler);
            monitor.OnObjectCreate -= new WindowsMonitor.ObjectCreateHandler(Win32ObjectCreateHandler);
            monitor.OnObjectDestroy -= new WindowsMonitor.ObjectDestroyHandler(Win32ObjectDestroyHandler);
            monitor.OnObjectFocus -= new WindowsMonitor.ObjectFocusHandler(Win32OnObjectFocusHandler);
            monitor.OnMouseDblClick -= new WindowsMonitor.MouseDblClickHandler(_browserActionCreator.Win32MouseDblClickHandler);
            monitor.OnMouseClick -= new WindowsMonitor.MouseClickHandler(_browserActionCreator.Win32MouseClickHandler);
            monitor.OnMouseDown -= new WindowsMonitor.MouseDownHandler(_browserActionCreator.Win32MouseDownHandler);
            monitor.OnSelectChange -= new WindowsMonitor.SelectChangeHandler(_browserActionCreator.Win32SelectChangeHandler);
        }

        /// <summary>
        /// This method hooks the events of the browser and the interesting windows events
        /// </summary>
        public void RegisterBrowserEvents()
        {
            // Keeps the exact browser object that was hooked, so unregistering detaches from it
            // even if Browser or BrowserIndex has changed since.
            _registeredBrowser = Browser;
            if (_registeredBrowser != null)
            {
                _registeredBrowser.BeforeNavigate2 += new DWebBrowserEvents2_BeforeNavigate2EventHandler(WebBrowserBeforeNavigate);
                _registeredBrowser.NavigateComplete2 += new DWebBrowserEvents2_NavigateComplete2EventHandler(WebBrowserNavigateComplete2);
                _registeredBrowser.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(WebBrowserDocumentComplete);
                _registeredBrowser.DownloadBegin += new DWebBrowserEvents2_DownloadBeginEventHandler(WebBrowserDownloadBegin);
                _registeredBrowser.DownloadComplete += new DWebBrowserEvents2_DownloadCompleteEventHandler(WebBrowserDownloadComplete);
                _registeredBrowser.WindowClosing += new DWebBrowserEvents2_WindowClosingEventHandler(WebBrowserWindowClosing);
                _registeredBrowser.DWebBrowserEvents_Event_Quit += new DWebBrowserEvents_QuitEventHandler(WebBrowserQuit);
            }
            RegisterWindowsActions();
        }

        /// <summary>
        /// This method unhooks the events hooked by RegisterBrowserEvents
        /// </summary>
        public void UnregisterBrowserEvents()
        {
            if (_registeredBrowser != null)
            {
                _registeredBrowser.BeforeNavigate2 -= new DWebBrowserEvents2_BeforeNavigate2EventHandler(WebBrowserBeforeNavigate);
                _registeredBrowser.NavigateComplete2 -= new DWebBrowserEvents2_NavigateComplete2EventHandler(WebBrowserNavigateComplete2);
                _registeredBrowser.DocumentComplete -= new DWebBrowserEvents2_DocumentCompleteEventHandler(WebBrowserDocumentComplete);
                _registeredBrowser.DownloadBegin -= new DWebBrowserEvents2_DownloadBeginEventHandler(WebBrowserDownloadBegin);
                _registeredBrowser.DownloadComplete -= new DWebBrowserEvents2_DownloadCompleteEventHandler(WebBrowserDownloadComplete);
                _registeredBrowser.WindowClosing -= new DWebBrowserEvents2_WindowClosingEventHandler(WebBrowserWindowClosing);
                _registeredBrowser.DWebBrowserEvents_Event_Quit -= new DWebBrowserEvents_QuitEventHandler(WebBrowserQuit);
                _registeredBrowser = null;
            }
            UnRegisterWindowsActions();
            // the documents' events go too: a later recording registers them again with its own collectors
            lock (_DOMActionCollectors)
            {
                foreach (DOMActionCollector dac in _DOMActionCollectors)
                {
                    dac.Dispose();
                }
                // Cleared under the lock, so registrations running at the same time cannot add to
                // a list that is being emptied.
                _DOMActionCollectors.Clear();
            }
        }

#region DOM
        /// <summary>
        /// This method is used to register all the DOM documents of the current browser, including the nested iframes
        /// </summary>
        public void RegisterDOMActions()
        {
            // Registration goes ahead when the document is complete or the browser is not busy;
            // either one is enough.
            if (Browser != null && (Browser.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE || !Browser.Busy))
            {
                try
                {
                    IHTMLDocument2 doc2 = Browser.Document as IHTMLDocument2;
                    if (doc2 != null)
                    {
                        RegisterDOMHTMLEvents(doc2, true);
                        RegisterDOMChangeSink(doc2, true);
                        RegisterDOMJS(doc2, true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("RegisterDOMActions error: " + ex);
                }
            }
        }

        /// <summary>
        /// This method is used to register DOM actions
        /// </summary>
        /// <param name="doc2"></param>
        /// <param name="registerFrames"></param>
        public void RegisterDOMActions(IHTMLDocument2 doc2, bool registerFrames)
        {
            // Unlike the parameterless overload, this does not register the JS.
            RegisterDOMHTMLEvents(doc2, registerFrames);
            RegisterDOMChangeSink(doc2, registerFrames);
        }

        public void RegisterDOMHTMLEvents(IHTMLDocument2 doc2, bool registerFrames)
        {
            RegisterDOMActionsCollectors(doc2, registerFrames, true, false, false);
        }

        public void RegisterDOMChangeSink(IHTMLDocument2 doc2, bool registerFrames)
        {
            RegisterDOMActionsCollectors(doc2, registerFrames, false, false, true);
        }

        public void RegisterDOMJS(IHTMLDocument2 doc2, bool registerFrames)
        {
            RegisterDOMActionsCollectors(doc2, registerFrames, false, true, false);
        }

        /// <summary>
        /// This method registers DOM actions for the given document and it's frames if any
        /// </summary>
        /// <param name="doc2">The current document</param>
        /// <param name="registerFrames">Whether or not to register all the frames in this document, set it to true on first navigation</param>
        /// <param name="registerDOMEvents">Register the HTML DOM events like onfocus, onchange, onclick, etc.</param>
        /// <param name="registerJS">Collects interesting actions necessary to create exact new page and back button navigations</param>
        /// <param name="registerChangeSink">Collects the user text entered into form fields i.e. textbox, textarea, combobox (BODY.innerText)</param>
        private void RegisterDOMActionsCollectors(IHTMLDocument2 doc2, bool registerFrames, bool registerDOMEvents, bool registerJS, bool registerChangeSink)
        {
            // Also ends the frame recursion when a frame's document cannot be obtained.
            if (doc2 == null) return; // reentry blocker garbage

            if (!FrameUtil.IsValidDoc(doc2))
            {
                return;
            }

            string currentURL = doc2.url == null ? "" : doc2.url;


            // Monitor locks are re-entrant, so the recursive frame registration below re-enters
            // this lock on the same thread without blocking.
            lock (_DOMActionCollectors)
            {
                // Check whether we have registered this document before    
                bool registered = false;
                DOMActionCollector dac = null;
                // A collector whose document is no longer valid is remembered as a reuse candidate
                // (the first one found only), while the scan goes on looking for an exact match.
                for(int i=0;i<_DOMActionCollectors.Count;i++)
                {
                    DOMActionCollector tempDac = _DOMActionCollectors[i];

                    if (!FrameUtil.IsValidDoc(tempDac.Document))
                    {
                        if (dac == null)
                        {
                            dac = tempDac;
                        }
                        continue;
                    }

                    //A match is found
                    if (FrameUtil.IsDocumentEqual(tempDac.Document, doc2))
                    {
                        //update DOMActionCollector's document info for cross domain case,otherwise
                        //DOMCollector still point to old document
                        registered = true;
                        // The document is replaced even on a match, because an equal document can
                        // be a different COM object after a cross-domain change.
                        tempDac.Document = doc2;
                        UpdateDOMActionCollector(tempDac, registerDOMEvents, registerJS, registerChangeSink);
                        break;
                    }
                }

                if (!registered)
                {
                    // A fresh collector is created and wired to the three handlers only when no
                    // stale one can be reused. A reused collector keeps the handlers it already
                    // has, so they are never attached twice.
                    if (dac == null)
                    {
                        //Register this document
                        dac = new DOMActionCollector(BrowserIndex, doc2);
                        dac.OnDOMActionCollected += new DOMActionCollector.DOMActionHandler(HandleDOMAction);
                        dac.OnDocumentChange += new DOMActionCollector.DocumentChangeHandler(HandleDocumentChange);
                        dac.OnDocumentUnload += new DOMActionCollector.DocumentUnloadHandler(HandleDocumentUnload);
                        _DOMActionCollectors.Add(dac);
                    }

                    dac.Document = doc2;
                    UpdateDOMActionCollector(dac, registerDOMEvents, registerJS, registerChangeSink);
                }

                //3. Register frames
                if (registerFrames && doc2.frames != null)
                {
                    IHTMLFramesCollection2 frames = doc2.frames;
                    for (int i = 0; i < frames.length; i++)
                    {
                        // frames.item takes the index by ref as an object, so it is boxed here.
                        object frameIndex = i;
                        IHTMLWindow2 frameWindow2 = frames.item(ref frameIndex) as IHTMLWindow2;
                        IHTMLDocument2 frameDoc2 = ComUtil.getFrameDocument(frameWindow2);
                        // Recursion walks nested framesets to any depth, applying the same flags
                        // to each frame document.
                        RegisterDOMActionsCollectors(frameDoc2, registerFrames, registerDOMEvents, registerJS, registerChangeSink);
                    }
                }
            }
        }

        private void UpdateDOMActionCollector(DOMActionCollector dac, bool registerDOMEvents, bool registerJS, bool registerChangeSink)
        {
            //2. Register the document
            if (dac != null)
            {
                // The flags are independent; each registers one part of the collector.
                if (registerDOMEvents)
                {
                    dac.RegisterDocument();
                }
                if (registerJS)
                {
                    dac.RegisterJS();
                }
                if (registerChangeSink)
                {
                    dac.RegisterChangeSink();
                }
            }

        }
        #endregion

        /// <summary>
        /// This method is used to remove the create popup and create modal dialog doc which we registered
        /// </summary>
        /// <param name="handle"></param>
        private void RemoveCreatePopupDoc(IntPtr handle)
        {
            if (_removeCreatePopupDocReEnterGuarded) return;
            
            _removeCreatePopupDocReEnterGuarded = true;
            try
            {
                lock (_DOMActionCollectors)
                {
                    if (_lastRemovedPopuphandle == handle)
                    {
                        return;
                    }

                    // Iterates backwards so RemoveAt does not shift unvisited entries. Only the
                    // first matching popup collector is removed.
                    for (int i = _DOMActionCollectors.Count - 1; i >= 0; i--)
                    {
                        DOMActionCollector dac = _DOMActionCollectors[i];
                        if (dac.DocHandle == handle && dac.IsCreatedByCreatePopup)
                        {
                            //this doc is create popup doc and handle match with destroy feedback, then remove it
                            _DOMActionCollectors[i].Dispose();
                            _DOMActionCollectors.RemoveAt(i);
                            _lastRemovedPopuphandle = handle;

                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                _removeCreatePopupDocReEnterGuarded = false;
            }
        }

        #region EventHandlers
        
        /// <summary>
        /// This event is raised when a page is unloaded
        /// </summary>
        /// <param name="DOMCollector"></param>
        public void HandleDocumentUnload(DOMActionCollector DOMCollector)
        {
            // Unload events are ignored unless recording or capturing.
            if (IEManager.IsRecording || IEManager.IsCapturing)
            {
                _DOMRegisterTimer.OnDocumentUnload(DOMCollector);
            }
        }

        /// <summary>
        /// This event is raised when the window.onload event fires
        /// </summary>
        /// <param name="DOMCollector"></param>
        /// <param name="registerFrames"></param>
        private void HandleDocumentChange(DOMActionCollector DOMCollector, bool registerFrames, bool delay)
        {
            if (IEManager.IsRecording || IEManager.IsCapturing)
            {
                // Without delay, the document is registered right away on the calling thread; with
                // delay, the timer takes it.
                if (!delay)
                {
                    RegisterDOMActions(DOMCollector.Document, registerFrames);
                }
                else
                {
                    _DOMRegisterTimer.OnDocumentChange(DOMCollector);
                }
            }
        }

        /// <summary>
        /// This event is raised when the browser window is closed
        /// </summary>
        /// <param name="IsChildWindow"></param>
        /// <param name="Cancel"></param>
        private void WebBrowserWindowClosing(bool IsChildWindow, ref bool Cancel)
        {
            _logger.Debug("WebBrowserWindowClosing entered");
            try
            {
                // Marks this index so WebBrowserQuit can tell that the window went through
                // WindowClosing.
                DOMActionCollector.ClosedWindowIndex = BrowserIndex;

            }
            catch (Exception ex)
            {
                _logger.Debug("WebBrowserWindowClosing: " + ex.ToString());
            }
            _logger.Debug("WebBrowserWindowClosing exit");
        }

        /// <summary>
        /// This event is raised when the IE navigation is completed
        /// </summary>
        /// <param name="pDisp"></param>
        /// <param name="URL"></param>
        private void WebBrowserNavigateComplete2(object pDisp, ref object URL)
        {
            _logger.Debug("WebBrowserNavigateComplete2:" + URL);
            string url = URL == null ? "" : URL.ToString();

            // Only the first NavigateComplete2 after a reset takes the pointer; later ones, such
            // as from frames of the same page, leave it unchanged until PageComplete sets it back
            // to zero.
            if (_currentNavigationBrowserPointer == IntPtr.Zero)
            {
                //it means no navigateError before this navigation,so it should be ok to assume
                //this navigate complete are for current browser
                _currentNavigationBrowserPointer = ComUtil.GetWrappedObjectPtr(pDisp);
            }

            object flags = null;
            object targetFrameName = null;
            object postData = null;
            object headers = null;
            //Filter out url that are created from Absolut.js so as not to loop the call
            string newURL = URLModifier.MatchUrl(url);

            // Re-navigates with newURL appended after "&" unless the URL already contains it. For
            // example, "p?x=1" with newURL "k=2" becomes "p?x=1&k=2"; when that URL completes, it
            // already contains "k=2", so no third navigation follows.
            if (newURL != null && url.IndexOf(newURL) < 0)
            {
                if (Browser != null)
                {
                    Browser.Navigate(url + "&" + newURL, ref flags, ref targetFrameName, ref postData, ref headers);
                }
            }

            //inject our code ASAP,don't wait document complete
            IWebBrowser2 browser = (IWebBrowser2)pDisp;
            IHTMLDocument2 doc2 = browser.Document as IHTMLDocument2;
            if (doc2 != null)
            {
                RegisterDOMJS(doc2, false);
            }

        }

        /// <summary>
        /// This event is called when document complete is called
        /// </summary>
        /// <param name="pDisp"></param>
        /// <param name="URL"></param>
        private void WebBrowserDocumentComplete(object pDisp, ref object URL)
        {
            _logger.Debug("WebBrowserDocumentComplete:" + URL);
            string url = URL == null ? "" : URL.ToString();

            //Frame document complete. WebBrowser.DocumentComplete fires for a
            //frame and all elements within it.
            IntPtr WBHandle = ComUtil.GetWrappedObjectPtr(pDisp);
            IntPtr BrowserHandle = ComUtil.GetWrappedObjectPtr(Browser);

            bool noNavigationPointer = (_currentNavigationBrowserPointer == IntPtr.Zero);
            bool isRootBrowser = (BrowserHandle == WBHandle);
            // A frame counts as the navigated one only if its pointer matches the one captured by
            // the first NavigateComplete2 after the last reset.
            bool isNavigatedFrame = !isRootBrowser && (WBHandle == _currentNavigationBrowserPointer);

            //The page is complete when the top most container completes after a navigation,
            //or when the navigated frame completes
            if ((isRootBrowser && !noNavigationPointer) || isNavigatedFrame)
            {
                PageComplete(url, isRootBrowser);
            }
        }

        private void WebBrowserDownloadBegin()
        {

            _isDownloading = true;
            return;
        }

        private void WebBrowserDownloadComplete()
        {
            _isDownloading = false;
            IHTMLDocument2 rootDoc2 = Browser.Document as IHTMLDocument2;

            if (rootDoc2 != null)
            {
                DOMActionCollector rootDOM = FrameUtil.GetCollectorByDocument(_DOMActionCollectors, rootDoc2);

                // Registers the root document and its frames again through the timer after each
                // download finishes.
                HandleDocumentChange(rootDOM, true, true);
            }
        }

        private void WebBrowserBeforeNavigate(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            try
            {
                _logger.Debug("WebBrowserBeforeNavigate1: Flags:" + Flags + " URL:" + URL);
                // Flushes pending actions before any Navigate action is created, so they are
                // recorded ahead of it.
                FlushRecordedActions();
                string url = URL == null ? "" : URL.ToString();
                string targetFrame = TargetFrameName == null ? "" : TargetFrameName.ToString();

                // Extensions are notified before the about:blank filter, so they see about:blank
                // navigations as well.
                ExtensionManager.OnBeforeNavigate(url, false, targetFrame);

                if (url.Equals("about:blank"))
                {
                    return;
                }

                if (ActionRecorder.RecorderMode == RecorderModeType.HttpRequest)
                {
                    // Milliseconds elapsed since Navigate.Start1970, computed from UTC ticks.
                    TimeSpan oTime = new TimeSpan(DateTime.UtcNow.Ticks - Navigate.Start1970);
                    // A flags value of 0 is taken to mean the URL was typed into the address bar.
                    bool isUserTyped = (Convert.ToInt32(Flags) == 0);
                    Navigate webRequest = CreateNavigateAction(url, PostData, pDisp, targetFrame, isUserTyped);
                    if (webRequest != null)
                    {
                        webRequest.NavigationTime = (long)oTime.TotalMilliseconds;
                        webRequest.WindowIndex = IEManager.Instance.ActionRecorder.BrowserActionCollectors.IndexOf(this);
                        CollectAction(webRequest);
                    }
                }
                else
                {
                    bool isUserNavigate = false;

                    //if the flag is NAVIGATE_HYPERLINK(256) in w7,the navigation is user
                    //initiated and MSHTML is processing the navigate using a hyperlink
                    if (BrowserUtil.GetBrowserMajorVersion() < 11)
                    {
                        //navigated by user by typing address in browser url
                        isUserNavigate = (Convert.ToInt32(Flags) == 0);
                    }
                    else
                    {
                        //when user click on hyperlink in w7,sometimes it indicated by flag in beforenavigate
                        //sometimes not,so need capture this case either which suggested by product team.
                        isUserNavigate = (Convert.ToInt32(Flags) == 256);
                    }

                    // Once IsAfterNavigate is set, further user navigations record no Navigate
                    // action until something clears the flag.
                    if (!ActionRecorder.IsAfterNavigate && isUserNavigate)
                    {
                        Navigate webRequest = new Navigate(url);
                        webRequest.WindowIndex = IEManager.Instance.ActionRecorder.BrowserActionCollectors.IndexOf(this);
                        CollectAction(webRequest);
                        ActionRecorder.IsAfterNavigate = true;
                    }
                }


            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void FlushRecordedActions()
        {
            // Only the first collector's creator is flushed. With no collectors, nothing happens.
            if (DOMActionCollectors.Count > 0)
            {
                DOMActionCollectors[0].ActionCreator.FlushRecordedActions();
            }
        }

        /// <summary>
        /// Handle browser quit event
        /// </summary>
        /// <param name="Cancel"></param>
        public void WebBrowserQuit(ref bool Cancel)
        {
            FlushRecordedActions();

            ExtensionManager.OnQuit(Browser);


            //If the window was not closed programmatically, record the "Close" button click
            //NOTE: there may other case,like hotkey closing window,System menu closing window
            //Now, javascript's onbeforeunload not supported
            //OnWebBrowserQuit may be also called when the header frame/iframe of the frameset/iframeset is unloaded,but not related to the Browser
            if (!(DOMActionCollector.ClosedWindowIndex == BrowserIndex))
            {
                bool bVisible = true;
                // Visibility is checked only for major versions 8 and below; on newer versions the
                // window is assumed visible.
                if (BrowserUtil.GetBrowserMajorVersion() <= 8)
                {
                    bVisible = BrowserUtil.IsBrowserVisible(BrowserIndex);
                }
                if (bVisible)
                {
                    Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.WindowClose windowCloseAction = new Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.WindowClose();
                    windowCloseAction.WindowIndex = BrowserIndex;
                    windowCloseAction.Title = BrowserUtil.GetWindowTitle(windowCloseAction.WindowIndex);
                    CollectAction(windowCloseAction);
                }
            }
            else
            {
                //Clear a flag that indicates a window is closed by script
                DOMActionCollector.ClosedWindowIndex = -1;
            }
            // Runs after the close action is collected, while this collector still has its index.
            ReleaseCurrentBrowser();
        }

        #endregion

        #region Win32 Events
        private object OnWin32ObjectCreate(object msaaObj)
        {
            // Expects an object[] whose first element is the MSAAObject, matching the nested array
            // passed by both callers.
            object[] ary = msaaObj as object[];
            MSAAObject obj = ary[0] as MSAAObject;

            // we need to wrap it in a "using" to release the thing later irregardless of success/faulire.
            using (obj) 
            {

                try
                {
                    IHTMLDocument2 doc = null;
                    // Without an IAccessible interface, the document is taken from the window
                    // handle; otherwise it is taken from the element the MSAA object maps to.
                    if (obj.GetIAccInterface() == null)
                    {
                        doc = ComUtil.GetDocumentFromHandle(obj.Handle) as IHTMLDocument2;

                        if (doc != null)
                        {

                            IHTMLElement bodyEle = doc.body;

                            if (bodyEle != null)
                            {
                                IHTMLElementCollection children = bodyEle.children as IHTMLElementCollection;
                                // A body whose only child is a select element is treated as the
                                // browser's dropdown list popup. Its COM references are released
                                // and it is not registered.
                                if (children != null && children.length == 1)
                                {
                                    object temp = children.item(0, 0);
                                    if (temp is IHTMLSelectElement)
                                    {
                                        ComUtil.SafeReleaseComObject(temp);
                                        ComUtil.SafeReleaseComObject(children);
                                        ComUtil.SafeReleaseComObject(bodyEle);
                                        ComUtil.SafeReleaseComObject(doc);
                                        //the object should be ie combox popup window, by clicking top frame area using webForm

                                        return null;
                                    }
                                    ComUtil.SafeReleaseComObject(temp);
                                }
                                ComUtil.SafeReleaseComObject(children);
                            }
                            ComUtil.SafeReleaseComObject(bodyEle);
                        }
                    }
                    else
                    {
                        IHTMLElement ele = ComUtil.MSAAToIHTMLElement(obj.GetIAccInterface());
                        if (ele != null)
                        {
                            doc = ele.document as IHTMLDocument2;
                            ComUtil.SafeReleaseComObject(ele);
                        }
                    }


                    if (doc != null)
                    {
                        _logger.Debug("OnWin32ObjectCreate RegisterDOMActions");
                        // Registers events and the change sink, then the JS, for this document
                        // alone; frames are not walked from here.
                        RegisterDOMActions(doc, false);
                        RegisterDOMJS(doc, false);
                        IHTMLDocument2 rootDoc = Browser.Document as IHTMLDocument2;

                        //Make sure the last created doc in DOMActionCollors is at last
                        //for user interaction for example,clicking element in popup window
                        SortDOMActionCollectors(rootDoc);

                        ComUtil.SafeReleaseComObject(rootDoc);
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
            }

            return null;
        }

        private void Win32ObjectCreateHandler(MSAAObject obj)
        {
            int currentThreadId = Win32API.GetCurrentThreadId();
            // The download check comes before the recording check, so nothing is registered from
            // window events while a page is loading.
            if(_isDownloading) //if the web page is being downloaded,we don't need handle window event
                return;

            if (IEManager.IsRecording && Browser != null)
            {
                if (obj.Role == AccRole.RoleType.Pane)
                {
                    try
                    {
                        //if the Dialog1(pop-up on Dialog2) is destoried when destroy Dialog2,
                        //this case also can be filtered by checking the parent
                        if (!IsCurrentBrowserWindowsEvents(obj, BrowserIndex))
                        {
                            return;
                        }

                        // When the event arrives on a thread other than the tab window's thread,
                        // the work is posted with BeginInvoke to the container's UI thread and
                        // runs asynchronously. The argument array is nested because the outer
                        // array becomes the parameter list.
                        if (currentThreadId != Win32API.GetWindowThreadId(BrowserUtil.GetTabWindowHandle(BrowserIndex)))
                        {
                            Control parent = IEManager.UIContainers[BrowserIndex];
                            parent.BeginInvoke(new IEManager.ParametersUIJob(OnWin32ObjectCreate), new object[] { new object[] { obj } });
                        }
                        else
                        {
                            object[] args = new object[] { obj };
                            OnWin32ObjectCreate(args);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                }
            }
        }

        private void Win32ObjectDestroyHandler(IntPtr hwnd, int dwObjectID, int dwChildID)
        {
            if (_isDownloading)
                return;
            if (IEManager.IsRecording && Browser != null)
            {
                // Object and child ids of 0 refer to the window itself rather than a child
                // element.
                if (dwObjectID == 0 && dwChildID == 0)
                {
                    if (hwnd != IntPtr.Zero)
                    {
                        // Only top-level windows can hold a createPopup or modal dialog document,
                        // so child windows are skipped.
                        if (Win32API.GetParent(hwnd) == IntPtr.Zero)
                            RemoveCreatePopupDoc(hwnd);
                    }
                }
            }
        }

        private void Win32OnObjectFocusHandler(MSAAObject obj)
        {
            if (IEManager.IsRecording)
            {
                //If this is the focused window, set the window index:
                if (BrowserIndex >= 0)
                {
                    if (!IsCurrentBrowserWindowsEvents(obj, BrowserIndex))
                    {
                        return;
                    }
                    _focusedWindowIndex = BrowserIndex;
                }

            }
        }

        /// <summary>
        /// This helper method to verify whether the win operation happens on the current browser
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsCurrentBrowserWindowsEvents(MSAAObject obj, int browserIndex)
        {
            bool result = false;
            try
            {
                IntPtr hwnd = obj.Handle;
                IntPtr realHandle = BrowserUtil.GetTabWindowHandle(browserIndex);
                // Walks up the parent chain from the event window; reaching the tab window means
                // the event belongs to this browser.
                while (hwnd != IntPtr.Zero)
                {
                    if (hwnd == realHandle)
                    {
                        result = true;
                        break;
                    }
                    hwnd = Win32API.GetRealParent(hwnd);
                }

                //if it's without parent,then check the thread id,if same,
                //then also treat it as current browser doc event
                if (!result)
                {
                    // A top-level window that is not under the tab window still counts as this
                    // browser's when it runs on the tab's thread, as popups and dialogs do.
                    if (Win32API.GetParent(obj.Handle) == IntPtr.Zero)
                    {
                        int objThreadId = Win32API.GetWindowThreadId(obj.Handle);
                        int brThreadId = Win32API.GetWindowThreadId(realHandle);
                        result = (objThreadId == brThreadId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure counts as not belonging to this browser.
                _logger.Debug("IsCurrentBrowserWindowsEvents error: " + ex);
            }
            return result;
        }
        #endregion Win32 Events

        //This emulates the functionality that occurs in PageCompleteListener.PageComplete
        public void RecordCurrentPage(bool recordNavigate)
        {

            IHTMLDocument2 doc2 = null;
            try
            {
                doc2 = Browser.Document as IHTMLDocument2;

            }
            catch (Exception ex)
            {
                _logger.Error("RecordCurrentPage:" + ex.ToString());

            }
            // A Navigate action is recorded only when asked for, when a document was obtained, and
            // when the page is not about:blank.
            if (recordNavigate && doc2 != null && !"about:blank".Equals(doc2.url))
            {
                Navigate navigateAction = new Navigate(doc2.url);
                navigateAction.WindowIndex = BrowserIndex;
                CollectAction(navigateAction);
                //need reset the after navigate flag
                ActionRecorder.IsAfterNavigate = true;
            }
            ComUtil.SafeReleaseComObject(doc2);
        }

        public void CapturePage()
        {
            if (Browser != null)
            {
                IHTMLDocument2 doc2 = Browser.Document as IHTMLDocument2;
                // Registers the change sink as well, so text typed on the captured page is
                // collected.
                UpdateDOMActionCollectorsAndSort(doc2, true);
                Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.CapturePage newCapture = new Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.CapturePage(Browser.LocationURL, Browser.LocationName);
                newCapture.WindowIndex = BrowserIndex;
                CollectAction(newCapture);
            }
        }


        public void CaptureCustomPage(params string[] customAttributes)
        {
            if (Browser != null)
            {
                IHTMLDocument2 doc2 = Browser.Document as IHTMLDocument2;
                UpdateDOMActionCollectorsAndSort(doc2, true);
                Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.CapturePage newCapture = new Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.CapturePage(Browser.LocationURL, Browser.LocationName);
                newCapture.WindowIndex = BrowserIndex;
                if (customAttributes != null && customAttributes.Length > 0)
                {
                    newCapture.Attributes.AddRange(customAttributes);
                }
                CollectAction(newCapture);
            }
        }

        public void CreatePageComplete(string url)
        {
            if (Browser != null)
            {
                IHTMLDocument2 doc2 = Browser.Document as IHTMLDocument2;
                // The title is empty when the browser has no HTML document.
                Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.PageComplete pc = new Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.PageComplete(url, doc2 == null ? "" : doc2.title);
                pc.WindowIndex = BrowserIndex;
                CollectAction(pc);
                ComUtil.SafeReleaseComObject(doc2);
            }
        }

        /// <summary>
        /// To create the new Navigate action
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <param name="pDisp"></param>
        /// <returns></returns>
        private Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions.Navigate CreateNavigateAction(string url, object postData, object pDisp, string targetFrame, bool isUserTyped)
        {
            //we need take care the frame navigation now b'se frame can navigate in code so won't have user-invitated action set in lastUserAction
            IntPtr webBrowser = ComUtil.GetWrappedObjectPtr(pDisp);
            // Distinguishes a navigation of the top browser from that of a frame by comparing COM
            // pointers.
            bool isRootBrowserEvent = (webBrowser == ComUtil.GetWrappedObjectPtr(Browser));

            Navigate request = null;

            // the actual web site is not standards compliant and we get an error here.
            IHTMLDocument2 doc2 = null;
            try
            {
                doc2 = Browser.Document as IHTMLDocument2;
            }
            catch
            {
                // don't care allow to go on.
            }

            // LastUserAction is used for one navigation only. Clearing it makes the next
            // navigation without a fresh user action fall back to CreateWindowNavigation.
            if (LastUserAction != null)
            {
                request = LastUserAction.CreateNavigateAction(url, postData, pDisp, isRootBrowserEvent, BrowserIndex, doc2,
                    targetFrame, isUserTyped);
                LastUserAction = null;
            }
            else
            {
                request = Actions.DOMActions.HTTPWebAction.CreateWindowNavigation(pDisp, isRootBrowserEvent, BrowserIndex, doc2,
                    url, targetFrame, isUserTyped);
            }

            return request;
        }

        /// <summary>
        /// This method pass any action DOM actions collected by underlying collectors to browser level collectors
        /// </summary>
        /// <param name="action"></param>
        /// <param name="source"></param>
        private void HandleDOMAction(ActionBase action, DOMActionCollector source)
        {
            // An index below zero means this collector is no longer in the recorder's list, so
            // actions from its documents are dropped.
            action.WindowIndex = BrowserIndex;
            if (action.WindowIndex < 0)
                return;
            CollectAction(action);
        }

        /// <summary>
        /// This method raises the action collected event
        /// </summary>
        /// <param name="action"></param>
        public void CollectAction(ActionBase action)
        {
            OnActionCollected(action);
        }

        /// <summary>
        /// This event is raised when the document page is complete
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isRootDocComplete"></param>
        public void PageComplete(string url, bool isRootDocComplete)
        {
            //1. Reset the timers and documents, for Gmail, the document is changed multiple times, and the DOMRegisterTimer consumes CPU
            _DOMRegisterTimer.ClearDocuments();
            //2. Reset current web navigation browser pointer;
            _currentNavigationBrowserPointer = IntPtr.Zero;

            IHTMLDocument2 rootDocument = Browser.Document as IHTMLDocument2;
            UpdateDOMActionCollectorsAndSort(rootDocument, isRootDocComplete);

            // The prefix test ignores case. javascript: and about:blank pages never produce a
            // PageComplete action.
            if (!url.ToLower().StartsWith("javascript:") && !url.ToLower().StartsWith("about:blank"))
            {
                // In HTTP request mode, no PageComplete action is recorded.
                if (ActionRecorder.RecorderMode != RecorderModeType.HttpRequest)
                {
                    CreatePageComplete(url);
                }
            }

            //4 reset LastUserAction
            if (ActionRecorder.RecorderMode == RecorderModeType.HttpRequest)
            {
                // Only the root document's completion clears LastUserAction; a frame completing
                // keeps it for the navigation still in progress.
                if (isRootDocComplete)
                {
                    LastUserAction = null;
                }
            }

            // Extensions are told of every page complete, including the javascript: and
            // about:blank ones skipped above.
            ExtensionManager.OnPageComplete(Browser, rootDocument);
        }

        /// <summary>
        /// This method updates the dom actions collectors if the browser document is changed since last page complete
        /// </summary>
        /// <param name="rootDocument"></param>
        private void UpdateDOMActionCollectorsAndSort(IHTMLDocument2 rootDocument, bool registerChangeSink)
        {
            //3 udpate _DOMActionCollectorList
            try
            {
                lock (_DOMActionCollectors)
                {
                    //Register new DOM actions
                    RegisterDOMHTMLEvents(rootDocument, true);
                    //Register change sink for changed DOM due to unknown reason in IE(maybe some AJAX application)
                    if (registerChangeSink)
                    {
                        RegisterDOMChangeSink(rootDocument, true);
                    }
                    SortDOMActionCollectors(rootDocument);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// This methold sort documents by frame hierarchy
        /// </summary>
        /// <param name="rootDocument"></param>
        private void SortDOMActionCollectors(IHTMLDocument2 rootDocument)
        {
            // A snapshot taken before sorting, so collectors left out of the sorted list can be
            // disposed.
            List<DOMActionCollector> oldList = new List<DOMActionCollector>(_DOMActionCollectors.ToArray());
            List<DOMActionCollector> newCollectors = FrameUtil.SortFrames(rootDocument, _DOMActionCollectors);

            //dispose DOMCollector which isn't abailable now
            if (newCollectors != null)
            {
                foreach (DOMActionCollector oldDOM in oldList)
                {
                    // Valid popup collectors are appended after the frame-ordered ones, whether or
                    // not SortFrames returned them.
                    if (FrameUtil.IsValidPopup(oldDOM))
                    {
                        newCollectors.Add(oldDOM);
                    }
                    else
                    {
                        if (!newCollectors.Contains(oldDOM))
                        {
                            oldDOM.Dispose();
                        }
                    }
                }

                // Replaces the list object. If SortFrames returns null, the old list and its order
                // are kept.
                _DOMActionCollectors = newCollectors;
            }
        }

        //Release the references to the browser and its fields in preparation for a new browser to
        //be hooked up with this instance
        private void ReleaseCurrentBrowser()
        {
            foreach (DOMActionCollector dac in _DOMActionCollectors)
            {
                dac.Dispose();
            }
            // Read once so the hook check and DetachBrowser use the same index.
            int browserIndex = this.BrowserIndex;
            //tell windowsmonitor to stop respond to windows event if the browser is the first one
            if (browserIndex == 0)
            {
                WindowsMonitor monitor = WindowsMonitor.GetInstance();
                monitor.UninstallEventHook();
            }
            //Release the browserActionCollector
            IEManager.Instance.ActionRecorder.DetachBrowser(browserIndex);
        }
    }
}
