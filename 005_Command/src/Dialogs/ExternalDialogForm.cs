using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs
{
    /// <summary>
    /// Represent an external modal or modeless dialog 
    /// </summary>
    public partial class ExternalDialogForm : Form
    {
        #region Private Fields

        /// <summary>
        /// Feature keys are matched case-sensitively against the dictionary from
        /// Features2Dictionary, so "DialogHeight" would not be picked up.
        /// </summary>
        private const String _dialogHeight = "dialogHeight";

        private const String _dialogWidth = "dialogWidth";

        private const String _dialogTop = "dialogTop";

        private const String _dialogLeft = "dialogLeft";

        // temporary html file to redirect the web browser in the modal dialog window. The file is shared by all the modal dialog windows. Use lock to control the access.
        private static String _tempRedirectHtmlFilePath = null;
        // second temporary html file to redirect the web browser in the modal dialog window. The file is shared by all the modal dialog windows. Use lock to control the access.
        private static String _tempRedirectHtmlFilePath2 = null;

        private static object _lockForRediretHtmlFile = new object();

        private const string _tempRedirectHtmlFileName = "Oracle_Openscript_dialog_redirect.htm";
        private const string _tempRedirectHtmlFileName2 = "Oracle_Openscript_dialog_redirect2.htm";

        private const string _tempRedirectHtmlFileContent = "<html><body><h5>Please wait while the page is loading...</h5>Oracle&reg; Openscript&trade;</body></html>";
        /// <summary>
        /// The mark-of-the-web comment makes the browser treat this local file as coming from the
        /// URL it names; 0011 is the length of "about:blank". The doctype puts the page in
        /// standards mode.
        /// </summary>
        private const string _tempRedirectHtmlFileContent2 = "<!doctype html>\r\n<!-- saved from url=(0011)about:blank -->\r\n<html><body><h5>Please wait while the page is loading...</h5>Oracle&reg; Openscript&trade;</body></html>";

        #region Logging

        private static ILog _logger = LogManager.GetLogger(typeof(ExternalDialogForm));

        #endregion

        #endregion

        #region Constructor

        public ExternalDialogForm()
        {
            this.InitializeComponent();
            // The first completed document is the redirect page; this flag tells
            // Browser_DocumentCompleted whether that page has already been handled.
            _initialized = false;

            // create the files if needed
            lock (_lockForRediretHtmlFile)
            {
                // The paths are static and shared by every dialog. Null means the file was never
                // created or was deleted when a dialog closed, so the next dialog writes it again.
                if (null == _tempRedirectHtmlFilePath)
                {
                    _tempRedirectHtmlFilePath = HTMLUtil.CreateATemporaryHtmlFile(_tempRedirectHtmlFileName, _tempRedirectHtmlFileContent);
                }
                if (null == _tempRedirectHtmlFilePath2)
                {
                    _tempRedirectHtmlFilePath2 = HTMLUtil.CreateATemporaryHtmlFile(_tempRedirectHtmlFileName2, _tempRedirectHtmlFileContent2);
                }
            }
        }

        #endregion

        #region Properties

        public String Url
        {
            get { return this._url; }
            set { this._url = value; }
        }

        private String _url;

        public Object ReturnValue
        {
            get { return this._returnValue; }
        }

        private Object _returnValue = null;

        public String DialogOptions
        {
            get { return this._dialogOptions; }
            set { this._dialogOptions = value; }
        }

        public Object DialogArguments
        {
            get { return _dialogArguments; }
            set
            {
                _dialogArguments = value;
            }
        }

        public IHTMLWindow2 Opener
        {
            get { return this._opener; }
            set { this._opener = value; }
        }

        public SHDocVw.WebBrowserClass UnmanagedBrowser
        {
            get { return this._unmanagedBrowser; }
            set { this._unmanagedBrowser = value; }
        }

        public IntPtr UnmanagedBrowserPtr
        {
            get { return this._unmanagedBrowserPtr; }
            set { this._unmanagedBrowserPtr = value; }
        }

        public IntPtr ExternalDialogFormHandle
        {
            get { return this._dialogFormHandle; }
        }

        public WebBrowser Browser
        {
            get { return this._browser; }
        }

        #endregion

        #region Event Handlers
        private void ModalDialogForm_Load(object sender, EventArgs e)
        {
            // Options are applied before the first navigation, so size and position are set before
            // the redirect page loads.
            LoadDialogOptions();

            // navigate to the temporary HTML file which will be replaced with the real URL by the navigation callback function
            if ((BrowserUtil.GetBrowserMajorVersion() >= 10))
            {
                // Any failure reading the opener's location, including a null opener, falls back
                // to the first redirect file.
                try
                {
                    // in IE10/IE11, file url cannot be used in iframe
                    if (_opener.location.protocol.StartsWith("file"))
                    {
                        _logger.Debug("ModalDialog Navigate1 to " + _tempRedirectHtmlFilePath);
                        _browser.Navigate(_tempRedirectHtmlFilePath);
                    }
                    else
                    {
                        // in other cases, local html file is better because it can avoid the security alert message box
                        _logger.Debug("ModalDialog Navigate2 to " + _tempRedirectHtmlFilePath2);
                        _browser.Navigate(_tempRedirectHtmlFilePath2);
                    }

                }
                catch (Exception exception)
                {
                    _logger.Debug("ModalDialogForm_Load", exception);
                    _logger.Debug("ModalDialog Navigate3 to " + _tempRedirectHtmlFilePath);
                    _browser.Navigate(_tempRedirectHtmlFilePath);
                }
            }
            else
            {
                // in other cases, local html file is better because it can avoid the security alert message box
                _logger.Debug("ModalDialog Navigate4 to " + _tempRedirectHtmlFilePath);
                _browser.Navigate(_tempRedirectHtmlFilePath);
            }

            // Polls every 100 ms until the underlying ActiveX control exists; Load does not return
            // before then.
            while (_browser.ActiveXInstance == null)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Runs for every navigation, both the redirect page and the real URL. Arguments, opener
        /// and features are pushed into each new document before the unload handler is attached.
        /// </summary>
        private void Browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            _logger.Debug("Browser_Navigated");

            LoadDialogArguments();

            StoreDialogOpener();

            StoreDialogFeatures();

            try
            {
                // Only one handler is kept at a time; the previous document's handler is detached
                // before a new one is attached to the current window.
                if (_windowEventHandler != null)
                {
                    _windowEventHandler.Dispose();
                }
                IHTMLWindow3 newWindow = _browser.Document.Window.DomWindow as IHTMLWindow3;
                _windowEventHandler = new WindowEventHandler(this, newWindow);
                newWindow.attachEvent("onunload", _windowEventHandler);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
        }

        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            _logger.Debug("Browser_DocumentCompleted");

            // the first completed document is the temporary redirect page
            if (!_initialized)
            {
                // Only the redirect page reaches this branch. Every later completion, including
                // frames of the real page, goes to the title branch.
                _initialized = true;

                _unmanagedBrowser = ComUtil.GetWebBrowserClass(_browser.ActiveXInstance);
                this._unmanagedBrowserPtr = ComUtil.GetWrappedObjectPtr(_unmanagedBrowser);
                // The browser pointer and form handle are filled in before the dialog is handed to
                // the recorder or player.
                this._dialogFormHandle = this.Handle;

                if (IEManager.IsRecording || IEManager.IsCapturing || IEManager.IsCapturingTableTest || IEManager.IsCapturingObjectTest || IEManager.IsCapturingXmlTest || IEManager.IsCapturingObjectDetailsView)
                    IEManager.Instance.ActionRecorder.AttachDialog(this);
                if (IEManager.IsPlaybacking)
                    IEManager.Instance.ActionPlayer.AttachDialog(this);

                // navigate to the resolved url
                try
                {
                    IHTMLWindow2 window = _browser.Document.Window.DomWindow as IHTMLWindow2;

                    //IE10 starts mapping modal dialogs into versioned Internet Explorer (IE7) when documentMode is Edge. Open the url with JS
                    if (BrowserUtil.GetBrowserMajorVersion() >= 10 || (BrowserUtil.GetBrowserMajorVersion() == 9 && HTMLUtil.GetDocumentMode(window) == 9))
                    {
                        var absoluteURL = URLUtil.GetAbsoluteUrlFT(_opener.location, _url);
                        _logger.Debug("ExternalDialogForm opening:" + absoluteURL+"  unicodeString:"+StringUtil.GetUnicodeString(absoluteURL));
                        // The URL is passed through StringUtil.GetUnicodeString before it is
                        // embedded in the single-quoted script literal. The final true replaces
                        // the redirect page's history entry.
                        window.execScript("window.open('" + StringUtil.GetUnicodeString(absoluteURL) + "','_self','',true);", "javascript");
                    }
                    else
                        window.open(URLUtil.GetAbsoluteUrlFT(_opener.location, _url), "_self", "", true);
                }
                catch (Exception exception)
                {
                    _logger.Debug("Browser_DocumentCompleted", exception);
                }
            }
            else
            {
                // As a workaround for IE10 - fix the dialog window tilte
                WebBrowser myBrowser = sender as WebBrowser;
                if (myBrowser != null)
                {
                    try
                    {
                        // In some applications, title is not available even on document completed event, mostly for inner document
                        string docTitle = "";
                        // Falls back to LocationName when the document has no title; stays empty
                        // if neither is available.
                        if (!string.IsNullOrEmpty(myBrowser.DocumentTitle))
                        {
                            docTitle = myBrowser.DocumentTitle;
                        }
                        else if(null != _unmanagedBrowser){
                            docTitle = _unmanagedBrowser.LocationName;
                        }

                        this.Text = docTitle;
                    }
                    catch (Exception exception)
                    {
                        _logger.Debug("Failed to get dialog title: " + exception.ToString());
                    }

                }
            }
        }

        ///<summary>
        /// Updates the return value of the modal dialog from the given window, unless it is already set
        /// </summary> 
        public void UpdateReturnValue(IHTMLWindow3 window)
        {
            // A value already read is kept; only a null or empty-string value is replaced. For
            // example, an earlier "ok" survives a later unload event.
            if (null == _returnValue || String.IsNullOrEmpty(_returnValue.ToString()))
            {
                _returnValue = ComUtil.GetPropertyFromIDispatch(window, "returnValue");
            }
        }

        ///<summary>
        /// Updates the return value of the modal dialog from the main document, or from the first frame that has one
        /// </summary> 
        public void UpdateReturnValue()
        {
            try
            {
                // This always overwrites any earlier value. Frames are searched in FindAllFrames
                // order and the first non-empty value wins. If none has one, the last frame's
                // value is what remains.
                _returnValue = ComUtil.GetPropertyFromIDispatch(_browser.Document.Window.DomWindow, "returnValue");

                if (null == _returnValue || String.IsNullOrEmpty(_returnValue.ToString()))
                {
                    IHTMLDocument2 doc = _browser.Document.DomDocument as IHTMLDocument2;
                    List<IHTMLWindow2> frameList = new List<IHTMLWindow2>();

                    FindAllFrames(doc, frameList);

                    for (int i = 0; i < frameList.Count; i++)
                    {
                        IHTMLWindow2 window = frameList[i];

                        _returnValue = ComUtil.GetPropertyFromIDispatch(window, "returnValue");

                        // break once the return value is detected
                        if (null != _returnValue && !String.IsNullOrEmpty(_returnValue.ToString()))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.Debug("Error when get reutrn value:" + exception.ToString());
            }
        }

        private void ManuallyFireOnBeforeUnload()
        {
            SHDocVw.IWebBrowser2 browser = _browser.ActiveXInstance as SHDocVw.IWebBrowser2;
            object o1 = 0, o2 = new object();
            try
            {
                // Lets the page run its unload handling before the return value is read. The
                // outcome in o2 is only logged, and any failure is ignored so closing continues.
                browser.ExecWB(SHDocVw.OLECMDID.OLECMDID_ONUNLOAD, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref o1, ref o2);
                _logger.Debug("ManuallyFireOnBeforeUnload ExecWB(OLECMDID_ONUNLOAD) return: " + (null == o2 ? "galdelix_null" : o2.ToString()));
            }
            catch (Exception)
            {
            }
        }

        private void ExternalDialogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Order matters: the page's unload scripts run first, so the returnValue they set
                // is what UpdateReturnValue reads.
                ManuallyFireOnBeforeUnload();
                // In some circumstances, the before navigation event is not fired for the modal dialog
                UpdateReturnValue();

                // delete the temporary html file
                lock (_lockForRediretHtmlFile)
                {
                    // after the first modal dialog is closed, it is time to remove the temporary html files
                    FileUtil.DeleteFile(_tempRedirectHtmlFilePath);
                    // The next dialog constructed recreates both files, since it sees null paths.
                    _tempRedirectHtmlFilePath = null;
                    FileUtil.DeleteFile(_tempRedirectHtmlFilePath2);
                    _tempRedirectHtmlFilePath2 = null;
                }
            }
            catch (Exception exception)
            {
                _logger.Debug("Error when get reutrn value:" + exception.ToString());
            }
            finally
            {
                // Runs even if reading the value or deleting the files throws, so the form is
                // always removed from UIContainers.
                CloseDialog();
            }
        }

        #endregion

        #region Implemenation Methods

        public void WebBrowserQuit()
        {
            Close();
        }

        private void CloseDialog()
        {
            bool ignoreWebBrowserQuit = false;
            if (IEManager.IsRecording || IEManager.IsCapturing || IEManager.IsCapturingTableTest || IEManager.IsCapturingObjectTest || IEManager.IsCapturingXmlTest || IEManager.IsCapturingObjectDetailsView)
            {
                // The collector is found by this form's position in UIContainers. That lookup has
                // to happen before the Remove below.
                Oracle.GALDELIX.OpenScript.IEToolBar.Record.BrowserActionCollector actionCollector = IEManager.Instance.ActionRecorder.BrowserActionCollectors[IEManager.UIContainers.IndexOf(this)];
                actionCollector.WebBrowserQuit(ref ignoreWebBrowserQuit);
            }
            else if (IEManager.IsPlaybacking)
            {
                // As with recording, the index is taken while the form is still in UIContainers.
                IEManager.Instance.ActionPlayer.DetachBrowser(IEManager.UIContainers.IndexOf(this));
            }

            IEManager.UIContainers.Remove(this);
        }

        private void LoadDialogOptions()
        {
            if (this.DialogOptions != null && !DialogOptions.Equals(""))
            {
                try
                {
                    // A single try covers every feature. A value that fails to parse, such as
                    // "auto", is logged and the features after it are not applied.
                    this._features = Features2Dictionary(DialogOptions);

                    String temp;
                    if (this._features.ContainsKey(_dialogHeight))
                    {
                        temp = this._features[_dialogHeight].ToLower();
                        temp = temp.Replace("px", "").Trim();
                        // Units and fractions are dropped. For example, "300.5px" becomes "300",
                        // so Height is 340 after the 40-pixel allowance.
                        if (temp.IndexOf('.') >= 0) temp = temp.Substring(0, temp.IndexOf('.'));
                        //Height also includes window title/ border/ scrollbar height and width
                        this.Height = Int32.Parse(temp)+40;
                    }

                    if (this._features.ContainsKey(_dialogWidth))
                    {
                        temp = this._features[_dialogWidth].ToLower();
                        temp = temp.Replace("px", "").Trim();
                        if (temp.IndexOf('.') >= 0) temp = temp.Substring(0, temp.IndexOf('.'));
                        this.Width = Int32.Parse(temp)+40;
                    }

                    if (this._features.ContainsKey(_dialogTop))
                    {
                        temp = this._features[_dialogTop].ToLower();
                        temp = temp.Replace("px", "").Trim();
                        if (temp.IndexOf('.') >= 0) temp = temp.Substring(0, temp.IndexOf('.'));
                        // Top and Left get no allowance. For example, "dialogTop: 120px" places
                        // the form at 120.
                        this.Top = Int32.Parse(temp);
                    }

                    if (this._features.ContainsKey(_dialogLeft))
                    {
                        temp = this._features[_dialogLeft].ToLower();
                        temp = temp.Replace("px", "").Trim();
                        if (temp.IndexOf('.') >= 0) temp = temp.Substring(0, temp.IndexOf('.'));
                        this.Left = Int32.Parse(temp);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// For example, "dialogWidth: 400px; center: yes" gives {dialogWidth: "400px", center:
        /// "yes"}. Parts without exactly one colon or with an empty key are skipped, and a repeated
        /// key keeps its last value. Null or empty input gives an empty dictionary.
        /// </summary>
        private Dictionary<String, String> Features2Dictionary(String sFeatures)
        {
            Dictionary<String, String> features = new Dictionary<String, String>();
            if (sFeatures == null || "".Equals(sFeatures))
                return features;
            else
            {
                String[] arrs1 = sFeatures.Split(';');
                foreach (String s in arrs1)
                {
                    String[] arrs2 = s.Split(':');
                    if (arrs2 != null && arrs2.Length == 2)
                    {
                        String key = arrs2[0].Trim();
                        if (!String.IsNullOrEmpty(key))
                        {
                            if (features.ContainsKey(key))
                            {
                                features[key] = arrs2[1].Trim();
                            }
                            else
                            {
                                features.Add(key, arrs2[1].Trim());
                            }
                        }
                    }
                }
                return features;
            }
        }

        /// <summary>
        /// Writes the form's current size, which includes the 40-pixel allowance. A requested
        /// dialogHeight of 300 is reported to the page as "340px".
        /// </summary>
        private void PutDialogSizeProperties(Object window)
        {
            // The default value of the feature dialogHeight is 430, the default value of the feature dialogWidth is 640
            // the value MUST BE an integer between 0 and 65536.
            ComUtil.PutPropertyToIDispatch(window, _dialogHeight, this.Height + "px");
            ComUtil.PutPropertyToIDispatch(window, _dialogLeft, this.Left + "px");
            ComUtil.PutPropertyToIDispatch(window, _dialogTop, this.Top + "px");
            ComUtil.PutPropertyToIDispatch(window, _dialogWidth, this.Width + "px");
        }

        /// <summary>
        /// Covers the top window and every nested frame. Frames also get the size properties and a
        /// replaced close function; the top window gets neither of the latter from this loop.
        /// </summary>
        private void LoadDialogArguments()
        {
            IHTMLWindow2 window = _browser.Document.Window.DomWindow as IHTMLWindow2;

            //MSDN: When in the IE9 standards or later modes, dialogArguments (IHTMLWindow2_dialogArguments) returns undefined in the main window of a modal dialog box. To work around this issue, define the dialogArguments property explicitly in the dialog box
            if (HTMLUtil.GetDocumentMode(window) >= 9)
            {
                ComUtil.PutPropertyToIDispatch_IE9StandardMode(window, "dialogArguments", DialogArguments);     //props being set on framed documents aren't seen in the top level document (no error thrown) - page title/url stay unchanged
            }
            else
            {
                ComUtil.PutPropertyToIDispatch(window, "dialogArguments", DialogArguments);     //props being set on framed documents aren't seen in the top level document (no error thrown) - page title/url stay unchanged
            }

            // In IE7 and IE8 compatible model, we need to pass the dialog size to the document
            PutDialogSizeProperties(_browser.Document.Window.DomWindow);


            // need to pass the arguments to the frames
            IHTMLDocument2 doc = _browser.Document.DomDocument as IHTMLDocument2;
            List<IHTMLWindow2> frameList = new List<IHTMLWindow2>();

            FindAllFrames(doc, frameList);

            if (null != frameList)
            {
                for (int i = 0; i < frameList.Count; i++)
                {
                    IHTMLWindow2 frame = frameList[i];
                    if (null != frame)
                    {
                        //MSDN: When in the IE9 standards or later modes, dialogArguments (IHTMLWindow2_dialogArguments) returns undefined in the main window of a modal dialog box. To work around this issue, define the dialogArguments property explicitly in the dialog box
                        if (HTMLUtil.GetDocumentMode(frame) >= 9)
                        {
                            ComUtil.PutPropertyToIDispatch_IE9StandardMode(frame, "dialogArguments", DialogArguments);
                        }
                        else
                        {
                            ComUtil.PutPropertyToIDispatch(frame, "dialogArguments", DialogArguments);
                        }


                        // In IE7 and IE8 compatible model, we need to pass the dialog size to the document
                        PutDialogSizeProperties(frame);

                        // fix the bug that sometimes js script error occurs when the modal dialog is closed
                        IHTMLDocument2 frameDoc = ComUtil.getFrameDocument(frame);
                        if (null != frameDoc)
                        {
                            JavaScriptUtil.ReplaceCloseFunction(frameDoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, so each frame is followed by its own descendants before its next sibling.
        /// Items that are not IHTMLWindow2 are skipped, and a null frame document ends that branch.
        /// </summary>
        private void FindAllFrames(IHTMLDocument2 doc, List<IHTMLWindow2> frameList)
        {
            if (null == doc)
                return;

            IHTMLFramesCollection2 frames = doc.frames;
            for (int i = 0; i < frames.length; i++)
            {
                Object index = i;
                Object frame = frames.item(ref index);
                IHTMLWindow2 window = frame as IHTMLWindow2;
                if (null != window)
                {
                    frameList.Add(window);

                    IHTMLDocument2 frameDoc = ComUtil.getFrameDocument(window);
                    FindAllFrames(frameDoc, frameList);
                }
            }
        }

        /// <summary>
        /// The opener is set on the top window and on every nested frame, using the IE9 variant
        /// wherever a document's mode is 9 or higher.
        /// </summary>
        private void StoreDialogOpener()
        {
            IHTMLWindow2 window = _browser.Document.Window.DomWindow as IHTMLWindow2;

            if (HTMLUtil.GetDocumentMode(window) >= 9)
            {
                 ComUtil.PutPropertyToIDispatch_IE9StandardMode(window, "opener", Opener);
            }
            else
            {
                ComUtil.PutPropertyToIDispatch(window, "opener", Opener);
            }


            // handle frames
            IHTMLDocument2 doc = _browser.Document.DomDocument as IHTMLDocument2;
            List<IHTMLWindow2> frameList = new List<IHTMLWindow2>();

            FindAllFrames(doc, frameList);

            if (null != frameList)
            {
                for (int i = 0; i < frameList.Count; i++)
                {
                    IHTMLWindow2 frame = frameList[i];
                    if (null != frame)
                    {
                        if (HTMLUtil.GetDocumentMode(frame) >= 9)
                        {
                            ComUtil.PutPropertyToIDispatch_IE9StandardMode(frame, "opener", Opener);
                        }
                        else
                        {
                            ComUtil.PutPropertyToIDispatch(frame, "opener", Opener);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after LoadDialogArguments. On the top window the raw feature strings, such as
        /// "300.5px", therefore overwrite the computed size values, while frames keep the computed
        /// ones. When no options were given, nothing is written.
        /// </summary>
        private void StoreDialogFeatures()
        {
            foreach (KeyValuePair<String, String> feature in this._features)
            {
                ComUtil.PutPropertyToIDispatch(_browser.Document.Window.DomWindow, feature.Key, feature.Value);
            }
        }

        #endregion

        #region Private Fields

        // the opener IHTMLWindow2 of the dialog
        private IHTMLWindow2 _opener;

        // the string to specify dialog options
        private String _dialogOptions;

        // whether this modal dialog has been initialized or not
        private bool _initialized;

        private Object _dialogArguments;

        // handle of the dialog form
        private IntPtr _dialogFormHandle;

        private SHDocVw.WebBrowserClass _unmanagedBrowser;

        private IntPtr _unmanagedBrowserPtr;

        private Dictionary<String, String> _features = new Dictionary<String, String>();

        private WindowEventHandler _windowEventHandler;

        #endregion
	}
}
