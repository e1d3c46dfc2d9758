/*
 * Plays back recorded actions against one browser instance, found by its position in the action
 * player's browser collection. It hooks the browser's navigation, document, download and quit
 * events and a shared window monitor's create, destroy and focus events. From these it keeps a
 * list of DOMActionPlayer objects, one per document, frame or popup, in frame order. RunAction
 * dispatches each action. A page-complete action starts a background thread that blocks on a
 * ManualResetEvent until PageComplete, driven by DocumentComplete, records a matching URL and
 * signals. A DOM action goes to the DOMActionPlayer at its document index. Navigation start and
 * end times in milliseconds give the last response time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Threading;
using SHDocVw;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Playback
{
    /// <summary>
    /// One instance exists per entry of the action player's BrowserActionPlayerCollection, and its
    /// position there is its browser index, so every browser lookup below follows that position.
    /// </summary>
    public class BrowserActionPlayer
    {
        #region Variables

        #region Private Variables

        private static ILog _logger = LogManager.GetLogger(typeof(BrowserActionPlayer));
        private List<DOMActionPlayer> _domActionPlayers;
        private ResultBase _actionResult = new ResultBase();
        /// <summary>
        /// The page-complete action being waited on; written by RunAction and read by the waiting
        /// thread through IsPageComplete.
        /// </summary>
        private PageComplete _currentPageComplete;
        /// <summary>
        /// URLs of completed pages, newest first, guarded by the list's SyncRoot; cleared when a
        /// new top-level navigation starts and cut back whenever a wait matches.
        /// </summary>
        private List<string> _completedURL = new List<string>();
        /// <summary>
        /// COM pointer of the browser or frame whose NavigateComplete2 fired first since the last
        /// PageComplete; zero means no navigation is being tracked.
        /// </summary>
        private IntPtr _currentNavigationBrowserPointer = IntPtr.Zero;
        /// <summary>
        /// Static, so it is shared by all players; the focus handler of whichever player last
        /// received a matching focus event writes its index here.
        /// </summary>
        private static int _focusedWindowIndex = 0;
        private static PageComplete _lastPageComplete;
        /// <summary>
        /// Holds this player's index while its wait thread runs and -1 once the page-complete
        /// result has been fired.
        /// </summary>
        private static int _lastWaitForPageWindowIndex = -1;
        /// <summary>
        /// Manual reset: PageComplete sets it after recording a URL, and IsPageComplete resets it
        /// when no recorded URL matches, so the wait thread blocks until the next completed page.
        /// </summary>
        private ManualResetEvent _pageReady;
        /// <summary>
        /// Both timestamps are in milliseconds; an end value of 0 means the current navigation has
        /// not completed yet.
        /// </summary>
        private long _browserBeginNavigation = 0;
        private long _browserEndNavigation = 0;
        private bool _removeCreatePopupDocReEnterGuarded = false;

        /// <summary>
        /// True between DownloadBegin and DownloadComplete; the window monitor handlers ignore
        /// events and the already-complete shortcut is skipped while it is set.
        /// </summary>
        private bool _isDownloading = false;

        private delegate void UIJob();
        private IntPtr _tabHandle = IntPtr.Zero;
        /// <summary>
        /// The exact object whose events were hooked, kept so that unregistering detaches from the
        /// same instance even if the index-based lookup would now return another browser.
        /// </summary>
        private SHDocVw.WebBrowserClass _registeredBrowser;

        #endregion //Private Variables

        #region Internal Variables

        #endregion //Internal variables

        #endregion //Variables

        #region Constructor

        public BrowserActionPlayer()
        {
            _domActionPlayers = new List<DOMActionPlayer>();
            // Starts unsignaled, so the first wait blocks until some page completes.
            _pageReady = new ManualResetEvent(false);
        }


        #endregion //Constructor

        #region Properties

        /// <summary>
        /// Resolved afresh on each read from the current browser index.
        /// </summary>
        public SHDocVw.WebBrowserClass Browser
        {
            get { return IEManager.GetBrowserByIndex(this.BrowserIndex); }
        }

        public IntPtr BrowserPtr
        {
            get
            {
                return IEManager.GetBrowserPtrByIndex(this.BrowserIndex);
            }
        }

        public List<DOMActionPlayer> DOMActionPlayers
        {
            get { return _domActionPlayers; }
        }

        /// <summary>
        /// IndexOf gives -1 once this player is no longer in the collection; the focus handler
        /// checks for that.
        /// </summary>
        public int BrowserIndex
        {
            get
            {
                return IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.IndexOf(this);
            }
        }

        public static int FocusedWindowIndex
        {
            get { return BrowserActionPlayer._focusedWindowIndex; }
        }

        #endregion //Properties
        #region Method

        /// <summary>
        /// Removes the injected scripts of each player but keeps the players in the list.
        /// </summary>
        private void UnRegisterDOMActionPlayers()
        {
            foreach (DOMActionPlayer player in this.DOMActionPlayers)
            {
                player.UnRegisterJS();
            }
        }

        /// <summary>
        /// The monitor is a single shared instance, so each player adds its own handlers, and each
        /// handler filters events by this player's browser index.
        /// </summary>
        private void RegisterObjectChangeHandler()
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            monitor.OnObjectCreate += Win32OnObjectCreateHandler;
            monitor.OnObjectDestroy += Win32ObjectDestroyHandler;
            monitor.OnObjectFocus += Win32OnObjectFocusHandler;
            monitor.Start(true);
        }

        /// <summary>
        /// Only the handlers are detached; the shared monitor is not stopped here.
        /// </summary>
        private void UnRegisterObjectChangeHandler()
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            monitor.OnObjectCreate -= Win32OnObjectCreateHandler;
            monitor.OnObjectDestroy -= Win32ObjectDestroyHandler;
            monitor.OnObjectFocus -= Win32OnObjectFocusHandler;
        }

        /// <summary>
        /// Hooks the events of the browser and the windows monitor, and registers the players of the page already loaded.
        /// </summary>
        public void RegisterBrowserEvents()
        {
            _registeredBrowser = Browser;
            if (_registeredBrowser != null)
            {
                _registeredBrowser.BeforeNavigate2 += new DWebBrowserEvents2_BeforeNavigate2EventHandler(WebBrowserBeforeNavigate);
                _registeredBrowser.NavigateComplete2 += new DWebBrowserEvents2_NavigateComplete2EventHandler(WebBrowserNavigateComplete2);
                _registeredBrowser.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(WebBrowserDocumentComplete);
                _registeredBrowser.DownloadBegin += new DWebBrowserEvents2_DownloadBeginEventHandler(WebBrowserDownloadBegin);
                _registeredBrowser.DownloadComplete += new DWebBrowserEvents2_DownloadCompleteEventHandler(WebBrowserDownloadComplete);
                _registeredBrowser.DWebBrowserEvents_Event_Quit += new DWebBrowserEvents_QuitEventHandler(WebBrowserQuit);
            }
            RegisterObjectChangeHandler();
            // Registers the document that is already loaded, with all its frames and with forced
            // script registration, so playback can start without waiting for a navigation.
            if (_registeredBrowser != null && _registeredBrowser.Document is IHTMLDocument2)
            {
                RegisterDOMActionPlayer(_registeredBrowser);
            }
        }

        /// <summary>
        /// Unhooks the events hooked by RegisterBrowserEvents and the scripts of the players.
        /// </summary>
        public void UnregisterBrowserEvents()
        {
            if (_registeredBrowser != null)
            {
                // Removing a freshly created delegate works because delegate equality compares
                // target and method.
                _registeredBrowser.BeforeNavigate2 -= new DWebBrowserEvents2_BeforeNavigate2EventHandler(WebBrowserBeforeNavigate);
                _registeredBrowser.NavigateComplete2 -= new DWebBrowserEvents2_NavigateComplete2EventHandler(WebBrowserNavigateComplete2);
                _registeredBrowser.DocumentComplete -= new DWebBrowserEvents2_DocumentCompleteEventHandler(WebBrowserDocumentComplete);
                _registeredBrowser.DownloadBegin -= new DWebBrowserEvents2_DownloadBeginEventHandler(WebBrowserDownloadBegin);
                _registeredBrowser.DownloadComplete -= new DWebBrowserEvents2_DownloadCompleteEventHandler(WebBrowserDownloadComplete);
                _registeredBrowser.DWebBrowserEvents_Event_Quit -= new DWebBrowserEvents_QuitEventHandler(WebBrowserQuit);
                // Cleared so that a second unregister skips the browser events.
                _registeredBrowser = null;
            }
            UnRegisterObjectChangeHandler();
            UnRegisterDOMActionPlayers();
        }

        #region BHO Event

        /// <summary>
        /// Returns true only when the browser major version is 11 or higher, the document has no
        /// documentElement, and the URL contains both "OA_HTML" and "RF.jsp"; any exception is
        /// logged and treated as false.
        /// </summary>
        private bool needFilterOutEBSPage(IWebBrowser2 browser, IHTMLDocument2 doc2)
        {

            IHTMLElement root = null;
            try
            {
                root = (IHTMLElement)((IHTMLDocument3)doc2).documentElement;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    if (root == null)
                    {
                        //hacking for EBS "OA_HTML/RF.jsp" page
                        string url = browser.LocationURL;
                        if (url != null && url.Contains("OA_HTML") && url.Contains("RF.jsp"))
                        {
                            _logger.Debug("WebBrowserNavigateComplete2 needFilterOutEBSPage return true: root==null");
                            return true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error("needFilterOutEBSPage", ex);
            }
            finally
            {
                // The root element is released on every path, including the early return.
                ComUtil.SafeReleaseComObject(root);
            }
            return false;
        }

        /// \param pDisp Pointer to the interface (IDispatch or IWebBrowser2) that received the event. (read-only, VT_DISPATCH)
        /// \param URL Address of main or frameset frame. (read-only, VT_VARIANT | VT_BYREF,String) The URL is fully qualified and always indicates the requested protocol handler.
        /// The URL for an HTML page always begins with "http:" and the URL for a file always begins with "file:".
        private void WebBrowserNavigateComplete2(Object pDisp, ref Object url)
        {
            // Only the first NavigateComplete2 after a PageComplete is recorded, so frames that
            // finish navigating later do not replace the browser or frame that began this
            // navigation.
            if (_currentNavigationBrowserPointer == IntPtr.Zero)
            {
                _currentNavigationBrowserPointer = ComUtil.GetWrappedObjectPtr(pDisp);
            }

            IWebBrowser2 browser = pDisp as IWebBrowser2;

            IHTMLDocument2 doc2 = (browser.Document as IHTMLDocument2);
            if (doc2 != null)
            {
                // A filtered page gets no scripts registered at this point.
                if (this.needFilterOutEBSPage(browser, doc2))
                {
                    return;
                }
                // Scripts are injected as soon as navigation completes, before DocumentComplete,
                // for this document only and without walking its frames.
                RegisterDOMJS(doc2);
            }
        }

        private void WebBrowserDocumentComplete(object pDisp, ref object URL)
        {
            _logger.Debug("WebBrowserDocumentComplete URL=" + URL);
            SHDocVw.IWebBrowser2 webBrowser = pDisp as SHDocVw.IWebBrowser2;
            String stringURL = URL == null ? "" : URL.ToString();
            IntPtr ptr = ComUtil.GetWrappedObjectPtr(pDisp);

            // Example: a top-level DocumentComplete while a navigation is tracked ends the page; a
            // top-level one with no tracked navigation is ignored; a frame's DocumentComplete ends
            // the page only when that frame started the tracked navigation, as in a frame-only
            // navigation.
            bool isMainPage = (ptr == this.BrowserPtr);
            bool isEmpty = (this._currentNavigationBrowserPointer == IntPtr.Zero);
            bool isSamePage = ((!isMainPage) && (ptr == this._currentNavigationBrowserPointer));

            if ((isMainPage && (!isEmpty)) || isSamePage)
            {
                PageComplete(stringURL);
            }
         }

        /// \param pDisp Pointer to the interface (IDispatch or IWebBrowser2) that received the event. (read-only, VT_DISPATCH)
        private void RegisterDOMActionPlayer(Object pDisp)
        {
            // Registers the document with all its frames and forced scripts, then orders the
            // players by frame order.
            IWebBrowserApp webBrowser = pDisp as IWebBrowserApp;
            IHTMLDocument2 document = (webBrowser.Document as IHTMLDocument2);
            RegisterDOMActionPlayer(document, true, true);
            SortDOMActionPlayers(document);
        }

        private void WebBrowserBeforeNavigate(Object pDisp, ref Object URL, ref Object Flags, ref Object TargetFrameName, ref Object PostData, ref Object Headers, ref bool Cancel)
        {
            string navigatedURL = URL.ToString();
            // With no tracked navigation this is a new one: the timer restarts and old completed
            // URLs are dropped so that they cannot satisfy the next page-complete wait.
            if (_currentNavigationBrowserPointer == IntPtr.Zero)
            {
                SetStartNavigationTimestamp();
                this._completedURL.Clear(); //Test case: Home -> Navigation tab call a modal dialog -> click the image to Sales Activities
            }
            else if (this._currentNavigationBrowserPointer == ComUtil.GetWrappedObjectPtr(pDisp))
            {
                SetStartNavigationTimestamp();
            }
        }

        private void WebBrowserDownloadBegin()
        {
            _isDownloading = true;
        }

        private void WebBrowserDownloadComplete()
        {
            _isDownloading = false;
        }

        /// \param Cancel Enables clients to cancel the close of the current WebBrowser control.
        public void WebBrowserQuit(ref Boolean Cancel)
        {
            // Extensions are told first, while the Browser lookup by index still resolves; then
            // the players are disposed and the browser is detached.
            ExtensionManager.OnQuit(this.Browser);
            ReleaseCurrentBrowser();
            return;
        }

        #endregion //BHO Event

        /// <summary>
        /// Refreshes the root document and its frames without forcing script registration, then
        /// restores frame order.
        /// </summary>
        private void UpdateDOMActionPlayersAndSort(IHTMLDocument2 rootDocument)
        {
            RegisterDOMActionPlayer(rootDocument, true);
            SortDOMActionPlayers(rootDocument);
        }

        /// <summary>
        /// SortFrames returns a new ordering or null, and null leaves the list as it is. Players
        /// that SortFrames did not include are checked against a snapshot taken first: valid popups
        /// are added after the frame-ordered players, and the rest are disposed. The final order
        /// sets the DocumentIndex that RunDOMAction uses.
        /// </summary>
        private void SortDOMActionPlayers(IHTMLDocument2 rootDocument)
        {
            lock (_domActionPlayers)
            {
                List<DOMActionPlayer> sourDOMActionPlayers = new List<DOMActionPlayer>(_domActionPlayers.ToArray());
                List<DOMActionPlayer> newSortedDomActionPlayers = FrameUtil.SortFrames(rootDocument, _domActionPlayers);
                if (newSortedDomActionPlayers != null)
                {
                    foreach (DOMActionPlayer aplayer in sourDOMActionPlayers)
                    {
                        if (FrameUtil.IsValidPopup(aplayer))
                        {
                            newSortedDomActionPlayers.Add(aplayer);
                        }
                        else 
                        {
                            if (!newSortedDomActionPlayers.Contains(aplayer))
                            {
                              aplayer.Dispose();
                            }
                        }
                    }
                    // Swapping the reference publishes the new order, and from here on document
                    // indexes refer to this list.
                    _domActionPlayers = newSortedDomActionPlayers;
                }
            }
        }
        
        #region RegisterDOMActionPlayer

        /// <summary>
        /// Public path used on page completion and window creation; scripts are registered without
        /// forcing.
        /// </summary>
        public void RegisterDOMActionPlayer(IHTMLDocument2 doc2, bool registerFrames)
        {
            RegisterDOMActionPlayer(doc2, registerFrames, false);
        }


        public void RegisterDOMJS(IHTMLDocument2 doc2)
        {
            RegisterDOMActionPlayer(doc2, false, true);
        }

        /// <summary>
        /// Scans the players once. The first player whose document is no longer valid is remembered
        /// as a free slot. A player holding an equal document gets the new document object and its
        /// scripts, and the scan stops there. With no match, the free slot is reused, or a new
        /// player is appended. Example: [A(other doc), B(invalid)] with no match reuses B instead
        /// of adding a third player.
        /// </summary>
        private void RegisterDOMActionPlayer(IHTMLDocument2 doc2, bool registerFrames, bool forceRegisterJavascript)
        {
            if (doc2 == null) return;
            if (!FrameUtil.IsValidDoc(doc2))
            {
                return;
            }

            string docURL = doc2.url == null ? "" : doc2.url;

            // A C# lock is reentrant on the same thread, so the recursive frame calls below take
            // it again without blocking.
            lock (_domActionPlayers)
            {
                bool docExist = false;
                DOMActionPlayer emptyActionPlayer = null;

                for (int i = 0; i < _domActionPlayers.Count; i++)
                {
                    DOMActionPlayer player = _domActionPlayers[i];
                    if (!FrameUtil.IsValidDoc(player.Document))
                    {
                        if (emptyActionPlayer == null)
                        {
                            emptyActionPlayer = player;
                        }
                        continue;
                    }
                    
                    if (FrameUtil.IsDocumentEqual(player.Document, doc2))
                    {
                        docExist = true;
                        player.Document = doc2;
                        player.RegisterJS(forceRegisterJavascript);
                        break;
                    }
                }

                if (!docExist)
                {
                    if (emptyActionPlayer == null)
                    {
                        emptyActionPlayer = new DOMActionPlayer(doc2, this);
                        _domActionPlayers.Add(emptyActionPlayer);
                    }

                    emptyActionPlayer.Document = doc2;
                    emptyActionPlayer.RegisterJS(forceRegisterJavascript);
                }

                // Frames are visited by index, and each frame document is registered recursively
                // with the same flags; a frame whose document cannot be read gives null, which the
                // recursive call returns on.
                if ((doc2.frames != null) && registerFrames)
                {
                    IHTMLFramesCollection2 frameCollection = doc2.frames;
                    for (int i = 0; i < frameCollection.length; i++)
                    {
                        Object frameIndex = i;
                        IHTMLWindow2 frame = frameCollection.item(ref frameIndex) as IHTMLWindow2;

                        IHTMLDocument2 iframeDoc = ComUtil.getFrameDocument(frame);
                        RegisterDOMActionPlayer(iframeDoc, true, forceRegisterJavascript);

                        ComUtil.SafeReleaseComObject(frame);
                    }
                    ComUtil.SafeReleaseComObject(frameCollection);
                }
            }
        }
        #endregion//RegisterDOMActionPlayer

        #region RunAction

        /// <summary>
        /// A new result object is created on each call. Page-complete and capture-page actions
        /// return null because their result is delivered through FireResult. Every other action
        /// returns the result, marked failed with the exception message if anything throws.
        /// </summary>
        public ResultBase RunAction(ActionBase action)
        {
            _actionResult = new ResultBase();
            _actionResult.Source = action;
            try
            {
                if (action is PageComplete)
                {
                    try
                    {
                        _currentPageComplete = action as PageComplete;
                        _lastPageComplete = _currentPageComplete;
                        // The wait runs on its own thread so RunAction returns at once; null is
                        // returned even if starting the thread fails.
                        Thread t = new Thread(WaitForPageComplete);
                        t.Start();
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("page complete error", ex);
                    }
                    return null;
                }
                else if (action is CapturePage)
                {
                    // The fresh result is fired right away with no page work.
                    IEManager.Instance.ActionPlayer.FireResult(this._actionResult);
                    return null;
                }
                else if (action is DOMAction)
                {
                    WebBrowserClass browser = null;
                    IntPtr tabHandle = IntPtr.Zero;
                    // The target tab is activated when it can be found; otherwise the DOM action
                    // is still attempted.
                    if (BrowserUtil.TryGetBrowserAndHandle(action.WindowIndex, out browser, out tabHandle))
                    {
                        BrowserUtil.SetActiveTab(tabHandle, action.WindowIndex);
                    }

                    // False when the document index is out of range or the DOM player reports
                    // failure; the message is stored under the action's name.
                    if (!this.RunDOMAction(action as DOMAction))
                    {
                        _actionResult.IsSuccess = false;
                        _actionResult.Result.Add(action.Name, "Can't playback event: \r\n" + action.Name);
                    }
                }
                else
                {
                    action.Run();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _actionResult.ErrorMessage = ex.Message;
                _actionResult.IsSuccess = false;
            }
            return _actionResult;
        }

        /// <summary>
        /// Example: begin 1,000,000 ms and end 1,000,850 ms give 850. Returns 0 while a navigation
        /// is still running, because the start timestamp clears the end one.
        /// </summary>
        public long GetLastResponseTime()
        {
            if(0 == _browserEndNavigation || 0 == _browserBeginNavigation) return 0;
            return this._browserEndNavigation - this._browserBeginNavigation;
        }

        /// <summary>
        /// Runs on the background thread started by RunAction. Each pass checks the recorded URLs;
        /// when none match, IsPageComplete has reset the event and WaitOne blocks until
        /// PageComplete records another URL. The loop has no time limit and ends only when
        /// IsPageComplete returns true.
        /// </summary>
        private void WaitForPageComplete()
        {
            _lastWaitForPageWindowIndex = this.BrowserIndex;
            string url = _currentPageComplete.URL;
            bool wait = true;

            while (wait)
            {
                if (!this.IsPageComplete(_currentPageComplete))
                {
                    _pageReady.WaitOne();
                }
                else
                {
                    wait = false;
                    this.FirePageCompleteResult();
                }
            }
        }

        /// <summary>
        /// An empty expected URL passes as soon as any page has completed, and the list is cleared.
        /// Otherwise the list is searched from the newest entry with URLUtil.TestURL and the
        /// action's match type. A match removes that entry and every older one. Example: [c, b, a]
        /// with b matching at index 1 leaves [c]. When nothing matches, the event is reset inside
        /// the lock, so a URL inserted by PageComplete cannot be lost between the check and the
        /// reset.
        /// </summary>
        private bool IsPageComplete(PageComplete p)
        {
            int index = -1;
            lock (((ICollection)_completedURL).SyncRoot)
            {
                if (string.IsNullOrEmpty(p.URL) && _completedURL.Count > 0)
                {
                    _completedURL.Clear();
                    return true;
                }

                for (int i = 0; i < _completedURL.Count; i++)
                {
                    if (URLUtil.TestURL(_completedURL[i], _currentPageComplete.URL, p.MatchType))
                    {
                        index = i;
                        _logger.Debug("URL found :" + _currentPageComplete.URL + " at index: " + index.ToString());
                        break;
                    }
                }

                if (index != -1)
                {
                    if (index <= _completedURL.Count - 1) this._completedURL.RemoveRange(index, _completedURL.Count - index);
                }

                if (index == -1)
                {
                    _pageReady.Reset();
                }

                // With PassIfPageAlreadyComplete, a browser that is not downloading and reports
                // READYSTATE_COMPLETE passes even without a URL match.
                if (p.PassIfPageAlreadyComplete)
                {
                    if ((!this._isDownloading) && (this.Browser != null) && this.Browser.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE)
                    {
                        return true;
                    }
                }
            }
            return index == -1 ? false : true;
        }

        /// <summary>
        /// DocumentIndex must lie in [0, Count) of the current sorted list; the action's
        /// WindowIndex is overwritten with this player's index before it is delegated.
        /// </summary>
        private bool RunDOMAction(DOMAction action)
        {
            bool flag = false;
            if ((action.DocumentIndex >= 0) && (action.DocumentIndex < _domActionPlayers.Count))
            {
                action.WindowIndex = BrowserIndex;
                flag = _domActionPlayers[action.DocumentIndex].RunAction(action);
            }
            return flag;
        }

        #endregion //RunAction

        #region Helper

        /// <summary>
        /// Fires the result object that RunAction created for the page-complete action that started
        /// the wait.
        /// </summary>
        private void FirePageCompleteResult()
        {
            _lastWaitForPageWindowIndex = -1;
            IEManager.Instance.ActionPlayer.FireResult(_actionResult);
        }

        /// <summary>
        /// Clears the tracked navigation pointer before any filtering, so even a filtered URL ends
        /// the navigation; filtered URLs are never recorded. If reading the document throws,
        /// nothing is recorded and no waiter is woken. Otherwise the scroll position is reset, the
        /// players are refreshed and sorted, the URL is recorded and signalled, the end time is
        /// stored, the document gets focus, and extensions are notified.
        /// </summary>
        private void PageComplete(String url)
        {
            this._currentNavigationBrowserPointer = IntPtr.Zero;

            if (needFilterOutJDEWindow(url))
            {
                return;
            }

            IHTMLDocument2 document = null;
            
            try
            {
                document = Browser.Document as IHTMLDocument2;
            }
            catch (Exception ex)
            {
                _logger.Error("PageComplete:" + url, ex);
                return;
            }

            IHTMLElement2 element2 = document == null ? null : document.body as IHTMLElement2;
            if (element2 != null)
            {
                element2.scrollTop = 0;
                element2.scrollLeft = 0;
                ComUtil.SafeReleaseComObject(element2);
            }

            if (document != null)
            {
                UpdateDOMActionPlayersAndSort(document);
            }

            lock (((ICollection)_completedURL).SyncRoot)
            {
                // Inserting at the front keeps the newest URL first, which IsPageComplete relies
                // on when it drops a match and everything older.
                _completedURL.Insert(0, url);
                _logger.Debug("BrowserIndex: " + BrowserIndex);
                _logger.Debug("URL added:" + url);
                _pageReady.Set();
            }

            SetEndNavigationTimestamp();

            IHTMLDocument4 doc4 = document as IHTMLDocument4;
            if (doc4 != null)
            {
                doc4.focus();
            }

            ExtensionManager.OnPageComplete(this.Browser, document);
        }

        private void SetStartNavigationTimestamp()
        {
            // Ticks divided by TicksPerMillisecond give local clock time in milliseconds; clearing
            // the end time marks the navigation as still running.
            this._browserBeginNavigation = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            this._browserEndNavigation = 0;
        }

        private void SetEndNavigationTimestamp()
        {
            this._browserEndNavigation = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Disposes every player but leaves them in the list. The index is read once and used both
        /// for the hook check and for DetachBrowser; only the player at index 0 uninstalls the
        /// shared monitor's event hook.
        /// </summary>
        private void ReleaseCurrentBrowser()
        {
            foreach (DOMActionPlayer player in _domActionPlayers)
            {
                player.Dispose();
            }
            int browserIndex = this.BrowserIndex;
            if (0 == browserIndex)
            {
                WindowsMonitor monitor = WindowsMonitor.GetInstance();
                monitor.UninstallEventHook();
            }
            IEManager.Instance.ActionPlayer.DetachBrowser(browserIndex);
        }

        #endregion //Helper

        #region Win32OnObjectCreate

        /// <summary>
        /// The argument is an object[] whose first element is the MSAAObject. Without an accessible
        /// interface, the document is taken from the window handle and skipped if its body holds
        /// exactly one select element. With one, the accessible is mapped to an element and its
        /// document, and close or cleanup service URLs are filtered out. Any remaining document is
        /// registered without frames and the list is re-sorted against the root document. The
        /// MSAAObject is always disposed.
        /// </summary>
        private object OnWin32ObjectCreate(object msaaObj)
        {
            object[] objarray = msaaObj as object[];
            MSAAObject obj = objarray[0] as MSAAObject;
            try
            {
                IHTMLDocument2 doc2 = null;
                if (obj.GetIAccInterface() == null)
                {
                    doc2 = ComUtil.GetDocumentFromHandle(obj.Handle) as IHTMLDocument2;
                    IHTMLElement body = doc2.body;
                    if (doc2 != null && body != null)
                    {
                        IHTMLElementCollection childrens = body.children as IHTMLElementCollection;
                        if (childrens != null && childrens.length == 1)
                        {
                            object child = childrens.item(0, 0);
                            if (child is IHTMLSelectElement)
                            {
                                ComUtil.SafeReleaseComObject(child);
                                ComUtil.SafeReleaseComObject(childrens);
                                ComUtil.SafeReleaseComObject(body);
                                ComUtil.SafeReleaseComObject(doc2);
                                return null;
                            }
                            ComUtil.SafeReleaseComObject(child);
                        }
                        ComUtil.SafeReleaseComObject(childrens);
                    }
                    ComUtil.SafeReleaseComObject(body);
                }
                else
                {
                    IHTMLElement element = ComUtil.MSAAToIHTMLElement(obj.GetIAccInterface());
                    if (element != null)
                    {
                        doc2 = element.document as IHTMLDocument2;
                        _logger.Debug("OnWin32ObjectCreate doc2:" + doc2.url);
                        ComUtil.SafeReleaseComObject(element);

                        if (needFilterOutJDEWindow(doc2.url))
                        {
                            ComUtil.SafeReleaseComObject(doc2);
                            doc2 = null;
                        }
                    }
                }

                if (doc2 != null)
                {
                    RegisterDOMActionPlayer(doc2, false);

                    IHTMLDocument2 rootDocument = Browser.Document as IHTMLDocument2;
                    _logger.Debug("OnWin32ObjectCreate rootDocument:" + rootDocument.url);
                    SortDOMActionPlayers(rootDocument);
                    ComUtil.SafeReleaseComObject(rootDocument);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
            finally
            {
                obj.Dispose();
            }
            return null;
        }

        /// <summary>
        /// A cheap substring test runs first, then the parsed absolute path must equal one of two
        /// exact paths. Example: ".../jde/JASMafletMafCleanUp.mafService?x=1" gives true, while
        /// "/other/JASMafletMafCleanUp.mafService" passes the substring test but fails the path
        /// test. A null or unparsable URL is logged and gives false.
        /// </summary>
        private bool needFilterOutJDEWindow(string url)
        {
            try
            {
                if (url.Contains("/JASMafletMafBrowserClose.mafService")
                    || url.Contains("/JASMafletMafCleanUp.mafService"))
                {
                    _logger.Debug("Hacking for JDE: PageComplete: url=" + url);
                    Uri uri = new Uri(url);
                    if (String.Equals(uri.AbsolutePath, "/jde/JASMafletMafBrowserClose.mafService")
                        || String.Equals(uri.AbsolutePath, "/jde/JASMafletMafCleanUp.mafService"))
                    {
                        _logger.Debug("Hacking for JDE: needFilterOutJDEWindow: BrowserIndex=" + BrowserIndex);
                        _logger.Debug("Hacking for JDE: needFilterOutJDEWindow: return true.");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Hacking for JDE: needFilterOutJDEWindow:" + url, ex);
            }
            return false;
        }

        /// <summary>
        /// Ignores the event while downloading, outside playback, without a browser, for anything
        /// other than a pane, or when it does not belong to this browser.
        /// </summary>
        private void Win32OnObjectCreateHandler(MSAAObject obj)
        {
            if (this._isDownloading == true)
            {
                return;
            }
            if (IEManager.IsPlaybacking == false || this.Browser == null)
            {
                return;
            }
            if (obj.Role != AccRole.RoleType.Pane)
            {
                return;
            }
            if (!BrowserActionCollector.IsCurrentBrowserWindowsEvents(obj, this.BrowserIndex))
            {
                return;
            }
            // On the thread that owns the tab window the work runs at once; otherwise it is queued
            // asynchronously on that browser's UI container. In both cases OnWin32ObjectCreate
            // receives an object[] holding the MSAAObject, because BeginInvoke spreads the outer
            // array into the delegate's single parameter.
            if (Win32API.GetCurrentThreadId() == Win32API.GetWindowThreadId(BrowserUtil.GetTabWindowHandle(BrowserIndex)))
            {
                object[] args = new object[1];
                args[0] = obj;
                OnWin32ObjectCreate(args);
            }
            else
            {
                object[] args = new object[1];
                args[0] = new object[] { obj };
                Control form = IEManager.UIContainers[BrowserIndex];
                form.BeginInvoke(new IEManager.ParametersUIJob(OnWin32ObjectCreate), args);
            }
        }

        /// <summary>
        /// Only whole-window destroy events, with object and child ids of 0, for top-level windows
        /// that have no parent remove the player of a popup-created document with that handle.
        /// </summary>
        private void Win32ObjectDestroyHandler(IntPtr hwnd, int dwObjectID, int dwChildID)
        {
            if (this._isDownloading == true)
            {
                return;
            }
            if (IEManager.IsPlaybacking == false || this.Browser == null)
            {
                return;
            }

            if (dwObjectID == 0 && dwChildID == 0)
            {
                if (hwnd != IntPtr.Zero && Win32API.GetParent(hwnd) == IntPtr.Zero)
                {//destroy tab with mouse middle click on the tab
                    this.RemoveCreatePopupDoc(hwnd);
                }
            }
        }

        /// <summary>
        /// A nested call while one is running returns at once. The scan goes from the end so that
        /// RemoveAt does not shift unvisited entries; only the first matching player is disposed
        /// and removed, and the finally block clears the flag even on that early return.
        /// </summary>
        private void RemoveCreatePopupDoc(IntPtr handle)
        {
            if (_removeCreatePopupDocReEnterGuarded)
            {
                return;
            }

            _removeCreatePopupDocReEnterGuarded = true;
            try
            {
                lock (_domActionPlayers)
                {
                    for (int i = _domActionPlayers.Count - 1; i >= 0; i--)
                    {
                        DOMActionPlayer player = _domActionPlayers[i];
                        if (player.DocHandle == handle && player.IsCreatedByCreatePopup)
                        {
                            _domActionPlayers[i].Dispose();
                            _domActionPlayers.RemoveAt(i);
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

        #endregion//Win32OnObjectCreate

        /// <summary>
        /// During playback, a focus event that belongs to this browser makes this player's index
        /// the shared focused index; a player no longer in the collection is skipped.
        /// </summary>
        private void Win32OnObjectFocusHandler(MSAAObject obj)
        {
            if (IEManager.IsPlaybacking)
            {
                if (this.BrowserIndex >= 0)
                {
                    if (!BrowserActionCollector.IsCurrentBrowserWindowsEvents(obj, this.BrowserIndex))
                    {
                        return;
                    }
                    BrowserActionPlayer._focusedWindowIndex = this.BrowserIndex;
                }
            }

            return;
        }
        #endregion //Method
    }
}
