/*
 * Lets capture mode pick the accessible object under the mouse and report a path to it.
 * IsSupported runs first for a mouse position: it decides whether the window under the cursor is
 * one this extension handles and, if so, builds the object at that point into _captureObject.
 * Execute then turns that object into a result: a window path for content in the browser's
 * notification bar, or an accessible-object path with position attributes otherwise. Static fields
 * hold the last accepted handle, rectangle, object and result, so capturing the same object again
 * reuses the earlier result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Recorder;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;

using log4net;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command
{
    public class CaptureObjectCommand : MSAACommand
    {
        #region Const String

        public const string ActionName = "CaptureObject";
        private const string _captureIdAttrName = "CaptureId";

        #endregion

        #region Variables

        /// <summary>
        /// Echoed unchanged in every result under "CaptureId", failed ones included; stays "" when
        /// the request carried none.
        /// </summary>
        private string _captureId = "";

        private MSAAObject _captureObject;
        /// <summary>
        /// Static, so this persists across command instances. IsSupported sets it and Execute reads
        /// it, so Execute depends on IsSupported having run for the same position.
        /// </summary>
        private static IntPtr _lastSupportedHandle;
        private static MSAAObject _lastCapturedObject;
        private static ResultBase _lastCapturedResult;
        /// <summary>
        /// A width of 0 means no ActiveX rectangle has been accepted yet. Otherwise, IsSupported
        /// replaces it only with a rectangle that contains it, so it can grow but not shrink.
        /// </summary>
        private static Rectangle _lastSupportedObjectRect;
        private static ILog _logger = LogManager.GetLogger(typeof(CaptureObjectCommand));

        #endregion

        #region Proerties

        public override string Name
        {
            get
            {
                return CaptureObjectCommand.ActionName;
            }
        }

        #endregion

        #region Methods

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_captureIdAttrName))
            {
                this._captureId = attributes[_captureIdAttrName];
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.DOMPath = null;
            result.IsSuccess = false;

            // With no object from IsSupported, the result stays a failure that carries only the
            // capture id.
            if (this._captureObject != null)
            {
                int index;
                // index is produced alongside the object and feeds GenerateMSAAPath below.
                this._captureObject = ObjectPath.GetValidObject(
                    this._captureObject, out index, true);

                bool isInNotification = false;
                // Walks up the parent chain from the last accepted window; any ancestor of class
                // "Frame Notification Bar" marks the capture as inside the notification bar.
                for (IntPtr hwnd = _lastSupportedHandle;
                    hwnd != IntPtr.Zero; hwnd = Win32API.GetParent(hwnd))
                {
                    string className = Win32API.GetWindowClass(hwnd);
                    if (string.Compare("Frame Notification Bar",
                        className, true) == 0)
                    {
                        isInNotification = true;
                        break;
                    }
                }

                ScreenHighlight.HighLight(this._captureObject, HighLightMode.Capture);
                // Capturing the same object as last time reuses the cached result; the capture id
                // set below is then written onto it.
                if (_lastCapturedObject != null &&
                    _lastCapturedObject.Equals(this._captureObject))
                {
                    result = _lastCapturedResult;
                }
                else if (isInNotification)
                {
                    // Notification-bar content gets a path to the active browser window, found
                    // from the root of the last accepted handle.
                    IntPtr rootHandle = Win32API.GetRoot(_lastSupportedHandle);
                    _logger.Debug(BrowserUtil.GetActiveTabIndex(rootHandle));
                    result.DOMPath = ObjectPath.GenerateWindowPath(
                        BrowserUtil.GetActiveWindowIndex(rootHandle));
                    result.IsSuccess = true;
                    _lastCapturedResult = result;
                    _lastCapturedObject = this._captureObject;
                }
                else
                {
                    result.DOMPath = ObjectPath.GenerateMSAAPath(this._captureObject, index);
                    // A null path leaves the result failed and does not update the cache, so the
                    // next capture of this object is worked out again.
                    if (result.DOMPath != null)
                    {
                        result.ElementAttributes.Add(GetMSAAObjectPositionCommand.GetObjectPositionAttrs(
                            this._captureObject));
                        if (this._captureObject.IsActiveX())
                        {
                            result.TreeNodes.Add(this._captureObject.HTMLElement);
                        }

                        result.IsSuccess = true;
                        _lastCapturedResult = result;
                        _lastCapturedObject = this._captureObject;
                    }
                }
            }

            if (result.Result.ContainsKey(_captureIdAttrName))
            {
                result.Result[_captureIdAttrName] = this._captureId;
            }
            else
            {
                result.Result.Add(_captureIdAttrName, this._captureId);
            }

            return result;
        }

        /// <summary>
        /// Returns false at once unless a capture mode is on. A window counts if it is the last
        /// accepted handle, or if it belongs to a hooked process and the action collector does not
        /// ignore it; in the second case it becomes the new accepted handle.
        /// </summary>
        public bool IsSupported()
        {
            if (!IEManager.IsCapturing && !IEManager.IsCapturingObjectTest)
            {
                return false;
            }

            bool isSameObject = false;
            Point point = MouseOp.GetMousePos();
            IntPtr handle = Win32API.WindowFromPoint(point.X, point.Y);
            if (_lastSupportedHandle == handle)
            {
                isSameObject = true;
            }
            else
            {
                int pid = Win32API.GetWindowProcessId(handle);
                if (WindowsHook.IsProcessHooked(pid) && !MSAAActionCollector.IgnoreEvent(handle, true))
                {
                    _lastSupportedHandle = handle;
                    isSameObject = true;
                }
            }

            if (isSameObject)
            {
                this._captureObject = new MSAAObject(point.X, point.Y);
                this._captureObject.Handle = handle;

                IntPtr rootHandle = Win32API.GetRoot(handle);
                string browserClass = Win32API.GetWindowClass(rootHandle);

                // Under any other root window class, an accepted window is always supported. Under
                // "IEFrame" the object must lie within the stored rectangle, sit in the
                // notification bar, or be on an ActiveX element for which OnBeforeCreateAction
                // returns false.
                if (string.Compare(browserClass, "IEFrame", true) == 0)
                {
                    Rectangle rect = this._captureObject.GetRect();
                    if (_lastSupportedObjectRect.Width > 0)
                    {
                        // For example, a stored rectangle at (0,0) sized 800x600 accepts an object
                        // at (10,10) sized 50x20 at once, skipping the ActiveX lookup.
                        if (_lastSupportedObjectRect.Contains(rect) ||
                            _lastSupportedObjectRect.Equals(rect))
                        {
                            return true;
                        }
                    }

                    for (IntPtr hwnd = handle;
                        hwnd != IntPtr.Zero; hwnd = Win32API.GetParent(hwnd))
                    {
                        string className = Win32API.GetWindowClass(hwnd);
                        if (string.Compare("Frame Notification Bar",
                            className, true) == 0)
                        {
                            return true;
                        }
                    }

                    IHTMLElement ele = ObjectSearcher.GetActiveXElement(handle, point);
                    if (ele != null &&
                        !ExtensionManager.OnBeforeCreateAction(
                        MSAAToolbarExtension.MSAA_GUID, "MSAA", ele, null))
                    {
                        if (_lastSupportedObjectRect.Width == 0 ||
                            rect.Contains(_lastSupportedObjectRect))
                        {
                            _lastSupportedObjectRect = rect;
                        }

                        this._captureObject.HTMLElement = ele;
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            // Every rejected position clears the on-screen highlight.
            ScreenHighlight.UnHighLight();
            return false;
        }
        #endregion
    }
}
