/*
 * Gives static helpers for locating Internet Explorer windows, tabs and documents that the toolbar
 * tracks in IEManager.UIContainers, where a window index is a position in that list and each entry
 * is either an ExternalDialogForm or an OpenScriptToolBar. Most lookups go through
 * TryGetBrowserAndHandle, which turns an index into a WebBrowserClass, a native handle and a
 * dialog flag. Tab work walks a chain of native window classes to the tab band and then reads or
 * clicks its accessibility (MSAA) children, with the path chosen by the IE major version worked
 * out once in the static constructor. Reads of the ready state and title have variants that run
 * through Control.Invoke on the container's UI thread. SaveObjectTree walks every document of one
 * window into an XML tree and writes it to a file through FileUtil.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class BrowserUtil
    {
        #region Const strings

        /// <summary>
        /// Suffix that GetWindowTitle strips from tab window text.
        /// </summary>
        private const string IE_Title_Tail = " - Windows Internet Explorer";
        /// <summary>
        /// Window class of each tab's window under the top frame, enumerated in GetWindowTitle.
        /// </summary>
        private const string IE_TabWindow = "TabWindowClass";

        #endregion

        #region Fields

        /// <summary>
        /// Used by every method here that catches an exception.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(BrowserUtil));

        /// <summary>
        /// IE major version
        /// </summary>
        private static int _ieMajorVersion = 0;
        /// <summary>
        /// Not read or written by any method shown here.
        /// </summary>
        private static Process _firstBrowserProcess = null;
        /// <summary>
        /// Set once in the static constructor and returned by GetBrowserProcess.
        /// </summary>
        private static Process _currentProcess = null;

        #endregion

        #region Constructors and Initializer

        /// <summary>
        /// Runs once before first use, so every version check in this class reads the same cached
        /// value.
        /// </summary>
        static BrowserUtil()
        {
            _currentProcess = Process.GetCurrentProcess();

            string strVerIE = GetBrowserVersion();

            // Only the first character of the registry version string is parsed, so "8.0.7601"
            // gives 8.
            _ieMajorVersion = int.Parse(strVerIE[0].ToString());
            // A "9.x" version whose minor part is 10 or more is treated as having that minor part
            // as its major version: "9.11.9600" splits to minor 11 and becomes 11, while
            // "9.0.8112" stays 9.
            if (_ieMajorVersion == 9)//IE9 set to IE9 compatibility mode
            {
                int ieMinorVersion = int.Parse(strVerIE.Trim().Split('.')[1]);
                if (ieMinorVersion >= 10) _ieMajorVersion = ieMinorVersion;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the value cached by the static constructor; every version-dependent branch in
        /// this class reads it.
        /// </summary>
        public static int GetBrowserMajorVersion()
        {
            return _ieMajorVersion;
        }

        /// <summary>
        /// Reads the "Version" value under HKLM\Software\Microsoft\Internet Explorer; any failure,
        /// including a missing key or value, is logged and gives an empty string.
        /// </summary>
        public static string GetBrowserVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
                {
                    return key.GetValue("Version").ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return "";
            }
        }

        /// <summary>
        /// Return the current process (can be regarded as the first browser process)
        /// </summary>
        /// <returns></returns>
        public static Process GetBrowserProcess()
        {
            // Cached once from Process.GetCurrentProcess, so every call returns the same Process
            // object.
            return _currentProcess;
        }

        /// <summary>
        /// Gets the active window index.
        /// </summary>
        /// <param name="browserHandle">The browser handle.</param>
        /// <returns></returns>
        public static int GetActiveWindowIndex(IntPtr browserHandle)
        {
            // Counts the containers before the first one whose handle matches; if none matches the
            // count ends at UIContainers.Count.
            int browserIdx = 0;
            IntPtr indexHWND = IntPtr.Zero;
            //Find the index of the browser 
            foreach (ContainerControl cc in IEManager.UIContainers)
            {
                if (cc is OpenScript.IEToolBar.Dialogs.ExternalDialogForm)
                {
                    indexHWND = ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).ExternalDialogFormHandle;
                }
                else if (cc is OpenScriptToolBar)
                {
                    // Containers of any other type keep the handle from the previous entry.
                    indexHWND = (IntPtr)((OpenScriptToolBar)cc).BrowserHandle;
                }

                if (indexHWND == browserHandle)
                {
                    break;
                }
                browserIdx++;
            }
            // The selected-tab offset is added to the container position; a -1 from
            // GetActiveTabIndex counts as 0. Example: the match is at position 1 and tab 2 is
            // selected, giving 3.
            int tabIndex = GetActiveTabIndex(browserHandle);
            return browserIdx + Math.Max(tabIndex, 0);
        }

        /// <summary>
        /// Gets the active tab index.
        /// </summary>
        /// <param name="browserHandle">The browser with specified handle.</param>
        /// <returns></returns>
        public static int GetActiveTabIndex(IntPtr browserHandle)
        {
            // Returns the zero-based position of the selected tab in the tab band of the given top
            // window, or -1 when the tab band is not found, no tab is selected or the
            // accessibility calls throw.
            try
            {
                IntPtr tabHandle = GetTabHandle(browserHandle);
                if (tabHandle != IntPtr.Zero)
                {
                    MSAAObject mSAAObject = new MSAAObject(tabHandle);
                    if (mSAAObject != null)
                    {
                        // The tab band's last accessibility child holds the tab items; MSAA
                        // children are numbered from 1, hence GetChild(j + 1) below.
                        mSAAObject = mSAAObject.GetChild(mSAAObject.ChildCount);
                        for (int j = 0; j < mSAAObject.ChildCount; j++)
                        {
                            MSAAObject mSAAObject1 = mSAAObject.GetChild(j + 1);
                            if (mSAAObject1 != null && mSAAObject1.State.IndexOf("Selected") >= 0) return j;	//Get the index of the active tab.
                        }
                    }
                }
            }
            catch(Exception e) 
            { 
                _logger.Error(e); 
            }
            return -1;
        }
        /// <summary>
        /// Sets the active tab.
        /// </summary>
        /// <param name="browserHandle">The browser handle to be set</param>
        /// <param name="windowIndex">The index of the windows which is to be activated</param>
        public static void SetActiveTab(IntPtr browserHandle, int windowIndex)
        {
            // Selects the tab for windowIndex by clicking it through MSAA; the index is made
            // relative to the first container that shares browserHandle. Errors are logged and
            // swallowed.
            try
            {
                IntPtr tabHandle = GetTabHandle(browserHandle);
                if (tabHandle != IntPtr.Zero)
                {
                    MSAAObject msaaObj = new MSAAObject(tabHandle);
                    if (msaaObj != null)
                    {
                        msaaObj = msaaObj.GetChild(msaaObj.ChildCount);
                        //Calculate the relative tab index on the specified browser window.
                        int tabIndex = 0;
                        IntPtr indexHWND = IntPtr.Zero;
                        foreach (ContainerControl cc in IEManager.UIContainers)
                        {
                            if (cc is OpenScript.IEToolBar.Dialogs.ExternalDialogForm)
                            {
                                indexHWND = ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).ExternalDialogFormHandle;
                            }
                            else if (cc is OpenScriptToolBar)
                            {
                                indexHWND = (IntPtr)((OpenScriptToolBar)cc).BrowserHandle;
                            }

                            if (indexHWND == browserHandle)
                            {
                                // The tab offset is windowIndex minus the position of the first
                                // matching container. Example: the match is at 2 and windowIndex
                                // is 4, giving tab 2. With no match the value ends as the
                                // container count.
                                tabIndex = windowIndex - IEManager.UIContainers.IndexOf(cc);
                                break;
                            }
                            tabIndex++;
                        }

                        // Acts only when the band has more than two children, and never targets
                        // the last one, because the index must be below ChildCount - 1.
                        if (msaaObj.ChildCount > 2 && tabIndex < msaaObj.ChildCount - 1)
                        {
                            MSAAObject tabObject = msaaObj.GetChild(tabIndex + 1);
                            // DoDefaultAction clicks the tab, and is skipped when the tab is
                            // already selected.
                            if (tabObject != null && tabObject.State.IndexOf("Selected") < 0)
                            {
                                tabObject.DoDefaultAction();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Walks down a fixed chain of child window classes from the top frame to the tab band's
        /// DirectUIHWND; IE9 and later start from WorkerW, IE7 and IE8 from CommandBarClass.
        /// Version 6 or lower, or a zero handle, gives IntPtr.Zero.
        /// </summary>
        private static IntPtr GetTabHandle(IntPtr browserHandle)
        {
            IntPtr topParent = IntPtr.Zero;
            if (browserHandle != IntPtr.Zero && GetBrowserMajorVersion() >= 9)//IE9
            {
                topParent = Win32API.FindWindowEx(browserHandle, IntPtr.Zero, "WorkerW", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "ReBarWindow32", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "TabBandClass", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "DirectUIHWND", IntPtr.Zero);
                return topParent;
            }
            else if (browserHandle != IntPtr.Zero && GetBrowserMajorVersion() > 6)//IE7 IE8
            {
                topParent = Win32API.FindWindowEx(browserHandle, IntPtr.Zero, "CommandBarClass", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "ReBarWindow32", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "TabBandClass", IntPtr.Zero);
                topParent = Win32API.FindWindowEx(topParent, IntPtr.Zero, "DirectUIHWND", IntPtr.Zero);
                return topParent;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Gets the native browser handler of IE.The handler is not the handler of IE Server.
        /// </summary>
        /// <param name="windowIndex">The window index.</param>
        public static IntPtr GetBrowserHandler(int windowIndex)
        {
            // Returns the top handle only when TryGetBrowserAndHandle succeeds, which needs a
            // non-zero handle.
            WebBrowserClass browser=null;
            IntPtr handle = IntPtr.Zero;
            bool isDialog = false;
            if (TryGetBrowserAndHandle(windowIndex, out browser, out handle, out isDialog))
            {
                return handle;
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        public static IntPtr GetTabWindowHandle(int windowIndex)
        {
            // Unlike GetBrowserHandler, a toolbar entry yields its TabWindowHandle instead of its
            // BrowserHandle. Dialog entries yield the form handle in both.
            IntPtr tabWindowHandle = IntPtr.Zero;

            if (IEManager.UIContainers != null
                && windowIndex >= 0 
                && IEManager.UIContainers.Count > windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[windowIndex] as ContainerControl;
                    if (cc is OpenScript.IEToolBar.Dialogs.ExternalDialogForm)
                    {
                        tabWindowHandle = ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).ExternalDialogFormHandle;
                    }
                    else if (cc is OpenScriptToolBar)
                    {
                        tabWindowHandle = (IntPtr)((OpenScriptToolBar)cc).TabWindowHandle;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("GetTabWindowHandle error: " + e.ToString());
                    tabWindowHandle = IntPtr.Zero;
                }
            }
            return tabWindowHandle;
        }
        /// <summary>
        /// Counts the browsers.
        /// </summary>
        /// <returns>int</returns>
        public static int CountBrowsers()
        {
            // Counts indices upward from 0 until the first lookup fails, so an entry with a zero
            // handle or an unrecognised type ends the count even if later entries are valid.
            int browserIndex = 0;
            WebBrowserClass browser = null;
            IntPtr handle = IntPtr.Zero;
            bool isDialog = false;
            while (TryGetBrowserAndHandle(browserIndex, out browser, out handle, out isDialog))
            {
                browserIndex++;
            }
            return browserIndex;
        }
        /// <summary>
        /// Tries the get browser.
        /// </summary>
        /// <param name="windowIndex">Index of the window.</param>
        /// <param name="browser">The browser.</param>
        /// <returns>
        ///   <c>true</c> if the specified window index successed; otherwise, <c>false</c>.
        /// </returns>
        public static bool TryGetBrowserAndHandle(int windowIndex, out WebBrowserClass browser, out IntPtr handle)
        {
            // Convenience overload that drops the dialog flag.
            browser = null;
            handle = IntPtr.Zero;
            bool isDialog = false;
            return TryGetBrowserAndHandle(windowIndex, out browser, out handle, out isDialog);
        }
        public static bool TryGetBrowserAndHandle(int windowIndex, out WebBrowserClass browser)
        {
            // Convenience overload that keeps only the browser object.
            browser = null;
            IntPtr handle = IntPtr.Zero;
            bool isDialog = false;
            return TryGetBrowserAndHandle(windowIndex, out browser, out handle, out isDialog);
        }
        /// <summary>
        /// Succeeds only when the index is in range, no exception occurs and the resolved handle is
        /// non-zero; a container of another type leaves the browser null and the handle zero, so it
        /// returns false.
        /// </summary>
        public static bool TryGetBrowserAndHandle(int windowIndex, out WebBrowserClass browser, out IntPtr handle, out bool isDialog)
        {
            browser = null;
            handle = IntPtr.Zero;
            isDialog = false;
            if (IEManager.UIContainers != null
                && windowIndex >= 0 
                && IEManager.UIContainers.Count > windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[windowIndex];
                    if (cc is OpenScript.IEToolBar.Dialogs.ExternalDialogForm)
                    {
                        browser = ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).UnmanagedBrowser;
                        handle = ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).ExternalDialogFormHandle;
                        isDialog = true;
                    }
                    else if (cc is OpenScriptToolBar)
                    {
                        browser = ((OpenScriptToolBar)cc).Explorer;
                        handle = (IntPtr)((OpenScriptToolBar)cc).BrowserHandle;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("TryGetBrowserAndHandle error: " + ex.ToString());
                    return false;
                }
                //return true when the handle is not zero
                return handle != IntPtr.Zero;
            }
            return false;
        }
        /// <summary>
        /// Gets the index of the tab which the tab window is activated.
        /// </summary>
        /// <param name="windowIndex">Index of the window.</param>
        /// <returns></returns>
        public static int GetTabIndex(int windowIndex)
        {
            // Counts the earlier toolbar entries that share this entry's top browser handle, which
            // gives its position among the tabs of that window. Example: entries [T(h1), T(h2),
            // T(h1)] and windowIndex 2 give 1. Dialog entries are never counted, and a failed
            // lookup gives 0.
            WebBrowserClass browser;
            IntPtr handle;
            if (TryGetBrowserAndHandle(windowIndex, out browser, out handle))
            {
                int tabIndex = 0;
                for (int i = 0; i < windowIndex; i++)
                {
                    ContainerControl cc = IEManager.UIContainers[i];
                    if (cc is OpenScriptToolBar)
                    {
                        IntPtr forward_handle = (IntPtr)((OpenScriptToolBar)cc).BrowserHandle;
                        if (handle == forward_handle) tabIndex++;
                    }
                }
                return tabIndex;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// GetActiveIEServerHandle from specified handle.
        /// </summary>
        /// <param name="handle">handle</param>
        /// <returns></returns>
        public static IntPtr GetActiveIEServerHandle(IntPtr handle)
        {
            // Returns the first visible child with class "Internet Explorer_Server"
            // (case-insensitive) in the order WindowsDialog.GetChildren gives, or IntPtr.Zero.
            if (handle != IntPtr.Zero)
            {
                List<IntPtr> handleList = WindowsDialog.GetChildren(handle);
                foreach (IntPtr hDlgPop in handleList)
                {
                    string sClass = Win32API.GetWindowClass(hDlgPop);
                    if (String.Compare(sClass, "Internet Explorer_Server", true) == 0
                        && Win32API.IsWindowVisible(hDlgPop))
                    {
                        return hDlgPop;
                    }
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Gets the index of the active browser which is being recording now.
        /// </summary>
        /// <param name="topHandle"></param>
        /// <returns></returns>
        public static int GetActiveBrowserIndex(IntPtr topHandle, bool isRecording)
        {
            // Finds which recorder collector (when recording) or playback player (otherwise) owns
            // the document hosted in the visible IE server window under topHandle. The result
            // indexes that collection, not UIContainers, and is -1 when nothing matches.
            if (topHandle != IntPtr.Zero)
            {
                IntPtr activeHandle = GetActiveIEServerHandle(topHandle);
                if (activeHandle != IntPtr.Zero)
                {
                    Array array = null;
                    if (isRecording) array = IEManager.Instance.ActionRecorder.BrowserActionCollectors.ToArray();
                    else array = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.ToArray();

                    if (array != null && array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; ++i)
                        {
                            try
                            {
                                IHTMLDocument document = null;
                                if (isRecording) document = (array.GetValue(i) as BrowserActionCollector).Browser.Document as IHTMLDocument;
                                else document = (array.GetValue(i) as BrowserActionPlayer).Browser.Document as IHTMLDocument;
                                IntPtr handle = ComUtil.GetDocContainerHandle(document);
                                // The document is released before the comparison; only the plain
                                // handle value is kept.
                                ComUtil.SafeReleaseComObject(document);
                                if (handle == activeHandle) return i;
                            }
                            catch (Exception e)
                            {
                                // A failure on one entry is logged at debug level and the scan
                                // moves on to the next entry.
                                _logger.Debug("GetActiveBrowserIndex error: " + e);
                            }
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// document.readyState
        /// </summary>
        /// <param name="windowIndex"></param>
        /// <returns></returns>
        public static string GetReadyStateInUIThread(int windowIndex)
        {
            // Control.Invoke runs GetReadyState on the thread that owns the container at
            // windowIndex and blocks until it returns.
            return IEManager.UIContainers[windowIndex].Invoke(
                new IEManager.ParametersUIJob5(GetReadyState),
                new object[] { windowIndex }).ToString();
        }
        /// <summary>
        /// Returns the document's readyState string, or an empty string when the window lookup
        /// fails or the document access throws.
        /// </summary>
        public static string GetReadyState(int windowIndex)
        {
            string readyState = string.Empty;

            WebBrowserClass browser;
            IHTMLDocument2 doc = null;
            try
            {
                if (TryGetBrowserAndHandle(windowIndex, out browser))
                {
                    doc = browser.Document as IHTMLDocument2;
                    readyState = doc.readyState;
                }
            }
            catch (Exception ex)
            {
                _logger.DebugFormat("GetReadyState exception({0})", ex.ToString());
            }

            // Placed outside the try so the document reference is released on every path; doc is
            // still null when nothing was fetched.
            ComUtil.SafeReleaseComObject(doc);

            _logger.DebugFormat("GetReadyState document.readyState=\"{0}\"", readyState);
            return readyState;
        }
        /// <summary>
        /// Gets the title of the window in ui thread.
        /// </summary>
        /// <param name="windowIndex">Index of the window.</param>
        /// <returns></returns>
        public static string GetWindowTitleInUIThread(int windowIndex)
        {
            // Same cross-thread pattern as GetReadyStateInUIThread, applied to GetWindowTitle.
            return IEManager.UIContainers[windowIndex].Invoke(
                        new IEManager.ParametersUIJob5(GetWindowTitle), 
                        new object[] { windowIndex }).ToString();
        }
        /// <summary>
        /// Gets the title of the window.
        /// </summary>
        /// <param name="windowIndex">Index of the window.</param>
        /// <returns></returns>
        public static string GetWindowTitle(int windowIndex)
        {
            // Dialogs and IE before 7 use the top window's text directly. Tabbed browsers read the
            // text of this entry's TabWindowClass child, drop the browser suffix, and if that is
            // empty fall back to the document title and then LocationName. The result is never
            // null.
            _logger.DebugFormat("GetWindowTitle1 windowIndex({0})", windowIndex);
            string title = string.Empty;
            WebBrowserClass browser;
            IntPtr handle;
            bool isDialog;

            // There might be left over calls waiting on the queue after the browser is closed, that will result
            // in an exception, so we just catch it. Display the exception at debug level.
            try {
                if (TryGetBrowserAndHandle(windowIndex, out browser, out handle, out isDialog))
                {
                    if (isDialog || BrowserUtil.GetBrowserMajorVersion() < 7)
                    {
                        title = Win32API.GetWindowText(handle);
                    }
                    else
                    {
                        _logger.DebugFormat("GetWindowTitle2 title ({0})", (title == null ? "null" : title));
                        //Fix bug: When tab window is inactive, it's title returned by GetWindowText function is empty.
                        try
                        {
                            // The tab position from GetTabIndex selects which TabWindowClass child
                            // of the top frame to read, each FindWindowEx call continuing after
                            // the previous match.
                            int tabIndex = GetTabIndex(windowIndex);
                            IntPtr tabWindowHandle = IntPtr.Zero;
                            // Example with tabIndex 2: the first and second matches decrement it
                            // to 0, and the third match is read. If the children run out first,
                            // the text is read from IntPtr.Zero.
                            while (tabIndex >= 0)
                            {
                                tabWindowHandle = Win32API.FindWindowEx(handle, tabWindowHandle, IE_TabWindow, null);
                                if (tabWindowHandle == IntPtr.Zero ||
                                    (tabWindowHandle != IntPtr.Zero && tabIndex == 0)) //the last tab window
                                {
                                    title = Win32API.GetWindowText(tabWindowHandle);
                                    break;
                                }
                                tabIndex--;
                            }
                        }
                        catch (Exception ex) { _logger.Debug("Get windows title failed: " + ex.ToString()); }

                        _logger.DebugFormat("GetWindowTitle3 title ({0})", (title == null ? "null" : title));
                        if (!string.IsNullOrEmpty(title))
                        {
                            if (title.EndsWith(IE_Title_Tail))
                            {
                                // LastIndexOf removes only the final suffix: "Home - Windows
                                // Internet Explorer" becomes "Home".
                                title = title.Remove(title.LastIndexOf(IE_Title_Tail));
                                _logger.DebugFormat("GetWindowTitle4 title ({0})", (title == null ? "null" : title));
                            }
                        }
                        else
                        {
                            string browserTitle = browser.LocationName;
                            string docTitle = null;
                            _logger.DebugFormat("GetWindowTitle5 browserTitle ({0})", (browserTitle == null ? "null" : browserTitle));
                            // don't try and get the document if the document is not yet loaded. This will result in a busy browser 
                            // exception and the title will be empty or wrong.
                            try {
                                // The document is read only once the browser is past UNINITIALIZED
                                // and LOADING.
                                if (browser.ReadyState != tagREADYSTATE.READYSTATE_UNINITIALIZED && browser.ReadyState != tagREADYSTATE.READYSTATE_LOADING) {
                                    IHTMLDocument2 doc = browser.Document as IHTMLDocument2;
                                    if (doc != null) {
                                        docTitle = doc.title;
                                        _logger.DebugFormat("GetWindowTitle6 docTitle ({0})", (docTitle == null ? "null" : docTitle));
                                        Marshal.ReleaseComObject(doc);
                                    }
                                }
                            }
                            catch (Exception ex) { _logger.Debug("Get document title failed: " + ex.ToString()); }

                            _logger.DebugFormat("GetWindowTitle7 title ({0})", (title == null ? "null" : title));
                            // A non-empty document title wins over LocationName; if both are empty
                            // the title stays empty.
                            if (!string.IsNullOrEmpty(docTitle))
                            {
                                title = docTitle;
                            }
                            else if (!string.IsNullOrEmpty(browserTitle))
                            {
                                title = browserTitle;
                            }
                            _logger.DebugFormat("GetWindowTitle8 title ({0})", (title == null ? "null" : title));
                        }
                    }
                }
            }
            catch (Exception ex) {
                _logger.DebugFormat("GetWindowTitle9 title ({0})", ex.ToString());
            }
            _logger.DebugFormat("GetWindowTitle10 title ({0})", (title == null ? "null" : title));
            // Nulls are turned into "" so callers can use the result directly.
            if (title == null) {
                title = "";
            }
            return title;
        }
        /// <summary>
        /// Determines whether [is browser visible] [the specified browser index].
        /// </summary>
        /// <param name="browserIndex">Index of the browser.</param>
        /// <returns>
        ///   <c>true</c> if [is browser visible] [the specified browser index]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBrowserVisible(int browserIndex)
        {
            // Defaults to true, including when the index cannot be resolved. It returns false only
            // when the root window is hidden or its client area has zero width or height.
            WebBrowserClass browser;
            IntPtr handle;
            bool isDialog;
            if (TryGetBrowserAndHandle(browserIndex, out browser, out handle, out isDialog))
            {
                if (handle != IntPtr.Zero)
                {
                    IntPtr root = Win32API.GetRoot(handle);
                    if (root != IntPtr.Zero)
                    {
                        if (!Win32API.IsWindowVisible(root))
                        {
                            return false;
                        }

                        Win32API.Rect rect = new Win32API.Rect();
                        Win32API.GetClientRect(root, ref rect);
                        if ((rect.Height == 0) || (rect.Width == 0))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// ONLY for IE7 and upwards
        /// </summary>
        /// <param name="handle">handle</param>
        /// <returns></returns>
        public static IntPtr GetIEServerHandle(IntPtr handle)
        {
            // Walks from handle up through its parents and keeps the last match, so the result is
            // the outermost "Internet Explorer_Server" window on that chain, which may be handle
            // itself. IntPtr.Zero when none matches.
            if (handle != IntPtr.Zero)
            {
                IntPtr lastMatchResult = IntPtr.Zero;
                for (; handle != IntPtr.Zero; handle = Win32API.GetParent(handle))
                {
                    string sClass = Win32API.GetWindowClass(handle);
                    if (String.Compare(sClass, "Internet Explorer_Server", true) == 0)
                    {
                        lastMatchResult = handle;
                    }
                }
                return lastMatchResult;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Determines whether [is external dialog] [the specified root handle].
        /// </summary>
        /// <param name="rootHandle">The root handle.</param>
        /// <returns>
        ///   <c>true</c> if [is external dialog] [the specified root handle]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExternalDialog(IntPtr rootHandle)
        {
            if (rootHandle != IntPtr.Zero)
            {
                // Linear scan of all containers; an exception on one entry is swallowed and the
                // scan continues.
                int i = 0;
                while (i < IEManager.UIContainers.Count)
                {
                    try
                    {
                        ContainerControl cc = IEManager.UIContainers[i];
                        if (cc is OpenScript.IEToolBar.Dialogs.ExternalDialogForm)
                        {
                            if (rootHandle == ((OpenScript.IEToolBar.Dialogs.ExternalDialogForm)cc).ExternalDialogFormHandle)
                            {
                                return true;
                            }
                        }
                    }
                    catch { }

                    i++;
                }
            }
            return false;
        }

        public static List<IHTMLDocument2> GetDocumentsByBrowser(WebBrowserClass browser)
        {
            // The top document comes first, followed by the frame documents in FrameUtil's order.
            IHTMLDocument2 doc1 = browser.Document as IHTMLDocument2;
            List<IHTMLDocument2> allFrameDocs = FrameUtil.GetAllFrameDocuments(doc1);
            List<IHTMLDocument2> returnResult = new List<IHTMLDocument2>();
            returnResult.Add(doc1);
            returnResult.AddRange(allFrameDocs);
            return returnResult;
        }
        public static string SaveObjectTree(int windowIndex)
        {
            // Builds a Window element with Attributes and ChildObjects, adds one Document subtree
            // per DOM player (during playback) or DOM collector (otherwise) of windowIndex, and
            // writes the XML to a new unique .xml file whose path is returned.
            DebugUtil.StartTimeCount("SaveObjectTree");

            System.Xml.XmlDocument objectDocument = new System.Xml.XmlDocument();
            // Root tag of tree structure document
            System.Xml.XmlElement windowElement = objectDocument.CreateElement("Window"); // As the root element
            System.Xml.XmlElement windowAttributesElement =
                (System.Xml.XmlElement)windowElement.AppendChild(windowElement.OwnerDocument.CreateElement("Attributes"));
            MessageUtil.AppendAttributesToElement(Command.GetChildrenCommand.GetWindowAttributes(windowIndex),
                                                            windowAttributesElement.OwnerDocument,
                                                            windowAttributesElement);
            System.Xml.XmlElement childObjectsElement =
                (System.Xml.XmlElement)windowElement.AppendChild(windowElement.OwnerDocument.CreateElement("ChildObjects"));
            // Get the document
            List<IHTMLDocument2> list = new List<IHTMLDocument2>();
            // windowIndex indexes the player or collector collection here, and the document index
            // passed on is the position in that collection.
            if (IEManager.IsPlaybacking)
            {
                BrowserActionPlayer bap = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[windowIndex];
                for (int i = 0; i < bap.DOMActionPlayers.Count; i++)
                {
                    list.Add(bap.DOMActionPlayers[i].Document);
                }
            }
            else
            {
                BrowserActionCollector bac = IEManager.Instance.ActionRecorder.BrowserActionCollectors[windowIndex];
                for (int i = 0; i < bac.DOMActionCollectors.Count; i++)
                {
                    list.Add(bac.DOMActionCollectors[i].Document);
                }
            }
            // Traverse the document tree
            for (int i = 0; i < list.Count; i++)
            {
                traverseDocument(childObjectsElement, windowIndex, i, list[i]);
            }
            // windowElement is never appended to objectDocument; its OuterXml still serializes the
            // whole subtree.
            string xml = windowElement.OuterXml;
            DebugUtil.StopTimeCount("SaveObjectTree");
            string path = HTMLUtil.GenerateUniqueFileName("xml");
            // isAppend is false, so an existing file at that path would be overwritten.
            FileUtil.SaveStringToFile(xml, path, false);
            return path;
        }
        /// <summary>
        /// Writes a Document element with its attributes and recurses from the root HTML element;
        /// the root is released after the whole subtree is written.
        /// </summary>
        private static void traverseDocument(System.Xml.XmlElement parent, int windowIndex, int documentIndex, IHTMLDocument2 doc)
        {
            System.Xml.XmlElement documentElement =
                (System.Xml.XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("Document"));
            System.Xml.XmlElement attributesElement =
                (System.Xml.XmlElement)documentElement.AppendChild(documentElement.OwnerDocument.CreateElement("Attributes"));
            MessageUtil.AppendAttributesToElement(Command.GetChildrenCommand.GetDocumentAttributes(windowIndex,
                                                                        documentIndex, doc), attributesElement.OwnerDocument, attributesElement);
            System.Xml.XmlElement childObjectsElement =
                (System.Xml.XmlElement)documentElement.AppendChild(documentElement.OwnerDocument.CreateElement("ChildObjects"));
            // Find the root HTMLElement
            IHTMLElement docEle = (doc as IHTMLDocument3).documentElement;
            traverseElement(childObjectsElement, docEle);
            ComUtil.SafeReleaseComObject(docEle);
        }
        /// <summary>
        /// Depth-first recursion, so nesting depth follows DOM depth. Each element gets its offset
        /// rectangle as left/top/width/height, its relevant attributes, and a ChildObjects element
        /// for its direct children.
        /// </summary>
        private static void traverseElement(System.Xml.XmlElement parent, IHTMLElement element)
        {
            // Get the element
            // Set the attributes of element
            System.Xml.XmlElement htmlEleEle =
                (System.Xml.XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("HtmlElement"));
            Rectangle myRect = MouseUtil.GetElementOffsetPosition(element);

            htmlEleEle.SetAttribute("left", myRect.X.ToString());
            htmlEleEle.SetAttribute("top", myRect.Y.ToString());
            htmlEleEle.SetAttribute("width", myRect.Width.ToString());
            htmlEleEle.SetAttribute("height", myRect.Height.ToString());

            System.Xml.XmlElement attributesElement =
                (System.Xml.XmlElement)htmlEleEle.AppendChild(htmlEleEle.OwnerDocument.CreateElement("Attributes"));
            MessageUtil.AppendAttributesToElement(DOMPathNode.GetRelevantAttributes(element),
                                                            attributesElement.OwnerDocument, attributesElement);
            // Create child element
            // Call traversing function for every element
            System.Xml.XmlElement childObjectsElement =
                (System.Xml.XmlElement)htmlEleEle.AppendChild(htmlEleEle.OwnerDocument.CreateElement("ChildObjects"));
            IHTMLElementCollection list = element.children as IHTMLElementCollection;
            for (int i = 0; i < list.length; i++)
            {
                IHTMLElement ele = list.item(i, 0) as IHTMLElement;
                traverseElement(childObjectsElement, ele);
                // Each child is released right after its subtree is written, and the collection is
                // released after the loop.
                ComUtil.SafeReleaseComObject(ele);
            }
            ComUtil.SafeReleaseComObject(list);
        }
        #endregion

    }
}
