/*
 * Records user actions on non-browser windows through Microsoft Active Accessibility while the
 * toolbar is recording. AttachEvent subscribes this instance to an accessibility event hook and to
 * the WindowsMonitor mouse and key callbacks. On mouse down, a list or combo selection or a menu
 * item is recorded at once; for anything else the object under the pointer and a prepared click
 * action are stored, and the later click or mouse-up turns them into a check, click, plain mouse
 * click or drag-drop. Key-up records set-text actions on the tracked focused text object.
 * IgnoreEvent and its helpers filter out windows that the browser itself handles.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Hook;
using Accessibility;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Recorder
{
    /// <summary>
    /// All tracking state is static and shared by every instance; the handlers wired in AttachEvent
    /// are bound to whichever instance first created the hook and monitor.
    /// </summary>
    public class MSAAActionCollector
    {
        /// <summary>
        /// Non-null once AttachEvent has subscribed the mouse and key handlers, so later calls do
        /// not subscribe them again.
        /// </summary>
        private static WindowsMonitor _winMonitor;
        /// <summary>
        /// Non-null once AttachEvent has installed the accessibility hook; it is created at most
        /// once per process.
        /// </summary>
        private static MSAAEventHook _msaaHook;
        private MSAAActionCreator _actionCreator;
        /// <summary>
        /// Cleared by every non-duplicate mouse down and set again only when the down reaches the
        /// stored-click branch; click and mouse-up handlers return early while it is false.
        /// </summary>
        private static bool _handleClick = true;
        /// <summary>
        /// Serializes the three mouse handlers, which read and write the static fields below.
        /// </summary>
        private static object _lockObj = new object();
        /// <summary>
        /// Position and tick time of the last mouse down, written by IgnoreDuplicateMessage;
        /// CheckMouseUp compares against the position to detect a drag.
        /// </summary>
        private static int _lastMouseDownX = 0;
        private static int _lastMouseDownY = 0;
        private static long _lastMouseDownTime = 0;
        /// <summary>
        /// Position and tick time of the last mouse click, kept apart from the down history so the
        /// two message kinds do not suppress each other.
        /// </summary>
        private static int _lastMouseClickX = 0;
        private static int _lastMouseClickY = 0;
        private static long _lastMouseClickTime = 0;
        /// <summary>
        /// Last text-role object seen in a focus event, or the focused window wrapped in
        /// CheckKeyUp; set-text actions are built from it.
        /// </summary>
        private static MSAAObject _focusedText = null;
        /// <summary>
        /// A single remembered handle whose key-ups were filtered once; later key-ups in it return
        /// without calling IgnoreEvent again.
        /// </summary>
        private static IntPtr _ignoredHandle = IntPtr.Zero;
        /// <summary>
        /// Object under the pointer at the last mouse down that reached the fallback branch; a
        /// select or menu down leaves the earlier value but clears _handleClick.
        /// </summary>
        private static MSAAObject _pointObj = null;
        /// <summary>
        /// Click action prepared at mouse down and sent by CheckMouseClick when the clicked object
        /// is not a check box, radio button or button.
        /// </summary>
        private static MSAAMouseClick _lastMouseClickAction = null;

        public MSAAActionCollector()
        {
            // The creator is given a reference back to this collector.
            _actionCreator = new MSAAActionCreator(this);
        }

        public void AttachEvent()
        {
            if (_msaaHook == null)
            {
                _msaaHook = new MSAAEventHook();
                _msaaHook.OnWindowsEvent += new MSAAEventHook.WindowsEventHandler(OnEvent);
                _msaaHook.InstallEventHook();
            }
            if (_winMonitor == null)
            {
                _winMonitor = WindowsMonitor.GetInstance();
                _winMonitor.OnMouseClick += new WindowsMonitor.MouseClickHandler(CheckMouseClick);
                _winMonitor.OnMouseDown += new WindowsMonitor.MouseDownHandler(CheckMouseDown);
                _winMonitor.OnMouseUp += new WindowsMonitor.MouseUpHandler(CheckMouseUp);
                _winMonitor.OnKeyUp += new WindowsMonitor.KeyUpHandler(CheckKeyUp);
            }
        }

        /// <summary>
        /// Events for object ID -8 or child ID -9 are dropped. For event type 0x8005, the source is
        /// wrapped and kept in _focusedText only when its role is Text, so CheckKeyUp can use it
        /// later.
        /// </summary>
        private void OnEvent(IntPtr hwnd, Int32 dwObjectID, Int32 dwChildID, UInt32 eventType)
        {
            if (dwObjectID == -8 || dwChildID == -9)
            {
                return;
            }
            if (eventType == 0x8005)
            {
                MSAAObject obj = new MSAAObject(hwnd, dwObjectID, dwChildID);
                if (obj.GetRole() == AccRole.RoleType.Text)
                {
                    _focusedText = obj;
                }
            }
        }

        /// <summary>
        /// Returns true when the window should not be recorded by this extension. A zero handle is
        /// always ignored. The checks run in order: page content, browser chrome, the Flash window
        /// while Flex support is on, roots whose class contains SunAwtFrame or JBufferedFrame, and
        /// finally a #32770 root when isCapture is false.
        /// </summary>
        public static bool IgnoreEvent(IntPtr handle, int x, int y, bool isCapture)
        {
            if (handle != IntPtr.Zero)
            {
                if (IsHTMLEvent(handle, x, y))
                {
                    return true;
                }
                if (IsBrowserUIEvent(handle))
                {
                    return true;
                }
                string windowClass = Win32API.GetWindowClass(handle);
                if (String.Compare("MacromediaFlashPlayerActiveX", windowClass, true) == 0
                    && ExtensionManager.IsFlexSupportEnabled())
                {
                    return true;
                }
                IntPtr rootHandle = Win32API.GetRoot(handle);
                string rootClass = Win32API.GetWindowClass(rootHandle);
                if (!String.IsNullOrEmpty(rootClass))
                {
                    if (rootClass.IndexOf("SunAwtFrame") >= 0 || rootClass.IndexOf("JBufferedFrame") >= 0)
                    {
                        return true;
                    }
                }
                // Only the capture path records inside #32770 roots; CheckMouseDown and CheckKeyUp
                // pass false, so they skip them.
                if (!isCapture && String.Compare("#32770", rootClass, true) == 0)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passing -1, -1 skips the point-based plugin probe in IsHTMLEvent, because that probe
        /// needs both coordinates to be non-negative.
        /// </summary>
        public static bool IgnoreEvent(IntPtr handle, bool isCapture)
        {
            return IgnoreEvent(handle, -1, -1, isCapture);
        }

        /// <summary>
        /// Returns true when the window is page content or a drop-down belonging to the browser.
        /// Other window classes, and a zero handle, give false.
        /// </summary>
        public static bool IsHTMLEvent(IntPtr handle, int x, int y)
        {
            if (handle != IntPtr.Zero)
            {
                string windowClass = Win32API.GetWindowClass(handle);
                if (String.Compare("Internet Explorer_Server", windowClass, true) == 0)
                {
                    // An accessible object at the point whose description contains "PLUGIN:
                    // type=Object" returns false, so embedded objects in a page are still recorded
                    // here.
                    if (x >= 0 && y >= 0)
                    {
                        MSAAObject obj = new MSAAObject(x, y);
                        string description = obj.GetDescription();
                        if (!String.IsNullOrEmpty(description)
                            && description.IndexOf("PLUGIN: type=Object", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return false;
                        }
                    }
                    
                    // A content window with no parent counts as HTML. Under Shell DocObject View,
                    // the grandparent decides: TabWindowClass always counts, and Shell Embedding
                    // counts only when its root is an external dialog. Any other parent chain
                    // falls through to false.
                    IntPtr parentHandle = Win32API.GetParent(handle);
                    string parentClass = Win32API.GetWindowClass(parentHandle);
                    if (parentHandle == IntPtr.Zero)
                    {
                        return true;
                    }
                    else if (String.Compare("Shell DocObject View", parentClass, true) == 0)
                    {
                        parentHandle = Win32API.GetParent(parentHandle);
                        parentClass = Win32API.GetWindowClass(parentHandle);
                        if (String.Compare("TabWindowClass", parentClass, true) == 0)
                        {
                            return true;
                        }
                        else if (String.Compare("Shell Embedding", parentClass, true) == 0)
                        {
                            IntPtr rootHandle = Win32API.GetRoot(parentHandle);
                            if (Oracle.GALDELIX.OpenScript.IEToolBar.Util.BrowserUtil.IsExternalDialog(rootHandle))
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (String.Compare("Internet Explorer_TridentCmboBx", windowClass, true) == 0
                    || String.Compare("Internet Explorer_TridentLstBox", windowClass, true) == 0)
                {
                    return true;
                }
                else if (String.Compare("ComboLBox", windowClass, true) == 0)
                {
                    // A ComboLBox list is matched to the control it drops from by probing 2 pixels
                    // right of its left edge and 2 pixels above its top. For example, with Left
                    // 100 and Top 200 the probe is (102, 198), which lands on the combo box above
                    // the list.
                    Rectangle rect = Win32API.GetWindowRect(handle);
                    int x1 = rect.Left + 2;
                    int y1 = rect.Top - 2;
                    handle = Win32API.WindowFromPoint(x1, y1);
                    windowClass = Win32API.GetWindowClass(handle);
                    if (String.Compare("Internet Explorer_TridentCmboBx", windowClass, true) == 0)
                    {
                        return true;
                    }
                }
                else if (String.Compare("#32768", windowClass, true) == 0)
                {
                    return true;
                }
                else if (String.Compare("Auto-Suggest Dropdown", windowClass, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the window's root is IEFrame and no window on its parent chain is the
        /// page content server or the notification bar. The outer loop runs at most twice so that a
        /// popup menu can be redirected once.
        /// </summary>
        public static bool IsBrowserUIEvent(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                for (int i = 0; i < 2; i++)
                {
                    IntPtr rootHandle = Win32API.GetRoot(handle);
                    string className = Win32API.GetWindowClass(rootHandle);
                    if (String.Compare(className, "IEFrame", true) == 0)
                    {
                        for (IntPtr aHandle = handle; aHandle != IntPtr.Zero; aHandle = Win32API.GetParent(aHandle))
                        {
                            string windowClass = Win32API.GetWindowClass(aHandle);
                            if (String.Compare("Internet Explorer_Server", windowClass, true) == 0)
                            {
                                return false;
                            }
                            if (String.Compare("Frame Notification Bar", windowClass, true) == 0)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    else if (Win32API.IsPopupMenu(ref handle))
                    {
                        Rectangle rect = Win32API.GetWindowRect(handle);
                        int x = rect.Left + 2;
                        int y = rect.Top - 2;
                        handle = Win32API.WindowFromPoint(x, y);
                        if (handle != IntPtr.Zero)
                        {
                            continue;
                        }
                    }
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// The role checks below return false for null, so callers can pass the result of a hit
        /// test without checking it first.
        /// </summary>
        private bool CheckMenuClick(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.Role == AccRole.RoleType.MenuItem)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Push, split and spin buttons all record as a click.
        /// </summary>
        private bool CheckButtonClick(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.Role == AccRole.RoleType.PushButton || msaaObj.Role == AccRole.RoleType.SplitButton
                    || msaaObj.Role == AccRole.RoleType.SpinButton)
                {
                    return true;
                }
            }
            return false;
        }

        private bool CheckRadioButtonSelect(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.Role == AccRole.RoleType.RadioButton)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True for a Text-role object whose parent exists and is not within five levels of a
        /// ComboBox, so combo box edit fields produce no set-text action. A missing parent also
        /// gives false.
        /// </summary>
        private bool CheckSetText(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.GetRole() == AccRole.RoleType.Text)
                {
                    MSAAObject parentObj = msaaObj.GetParent();
                    if (parentObj != null)
                    {
                        if (!IsInComboBox(parentObj))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool CheckCheckBoxCheck(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.Role == AccRole.RoleType.CheckButton)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the list item's direct parent is a List or a ComboBox.
        /// </summary>
        private bool CheckSelect(MSAAObject msaaObj)
        {
            if (msaaObj != null)
            {
                if (msaaObj.GetRole() == AccRole.RoleType.ListItem)
                {
                    MSAAObject parentObj = msaaObj.GetParent();
                    if (parentObj != null)
                    {
                        if (parentObj.GetRole() == AccRole.RoleType.List || parentObj.GetRole() == AccRole.RoleType.ComboBox)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The duplicate check runs before _handleClick is cleared, so a repeated down at the same
        /// point within two seconds leaves the state of the first down untouched.
        /// </summary>
        private void CheckMouseDown(int x, int y, int button)
        {
            lock (_lockObj)
            {
                if (button != 0)
                {
                    return;
                }
                //Is not recording
                if (!MSAAToolbarExtension.IsRecording)
                {
                    return;
                }

                if (IgnoreDuplicateMessage(x, y, true))
                {
                    return;
                }

                // _handleClick is cleared before the ignore test, so a down in an ignored window
                // also silences the click and mouse-up that follow.
                _handleClick = false;
                IntPtr handle = Win32API.WindowFromPoint(x, y);
                if (IgnoreEvent(handle, x, y, false))
                {
                    return;
                }
                MSAAObject msaaObj = new MSAAObject(x, y);
                if (CheckSelect(msaaObj))
                {
                    MSAAObject comboBox;
                    // The target is the nearest ComboBox among the item and its ancestors;
                    // otherwise it is the item's direct parent, which CheckSelect has already
                    // confirmed is a List or ComboBox.
                    if (TryGetComboBox(msaaObj, out comboBox))
                    {
                        _actionCreator.CreateSelectAction(msaaObj, comboBox);
                    }
                    else
                    {
                        _actionCreator.CreateSelectAction(msaaObj, msaaObj.GetParent());
                    }
                }
                else if (CheckMenuClick(msaaObj))
                {
                    _actionCreator.CreateSelectNodeAction(msaaObj);
                }
                else
                {
                    // Storing the object and a prepared click action defers the choice to
                    // CheckMouseClick, or to CheckMouseUp if the pointer moved.
                    _pointObj = msaaObj;
                    _lastMouseClickAction = _actionCreator.GetMouseClickAction(msaaObj, x, y);
                    _handleClick = true;
                }
            }
        }

        /// <summary>
        /// Reuses _pointObj from the mouse down, and hit-tests the click point only when no down
        /// has stored an object. Radio buttons and check boxes become check actions, buttons become
        /// click actions, and everything else sends the prepared mouse click.
        /// </summary>
        private void CheckMouseClick(int x, int y, int button)
        {
            lock (_lockObj)
            {
                if (button != 0)
                {
                    return;
                }

                //Is not recording
                if (!MSAAToolbarExtension.IsRecording)
                {
                    return;
                }

                if (IgnoreDuplicateMessage(x, y, false))
                {
                    return;
                }

                if (!_handleClick)
                {
                    return;
                }
                MSAAObject msaaObj = _pointObj;
                if (_pointObj == null)
                {
                    msaaObj = new MSAAObject(x, y);
                }

                if (CheckRadioButtonSelect(msaaObj))
                {
                    _actionCreator.CreateCheckAction(msaaObj);
                }
                else if (CheckCheckBoxCheck(msaaObj))
                {
                    _actionCreator.CreateCheckAction(msaaObj);
                }
                else if (CheckButtonClick(msaaObj))
                {
                    _actionCreator.CreateClickAction(msaaObj);
                }
                else
                {
                    // The ObjectPath index buffer is flushed before the stored click action is
                    // sent.
                    ObjectPath.FlushLastIndexBuffer();
                    _actionCreator.SendAction(_lastMouseClickAction);
                }
            }
        }

        /// <summary>
        /// A release at a different point than the last down, with a stored object, records a
        /// drag-drop from the down coordinates. For example, a down at (10, 10) and an up at (50,
        /// 10) give a drag from (10, 10) to (50, 10). A release at the same point records nothing
        /// here.
        /// </summary>
        private void CheckMouseUp(int x, int y, int button)
        {
            lock (_lockObj)
            {
                if (button != 0)
                {
                    return;
                }

                //Is not recording
                if (!MSAAToolbarExtension.IsRecording)
                {
                    return;
                }

                if (!_handleClick)
                {
                    return;
                }

                if (_lastMouseDownX == x && _lastMouseDownY == y)
                {
                    return;
                }
                if (_pointObj != null)
                {
                    _actionCreator.CreateDragDropAction(_pointObj, _lastMouseDownX, _lastMouseDownY, x, y);
                }
            }
        }

        private void CheckKeyUp(int keyCode)
        {
            //Is not recording
            if (!MSAAToolbarExtension.IsRecording)
            {
                return;
            }

            // When no text object is tracked or it has lost focus, the focused window is wrapped
            // instead, but only if it belongs to a process that ToolBarUtil reports as relevant.
            if (_focusedText == null || !_focusedText.IsFocused())
            {
                IntPtr handle = Win32API.GetFocus();
                int processID = Win32API.GetWindowProcessId(handle);
                if (handle != IntPtr.Zero && Oracle.GALDELIX.OpenScript.IEToolBar.Util.ToolBarUtil.IsRelaventProcess(processID))
                {
                    _focusedText = new MSAAObject(handle);
                }
            }
            if (_focusedText != null && !_focusedText.IsReadOnly() && _focusedText.IsFocused())
            {
                IntPtr handle = _focusedText.GetHandle();
                // Only one ignored handle is cached, and it is replaced whenever a different
                // handle fails IgnoreEvent.
                if (_ignoredHandle == handle || IgnoreEvent(handle, false))
                {
                    _ignoredHandle = handle;
                    return;
                }
                if (CheckSetText(_focusedText))
                {
                    _actionCreator.CreateSetTextAction(_focusedText);
                }
            }
        }

        private bool IsInComboBox(MSAAObject obj)
        {
            MSAAObject temp = null;
            return TryGetComboBox(obj, out temp);
        }

        /// <summary>
        /// Examines the object and at most four ancestors, five objects in all, and stops early on
        /// a null parent. For example, item, list, combobox matches on the third step and returns
        /// the combobox.
        /// </summary>
        private bool TryGetComboBox(MSAAObject obj, out MSAAObject combobox)
        {
            combobox = null;
            for (int i = 0; i < 5; i++)
            {
                if (obj == null)
                {
                    return false;
                }
                if (obj.GetRole() == AccRole.RoleType.ComboBox)
                {
                    combobox = obj;
                    return true;
                }
                obj = obj.GetParent();
            }
            return false;
        }

        /// <summary>
        /// Keeps separate histories for downs and clicks and always stores the current message, so
        /// each repeat renews the window. Ticks are 100-nanosecond units, so 20000000 is two
        /// seconds. For example, two downs at (5, 5) 1.5 seconds apart give dt 15000000, and the
        /// second is ignored. The first message compares against time 0, so it is never a
        /// duplicate.
        /// </summary>
        private bool IgnoreDuplicateMessage(int x, int y, bool isMouseDown)
        {
            long currentTime = DateTime.Now.Ticks;
            long lastTime = 0;
            int lastX = 0, lastY = 0;
            if (isMouseDown)
            {
                lastTime = _lastMouseDownTime;
                lastX = _lastMouseDownX;
                lastY = _lastMouseDownY;
                _lastMouseDownTime = currentTime;
                _lastMouseDownX = x;
                _lastMouseDownY = y;
            }
            else
            {
                lastTime = _lastMouseClickTime;
                lastX = _lastMouseClickX;
                lastY = _lastMouseClickY;
                _lastMouseClickTime = currentTime;
                _lastMouseClickX = x;
                _lastMouseClickY = y;
            }
            long dt = currentTime - lastTime;
            if (x == lastX && y == lastY && dt < 20000000)
            {
                return true;
            }
            return false;
        }
    }
}
