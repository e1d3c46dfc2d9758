/*
 * Binds one HTML document to the playback engine. It injects scripts and event hooks into the
 * document, then finds the element for a DOM action and runs the action against it. Through COM
 * automation, attached events and the helpers it is passed to can call its public methods. While
 * the document is still loading, RegisterJS attaches to readystatechange so OnEvent can finish
 * registration once the document is ready. Dispose detaches those handlers and releases the
 * document wrapper.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using mshtml;

using log4net;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;

using System.Windows.Forms;
using System.Threading;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Playback
{
    /// <summary>
    /// AutoDual exposes every public method through IDispatch. That is how attachEvent and the
    /// registration helpers that receive this object reach OnEvent and the script-facing methods,
    /// so renaming them or changing their signatures changes what those callers see.
    /// </summary>
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class DOMActionPlayer
    {
        public const string BackGroundColor = "#FF0066";

        private static ILog _logger = LogManager.GetLogger(typeof(DOMActionPlayer));
        private IHTMLDocument2 _document;
        private IntPtr _docHandle;
        private bool _isCreatedByPopup;
        private List<IHTMLElement> _customElements;
        private static int _uniqueDocID = 0;

        //a batch file in java runtime has code like this:
        // runtime.getScriptRuntime().getBrowser().getHtmlDocument().getParentWindow().attachEvent(eventName, eventListeners[i]);
        //in this case, duplicated events are fired. I can't control that. So to avoid un-register before register event onreadystatechange
        //I just removed unregister from the code
        //so I use tag variable to prevent does attach  the same event twice
        private int _numberOfAttaching_onreadystatechange = 0;

        /// <summary>
        /// Supplies the browser index that RunAction searches in; the one-argument constructor
        /// leaves it null, so RunAction needs the two-argument form.
        /// </summary>
        private BrowserActionPlayer _browserPlayer;

        public IHTMLDocument2 Document
        {
            get { return _document; }
            // The old document's wrapper is released only when it wraps a different COM object,
            // and once released, no other reference to that wrapper can be used. Errors from the
            // comparison or release are logged at debug level, and the new value is still
            // assigned.
            set
            {
                try
                {
                    //In Windows 7, old doc is the same as new doc sometimes
                    //so if I release it, the new Document is gone
                    //so the check is added
                    IntPtr oldDoc = ComUtil.GetWrappedObjectPtr(_document);
                    IntPtr newDoc = ComUtil.GetWrappedObjectPtr(value);
                    if (oldDoc != newDoc)
                    {
                        Marshal.FinalReleaseComObject(_document);
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug(e);
                }
                _document = value;
            }
        }

        public List<IHTMLElement> CustomElements
        {
            get { return _customElements; }
            set { _customElements = value; }
        }

        public IntPtr DocHandle
        {
            get { return _docHandle; }
        }

        public bool IsCreatedByCreatePopup
        {
            get { return _isCreatedByPopup; }
        }

        public DOMActionPlayer(IHTMLDocument2 doc)
            : this(doc, null)
        {
        }

        public DOMActionPlayer(IHTMLDocument2 doc, BrowserActionPlayer browserPlayer)
        {
            _document = doc;
            // The container handle decides popup status: a non-zero handle whose window has no
            // parent per GetParent counts as created by a popup, and a zero handle never does. The
            // player releases the given document in Dispose or when Document is replaced.
            _docHandle = ComUtil.GetDocContainerHandle(doc);

            _isCreatedByPopup = (_docHandle != IntPtr.Zero && Win32API.GetParent(_docHandle) == IntPtr.Zero);
            _browserPlayer = browserPlayer;
        }

        public void UnRegisterJS()
        {
            JavaScriptUtil.UnDismissAlertDialog(_document, this);
        }
        /// <summary>
        /// forceRegister skips the ready-state test; OnEvent passes true once the document reports
        /// ready.
        /// </summary>
        public void RegisterJS(bool forceRegister)
        {
            if (_document != null)
            {
                if (forceRegister || (JavaScriptUtil.IsDocStateReady(_document)))
                {
                    // The full set of hooks is installed once per document, unless the environment
                    // variable checked here is "true" in any case, which forces reinstalling on
                    // every call.
                    if (!JavaScriptUtil.IsEventRegistered(_document) || "true".Equals(Environment.GetEnvironmentVariable("BUG_19369920_WORKAROUND"), StringComparison.OrdinalIgnoreCase))
                    {
                        JavaScriptUtil.RegisterEvents(_document, this);
                        JavaScriptUtil.RegisterRecordFunction(_document, this);
                        JavaScriptUtil.RegisterLogFunction(_document, this);
                        JavaScriptUtil.InjectScript(_document, this);
                        JavaScriptUtil.RegisterFlexFunctions(_document, this);
                        JavaScriptUtil.LogJavascriptErrors(_document, this);
                        JavaScriptUtil.RegisterOnErrorHandler(_document, this);
                    }
                    // UnRegisterJS restores the page's alert: each player of the document dismisses it again
                    JavaScriptUtil.DismissAlertDialog(_document, this);
                    // Extra event registration, made only for IE 9 rendering the page in document
                    // mode 5.
                    if (BrowserUtil.GetBrowserMajorVersion() == 9 && HTMLUtil.GetDocumentMode(_document) == 5)
                    {
                        JavaScriptUtil.RegisterEvents2(_document, this);
                    }
                    // Runs on every ready-state registration, whether or not the hooks were
                    // already present.
                    GlobalJS.LoadScript(_document);
                }
                else
                {
                    //should use _document.all.tags("html").item(0) instead of _document
                    //because Silverlight object model use it to tell whether the doc state is complete
                    //if this event does not fire (some edge case), flex function is not called like replay element does not exist
                    IHTMLDocument3 doc = _document as IHTMLDocument3;
                    if (doc != null)
                    {
                        // Each call made while the document is still loading attaches once more
                        // and bumps the counter, so two early calls mean two attachments for
                        // Dispose to detach.
                        doc.attachEvent("onreadystatechange", this);
                        _numberOfAttaching_onreadystatechange++;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the target element through DOMPathSearcher from the action's tag, type and
        /// index. It then hands the element and this player to the action, runs it and returns its
        /// IsActionSuccess. When no element is found, it logs and returns false without running the
        /// action; exceptions thrown by Run reach the caller.
        /// </summary>
        public bool RunAction(DOMAction action)
        {
            bool isActionSuccess = false;
            //Get current browser instance test
            int browserIndex = _browserPlayer.BrowserIndex;
            IHTMLElement element = DOMPathSearcher.SearchElementInUIThread(browserIndex, this._document, action.Tag, action.Type, action.Index);

            if (element != null)
            {
                // The logging handlers are attached before the action fires, so events the action
                // triggers are seen by OnEvent.
                RegisterEvent(element);

                action.Src = element;
                action.Player = this;

                action.Run();
                isActionSuccess = action.IsActionSuccess;
            }
            else
            {
                _logger.Debug(string.Concat("RunAction:", action, " element=null"));
            }
            return isActionSuccess;
        }

        private void RegisterEvent(IHTMLElement element)
        {
            // Only when JS event logging is on. Each event attached below arrives at OnEvent,
            // which logs its name and the element's outer HTML at info level; the element must
            // implement IHTMLElement2.
            if (GlobalSettings.IsLogJSEvent)
            {
                if (element != null)
                {
                    IHTMLElement2 element2 = element as IHTMLElement2;
                    element2.attachEvent("onactivate", this);
                    element2.attachEvent("onbeforeactivate", this);
                    element2.attachEvent("onblur", this);
                    element2.attachEvent("onchange", this);

                    element2.attachEvent("onclick", this);
                    element2.attachEvent("oncontextmenu", this);
                    element2.attachEvent("ondeactivate", this);
                    element2.attachEvent("ondrag", this);
                    element2.attachEvent("ondragend", this);
                    element2.attachEvent("ondragenter", this);
                    element2.attachEvent("ondragleave", this);
                    element2.attachEvent("ondragstart", this);
                    element2.attachEvent("ondrop", this);
                    element2.attachEvent("onfocus", this);
                    element2.attachEvent("onfocusin", this);
                    element2.attachEvent("onfocusout", this);

                    element2.attachEvent("onkeydown", this);
                    element2.attachEvent("onkeypress", this);
                    element2.attachEvent("onkeyup", this);
                    element2.attachEvent("onlosecapture", this);
                    element2.attachEvent("onmousedown", this);
                    element2.attachEvent("onmouseenter", this);
                    element2.attachEvent("onmouseleave", this);
                    element2.attachEvent("onmousemove", this);
                    element2.attachEvent("onmouseout", this);
                    element2.attachEvent("onmouseover", this);
                    element2.attachEvent("onmouseup", this);
                    element2.attachEvent("onpropertychange", this);
                    element2.attachEvent("onscroll", this);
                }
            }
        }

        /// <summary>
        /// Two players are equal when FrameUtil judges their documents equal; a null, a non-player,
        /// or any exception during the comparison gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null || !(obj is DOMActionPlayer))
                {
                    return false;
                }
                DOMActionPlayer other = obj as DOMActionPlayer;
                return FrameUtil.IsDocumentEqual(this.Document, other.Document);
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                IHTMLDocument3 doc = this._document as IHTMLDocument3;
                if (doc != null)
                {
                    // The post-decrement loop detaches once per recorded attachment: a count of 2
                    // runs detachEvent twice and leaves the counter at -1.
                    while (_numberOfAttaching_onreadystatechange-- > 0)
                    {
                        doc.detachEvent("onreadystatechange", this);
                    }
                }
                // Final release drops the wrapper's count to zero, so other holders of the same
                // document wrapper can no longer use it; any error is logged at debug level and
                // swallowed.
                Marshal.FinalReleaseComObject(this._document);
                this._document = null;
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
        }

        #region Dynamic Event
        public void windowOnUnLoad()
        {
        } 
        #endregion

        /// <summary>
        /// Opens an ExternalDialogForm for the URL, with this document's window as opener, and
        /// blocks in ShowDialog until the dialog closes, then returns its ReturnValue. Options that
        /// are not a string arrive as null.
        /// </summary>
        public object showModalDialog(string url, ref object varArgIn, ref object varOptions)
        {

            ExternalDialogForm dialog = new ExternalDialogForm();
            dialog.Url = url;
            dialog.Opener = _document.parentWindow;
            dialog.DialogArguments = varArgIn;
            dialog.DialogOptions = varOptions as string;

            dialog.ShowDialog(_document.parentWindow.opener as System.Windows.Forms.IWin32Window);

            return dialog.ReturnValue;
        }

        /// <summary>
        /// Shows the dialog without blocking, then returns the dialog's DOM window so the caller
        /// can script it.
        /// </summary>
        public object showModelessDialog(string url, ref object varArgIn, ref object varOptions)
        {
            ExternalDialogForm dialog = new ExternalDialogForm();
            dialog.Url = url;
            dialog.Opener = _document.parentWindow;
            dialog.DialogArguments = varArgIn;
            dialog.DialogOptions = varOptions as string;
            dialog.Show();

            // Pumps Windows messages every 100 ms until the dialog's browser has a document, so a
            // page that takes 350 ms is polled about four times; there is no time limit on this
            // wait.
            while (dialog.Browser.Document == null)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(100);
            }
            return dialog.Browser.Document.Window.DomWindow;
        }

        /// <summary>
        /// Null input is ignored; only an IHTMLElement is clicked, through MouseUtil.
        /// </summary>
        public void mouseClick(object srcElement)
        {
            if (srcElement == null)
                return;
            _logger.Debug("mouse click:" + (srcElement as IHTMLElement).tagName);
            if (srcElement is IHTMLElement)
            {
                MouseUtil.ClickOnElement(srcElement as IHTMLElement);
            }
        }

        /// <summary>
        /// These logging entry points pass their argument to log4net at the matching level.
        /// </summary>
        public void debug(Object str)
        {
            _logger.Debug(str);
        }

        public void info(Object str)
        {
            _logger.Info(str);
        }

        public void warn(Object str)
        {
            _logger.Warn(str);
        }

        public void error(Object str)
        {
            _logger.Error(str);
        }

        public void dismissAlertDialog(Object str)
        {
            ActionPlayer.AddDismissedAlertDialog(str.ToString());
        }

        public void logJavascriptError(Object str)
        {
            ActionPlayer.AddJavaScriptError(str.ToString());
        }

        /// <summary>
        /// Converts a raw script object with JavaScriptExecutionUtil and passes it to ActionPlayer;
        /// any parse or handling error is logged at debug level and not returned to the script.
        /// </summary>
        public void handleAsyncResult(Object result)
        {
            try
            {
                JsObject jsObj = JavaScriptExecutionUtil.ParseRawJsObject(result);
                ActionPlayer.HandleAsyncResult(jsObj);
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
        }

        /// <summary>
        /// For record function like, 
        /// _galdelix_recordAction('button', $(".sleep_sec")[0], 'click');
        /// </summary>
        public void record(object srcElement, string action, object parameters, string cleintId, string componentType,
                           string absoluteLocator)
        {
        }

        public void recordCustomAction(string ModuleId, object objSrcElement, object objOrginalSrcElement,
                                       string componentType, string action, object objParameterArray,
                                       object objActionAttributes, object objObjectAttributes)
        {
        }

        public void flexRecordEvent(object doc, string id, string action, object parameters, string isPassword)
        {
        }

        public bool isRecording()
        {
            return Core.IEManager.IsRecording;
        }

        public String flexGetEnvironment()
        {
            return FlexExtension.getEnvironment();
        }

        /// <summary>
        /// Dispatch id 0 is the default member, which is what the document invokes when this object
        /// is passed as an attachEvent handler.
        /// </summary>
        [DispId(0)]
        public void OnEvent(IHTMLEventObj e)
        {
            string eventName = e.type;
            // A ready-state change finishes a deferred RegisterJS once the document is ready. Any
            // other event comes from the logging hooks and is written out with its source
            // element's HTML. The source element and event object wrappers are released after use.
            if (string.Compare(eventName, "readystatechange", true) == 0)
            {
                if (JavaScriptUtil.IsDocStateReady(_document))
                {
                    RegisterJS(true);
                }
            }
            else
            {
                IHTMLElement src = e.srcElement;
                _logger.Info("\"" + eventName + "\" fires on: " + src.outerHTML);
                ComUtil.SafeReleaseComObject(src);
            }
            ComUtil.SafeReleaseComObject(e);
        }
    }
}
