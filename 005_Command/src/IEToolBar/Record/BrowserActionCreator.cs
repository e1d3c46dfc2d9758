using System;
using System.Drawing;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// Creates, while recording, the actions that the Win32 events of the windows monitor show in one browser window:
    /// the browser's Back, Forward and Refresh (buttons and keys), the context menu, clicks on plug-ins, and the clicks,
    /// selections and text changes of the elements whose mouse handling the Win32 hook has taken over
    /// (DOMActionCreator.IsHandledByWin32Hook); the DOM events record the rest.
    /// </summary>
    public class BrowserActionCreator
    {
        private static ILog _logger = LogManager.GetLogger(typeof(BrowserActionCreator));

        private const int LeftButton = 0;
        private const int RightButton = 1;
        private const int VK_F5 = 0x74;
        private const int VK_BROWSER_BACK = 0xA6;
        private const int VK_BROWSER_FORWARD = 0xA7;
        private const int VK_BROWSER_REFRESH = 0xA8;

        private BrowserActionCollector _collector;

        public BrowserActionCreator(BrowserActionCollector collector)
        {
            _collector = collector;
        }

        /// <summary>
        /// Right button: the element under the mouse gets the context menu (ShowContextMenu, and ClickContextMenu when a
        /// menu item is chosen). Left button on an element handled by the Win32 hook: its click waits for the mouse click.
        /// </summary>
        public void Win32MouseDownHandler(int x, int y, int button)
        {
            IntPtr handle;
            IHTMLElement element = GetElementAt(x, y, out handle);
            if (element == null)
            {
                return;
            }

            DOMActionCreator creator = GetActionCreator(element);
            if (button == RightButton)
            {
                creator.LastMouseRightButtonDownElement = element;
                creator.LastMouseRightButtonDownTime = DateTime.Now;
                creator.CreateContextMenuActionAndSend(element, "contextmenu");
                return;
            }
            if (button == LeftButton && DOMActionCreator.LastMouseActions == null && creator.IsHandledByWin32Hook(element))
            {
                DOMActionCreator.LastMouseActions = creator.CreateClickAction(handle, x, y);
            }
            ComUtil.SafeReleaseComObject(element);
        }

        /// <summary>
        /// Left click: sends the mouse actions still waiting for it, and records a click on a plug-in window.
        /// </summary>
        public void Win32MouseClickHandler(int x, int y, int button)
        {
            IntPtr handle = Win32API.WindowFromPoint(x, y);
            DOMActionCreator creator = RootActionCreator;
            if (button != LeftButton || creator == null || !IsThisBrowser(handle))
            {
                return;
            }

            creator.Win32OnMouseClick();
            creator.CreateMouseClickAction(handle, x, y);
        }

        public void Win32MouseDblClickHandler(int x, int y, int button)
        {
            DOMActionCreator creator = RootActionCreator;
            if (button == LeftButton && creator != null && IsThisBrowser(Win32API.WindowFromPoint(x, y)))
            {
                creator.FlushRecordedActionsIfHandledByWin32Hook();
            }
        }

        /// <summary>
        /// F5 and the keyboard's browser keys, pressed in this browser, record BrowserRefresh, BrowserBack, BrowserForward.
        /// </summary>
        public void Win32KeyDownHandler(int keyCode)
        {
            if (!IsActiveBrowser(Win32API.GetForegroundWindow()))
            {
                return;
            }

            if (keyCode == VK_F5 || keyCode == VK_BROWSER_REFRESH)
            {
                CollectBrowserAction(new BrowserRefresh());
            }
            else if (keyCode == VK_BROWSER_BACK)
            {
                CollectBrowserAction(new BrowserBack());
            }
            else if (keyCode == VK_BROWSER_FORWARD)
            {
                CollectBrowserAction(new BrowserForward());
            }
        }

        /// <summary>
        /// A key typed in this browser comes after the mouse actions still waiting: they are sent first.
        /// </summary>
        public void Win32KeyUpHandler(int keyCode)
        {
            DOMActionCreator creator = RootActionCreator;
            if (creator != null && IsActiveBrowser(Win32API.GetForegroundWindow()))
            {
                creator.FlushRecordedActions();
            }
        }

        /// <summary>
        /// The Back, Forward and Refresh buttons of this browser's frame.
        /// </summary>
        public void Win32ButtonHandler(MSAAObject obj)
        {
            if (obj == null || !IsActiveBrowser(obj.Handle))
            {
                return;
            }

            string name = obj.Name == null ? "" : obj.Name;
            if (name.StartsWith("Back", StringComparison.OrdinalIgnoreCase))
            {
                CollectBrowserAction(new BrowserBack());
            }
            else if (name.StartsWith("Forward", StringComparison.OrdinalIgnoreCase))
            {
                CollectBrowserAction(new BrowserForward());
            }
            else if (name.StartsWith("Refresh", StringComparison.OrdinalIgnoreCase))
            {
                CollectBrowserAction(new BrowserRefresh());
            }
        }

        /// <summary>
        /// A window popped up from this browser: the click that opened it is sent before the new window's actions.
        /// </summary>
        public void Win32NewWindowHandler(IntPtr hwnd)
        {
            DOMActionCreator creator = RootActionCreator;
            if (creator != null && IsThisBrowser(hwnd))
            {
                creator.FlushRecordedActions();
            }
        }

        public void Win32TextChangeHandler(MSAAObject obj)
        {
            IHTMLElement element = GetElement(obj);
            if (element == null)
            {
                return;
            }

            DOMActionCreator creator = GetActionCreator(element);
            if ((element is IHTMLInputElement || element is IHTMLTextAreaElement) && creator.IsHandledByWin32Hook(element))
            {
                creator.CreateSetTextActionAndSend(element);
            }
            ComUtil.SafeReleaseComObject(element);
        }

        public void Win32SelectChangeHandler(MSAAObject obj)
        {
            IHTMLElement element = GetElement(obj);
            if (element == null)
            {
                return;
            }

            DOMActionCreator creator = GetActionCreator(element);
            IHTMLSelectElement select = element as IHTMLSelectElement;
            if (select != null && creator.IsHandledByWin32Hook(element))
            {
                creator.CreateSelectOneActionAndSend(element, select.selectedIndex);
            }
            ComUtil.SafeReleaseComObject(element);
        }

        #region Helpers

        private DOMActionCreator RootActionCreator
        {
            get
            {
                if (!IEManager.IsRecording || _collector.DOMActionCollectors.Count == 0)
                {
                    return null;
                }
                return _collector.DOMActionCollectors[0].ActionCreator;
            }
        }

        // the action creator of the element's document, else the root document's
        private DOMActionCreator GetActionCreator(IHTMLElement element)
        {
            IHTMLDocument2 doc = element.document as IHTMLDocument2;
            DOMActionCollector collector = FrameUtil.GetCollectorByDocument(_collector.DOMActionCollectors, doc);
            return collector != null ? collector.ActionCreator : _collector.DOMActionCollectors[0].ActionCreator;
        }

        private IHTMLElement GetElementAt(int x, int y, out IntPtr handle)
        {
            handle = Win32API.WindowFromPoint(x, y);
            if (RootActionCreator == null || !IsThisBrowser(handle))
            {
                return null;
            }

            IHTMLElement element = null;
            IHTMLDocument2 doc = _collector.Browser.Document as IHTMLDocument2;
            ComUtil.TryGetElementFromPoint(doc, new Point(x, y), out element);
            ComUtil.SafeReleaseComObject(doc);
            return element;
        }

        private IHTMLElement GetElement(MSAAObject obj)
        {
            if (obj == null || RootActionCreator == null || !IsThisBrowser(obj.Handle))
            {
                return null;
            }
            return ComUtil.MSAAToIHTMLElement(obj.GetIAccInterface());
        }

        // a window of this browser's tab (or a popup of its thread)
        private bool IsThisBrowser(IntPtr handle)
        {
            if (handle == IntPtr.Zero || _collector.Browser == null)
            {
                return false;
            }
            using (MSAAObject obj = new MSAAObject(handle))
            {
                return BrowserActionCollector.IsCurrentBrowserWindowsEvents(obj, _collector.BrowserIndex);
            }
        }

        // a window of this browser's frame, while this browser is the focused one
        private bool IsActiveBrowser(IntPtr handle)
        {
            if (!IEManager.IsRecording || handle == IntPtr.Zero || _collector.Browser == null)
            {
                return false;
            }
            return Win32API.GetRoot(handle) == (IntPtr)_collector.Browser.HWND
                && BrowserActionCollector.FocusedWindowIndex == _collector.BrowserIndex;
        }

        private void CollectBrowserAction(BrowserAction action)
        {
            _logger.Debug("Browser action recorded: " + action.Name);
            action.WindowIndex = _collector.BrowserIndex;
            _collector.CollectAction(action);
        }

        #endregion
    }
}
