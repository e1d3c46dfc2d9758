/*
 * Holds small commands that each read or change one aspect of a browser window and report it
 * through a ResultBase. They run a script, report the focused window, page title, recorded URL,
 * status bar text, window count and window title, capture the page while recording, and move or
 * size the browser. Commands that touch the page hand their work to the window's UI container with
 * Invoke and wait for it; the others read state directly. Name supplies the action string each
 * command is known by, and Load or LoadFieldsFromDictionary fills any fields before Execute runs.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    /// <summary>
    /// Executes the given script in the page of the command's window,
    /// on the UI thread of that window.
    /// </summary>
    internal class ExecuteJavaScriptCommand : CommandBase
    {
        public const string ActionName = "ExecJavaScript";
        private const string _javaScript = "JavaScript";
        private const string _javaScriptError = "JavaScript Runtime Error";
        private static ILog _logger = LogManager.GetLogger(typeof(ExecuteJavaScriptCommand));
        private string _script;

        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void Load(MessageData message)
        {
            base.Load(message);
            // The script text comes from the message itself rather than from an attribute
            // dictionary.
            _script = message.JavaScript;
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            ContainerControl container = IEManager.UIContainers[WindowIndex];
            if (container != null)
            {
                try
                {
                    // Invoke waits for ExecJavaScript to finish on the UI thread; an exception it
                    // rethrows surfaces here and becomes the runtime error entry.
                    container.Invoke(new IEManager.UIJob(this.ExecJavaScript));
                }
                catch (System.Exception e)
                {
                    _logger.Debug("ExecuteJavaScriptCommand.Execute", e);
                    result.IsSuccess = false;
                    result.Result.Add(ActionName, _javaScriptError);
                    return result;
                }
                // Reaching this line means only that the call returned; with no document,
                // ExecJavaScript returns without running the script and this still adds the
                // success message.
                result.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                result.Result.Add(ActionName,FailedMessage);
            }

            return result;
        }

        public void ExecJavaScript()
        {
            if (Document == null)
                return;

            IHTMLWindow2 window = null;
            try
            {
                window = Document.parentWindow;
                // The script runs through the document's parent window, with the language given as
                // "javascript".
                window.execScript(Script, "javascript");
            }
            catch (System.Exception e)
            {
                _logger.Debug("ExecuteJavaScriptCommand.ExecJavaScript", e);
                throw e;
            }
            finally
            {
                // The window COM reference is released whether or not the script threw.
                ComUtil.SafeReleaseComObject(window);
            }
        }
    }

    internal class GetFocusedWindowCommand : CommandBase
    {
        public const string ActionName = "GetFocusedWindow";
        private static ILog _logger = LogManager.GetLogger(typeof(GetFocusedWindowCommand));
        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            // Locking the player collection serialises this read of the focused index with other
            // code that locks the same collection.
            lock (IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
            {
                ResultBase result = new ResultBase();
                result.Source = this;
                DOMPathNode node = new DOMPathNode();
                node.Type = DOMPathNode.NodeType.window;
                // The answer is a window DOM node whose index attribute is the focused window
                // index, e.g. focused index 1 gives a window node with index "1".
                node.Attributes.Add(DOM_ATTRIBUTE_INDEX, BrowserActionPlayer.FocusedWindowIndex.ToString());
                result.DOMPath = node;
                return result;
            }
        }
    }

    internal class GetPageTitleCommand : CommandBase
    {
        public const string ActionName = "GetPageTitle";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            // Unlike most commands here, a missing document is reported by throwing an exception,
            // not by a result entry.
            IHTMLDocument2 htmlDoc = Document;
            ResultBase result = new ResultBase();
            result.Source = this;
            if (htmlDoc != null)
            {
                result.Result.Add(ActionName, htmlDoc.title);
                return result;
            }
            throw new System.Exception("Error when get page title: Document is null.");
        }
    }

    internal class GetRecordedURLCommand : CommandBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GetRecordedURLCommand));
        public const string ActionName = "GetRecordedURL";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.IsSuccess = false;
            result.Source = this;
            // The document is read on the window's UI thread; Invoke waits, so the result is
            // filled before it is logged and returned.
            IEManager.UIContainers[WindowIndex].Invoke(new MethodInvoker(delegate()
               {
                   try
                   {
                       IHTMLDocument2 htmlDoc = this.Document;
                       if (htmlDoc != null)
                       {
                           result.Result.Add(ActionName, htmlDoc.url);
                           result.IsSuccess = true;
                       }

                   }
                   catch (System.Exception e)
                   {
                       _logger.Debug("Get Document URL failed.", e);
                       // On failure the key is still present, with an empty string, and IsSuccess
                       // stays false.
                       result.Result.Add(ActionName, "");
                   }
               }));
            _logger.Debug("Start get Document URL result:" + result);
            return result;
        }
    }

    internal class GetStatusBarTextCommand : CommandBase
    {
        public const string ActionName = "GetStatusBarText";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            // Builds the result with a collection initializer that adds a single entry holding the
            // browser's status text.
            return new ResultBase() { Source = this, Result = { { ActionName, BrowserPlayer.Browser.StatusText } } };
        }
    }

    /// <summary>
    /// For Modal Popup
    /// </summary>
    internal class GetWindowCountCommand : CommandBase
    {
        public const string ActionName = "GetWindowCount";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            int count = 0;
            // Playback takes precedence over recording; in neither mode the count stays zero, e.g.
            // three playing browsers give "3".
            if (IEManager.IsPlaybacking)
            {
                count = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.Count;
            }
            else if (IEManager.IsRecording)
            {
                count = IEManager.Instance.ActionRecorder.BrowserActionCollectors.Count;
            }
            return new ResultBase(){ Source = this, Result = { { ActionName, count.ToString() } }};
        }
    }

    internal class GetWindowTitleCommand : CommandBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GetWindowTitleCommand));
        public const string ActionName = "GetWindowTitle";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            try
            {
                // The window index is checked against the container count, but the title is read
                // for the player's BrowserIndex; an out-of-range index gives an unsuccessful
                // result with no title entry.
                if (WindowIndex >= 0 && WindowIndex < IEManager.UIContainers.Count)
                {
                    string title = BrowserUtil.GetWindowTitleInUIThread(BrowserPlayer.BrowserIndex);
                    result.Result.Add(ActionName, title.ToString());
                    result.IsSuccess = true;
                }
                return result;
            }
            catch (System.Exception)
            {
                result.IsSuccess = false;
                return result;
            }
        }
    }

    // Record "ScreenCapture"
    internal class ScreenCaptureCommnand : CommandBase
    {
        private Record.BrowserActionCollector _browserCollector;
        public const string ActionName = "ScreenCapture";
        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Overrides without calling the base, so no attributes at all are loaded for this command.
        /// </summary>
        public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            // The ScreenCaptureCommand has no filed 
           
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            // Captures only while recording or capturing; otherwise the empty result is returned.
            if (IEManager.IsRecording || IEManager.IsCapturing)
            {
                List<Record.BrowserActionCollector> collectors = IEManager.Instance.ActionRecorder.BrowserActionCollectors;
                if (collectors != null && collectors.Count > 0)
                {
                    // The last collector is used, and the same index picks the browser handle and
                    // the UI container, so all three refer to the most recently added browser.
                    _browserCollector = collectors[collectors.Count - 1];

                    SHDocVw.WebBrowserClass webBrowser = null;
                    System.IntPtr webBrowserHandle;

                    Util.BrowserUtil.TryGetBrowserAndHandle(collectors.Count - 1, out webBrowser, out webBrowserHandle);
                    // The browser window is displayed before the capture is started.
                    Util.Win32API.DisplayWindow(webBrowserHandle.ToInt32());

                    ContainerControl container = IEManager.UIContainers[collectors.Count - 1];
                    // CapturePageComplete runs on that window's UI thread through Invoke and reads
                    // _browserCollector, so that field must be set before this call.
                    container.Invoke(new IEManager.UIJob(CapturePageComplete));
                }
            }
            return result;
        }


        private void CapturePageComplete()
        {
            if (_browserCollector == null) return;
            string strLocationUri = (_browserCollector.Browser.Document as mshtml.IHTMLDocument2).url;
            string strPageTitle = (_browserCollector.Browser.Document as mshtml.IHTMLDocument2).title;
            _browserCollector.CapturePage();
        }


    }


    // "SetBrowserLocation"
    internal class SetBrowserLocationCommand : CommandBase
    {
        // Attributes
        private readonly string LocationStatusAttr = "LocationStatus";
        private readonly string LocationParametersAttr = "LocationParameters";
        
        private readonly string MaxSize = "Max";
        private readonly string MinSize = "Min";
        private readonly string CustomLocation = "CustomLocation";

        // ShowWindow commands
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;

        // Action Name
        public const string ActionName = "SetBrowserLocation";
        /// <summary>
        /// Stays -1 when LocationStatus is missing or unrecognised, in which case Execute changes
        /// nothing; 0 means maximise, 1 minimise and 2 a custom position.
        /// </summary>
        private int _locationStatus = -1;
        private int _left = -1;
        private int _top = -1;
        private int _width = -1;
        private int _height = -1;

        // Action Name
        public override string Name
        {
            get { return ActionName; }
        }

        // Load from dictionary
        public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(LocationStatusAttr))
            {
                string locationStatus = (string)attributes[LocationStatusAttr];
                // The comparisons ignore case, so "max", "MAX" and "Max" all select maximise.
                if (string.Compare(MaxSize, locationStatus, true) == 0)
                {
                    _locationStatus = 0;
                }
                else if(string.Compare(MinSize, locationStatus, true) == 0)
                {
                    _locationStatus = 1;
                }
                else if(string.Compare(CustomLocation, locationStatus, true) == 0)
                {
                    _locationStatus = 2;
                }
            }

            if (attributes.ContainsKey(LocationParametersAttr))
            {
                string locationParameter = (string)attributes[LocationParametersAttr];
                // Coordinates are parsed only for the custom status, so LocationStatus has to be
                // read before this check, as it is above.
                if( _locationStatus == 2 && !string.IsNullOrEmpty(locationParameter))
                {
                    string[] parameters = locationParameter.Split(',');

                    // Expects exactly four comma-separated integers in left, top, width, height
                    // order, e.g. "10,20,800,600" gives left 10, top 20, width 800 and height 600;
                    // any other count leaves all four at -1.
                    if (parameters.Length == 4)
                    {
                        _left = int.Parse(parameters[0]);
                        _top = int.Parse(parameters[1]);
                        _width = int.Parse(parameters[2]);
                        _height = int.Parse(parameters[3]);
                    }
                }
            }
        }

        // Execute  Default
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            // The window handle is taken from the player's browser HWND property.
            System.IntPtr hwnd = (System.IntPtr)this.BrowserPlayer.Browser.HWND;
            if (_locationStatus == 0)
            {
                Win32API.ShowWindow(hwnd, SW_SHOWMAXIMIZED);
            }
            else if (_locationStatus == 1)
            {
                Win32API.ShowWindow(hwnd, SW_SHOWMINIMIZED);
            }
            else if (_locationStatus == 2)
            {
                // Restores the window from a maximised or minimised state before SetWindowPos
                // applies the custom position and size.
                Win32API.ShowWindow(hwnd, SW_RESTORE);
                Win32API.SetWindowPos(hwnd, 0, _left, _top, _width, _height, 0);
            }
            return result;
        }
    }
} // namespace
