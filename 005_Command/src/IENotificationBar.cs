/*
 * Finds the notification bar of a browser window and drives its buttons and drop-down menus
 * through MSAA accessibility objects. GetNotificationBar walks the visible child windows of the
 * browser frame for the bar's class, and the constructor scans that bar for its inner DirectUIHWND
 * window, collecting push and split buttons into _controlList. clickButton presses a button and
 * retries until the bar's static text changes, the bar closes or the button reports focus;
 * selectOption opens a drop-down and relies on WindowsMonitor's popup-menu event to call
 * ClickOnMenuItem, which picks the item. The click, select and text methods dispose the collected
 * controls on most of their return paths.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Runtime.InteropServices;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// Wrapper for Notification bar in IE
    /// </summary>
    public class IENotificationBar
    {
        /// <summary>
        /// Set by GetNotificationBar through an object initializer after the constructor has
        /// already scanned the same handle; it stays Zero for an instance built directly.
        /// </summary>
        public IntPtr _notificationBarHandle = IntPtr.Zero;
        /// <summary>
        /// The DirectUIHWND window that clicks and text reads act on; if ScanWindow finds several
        /// the last one wins, and if none it stays Zero so the wait loops below time out.
        /// </summary>
        private IntPtr _toolBarHandle = IntPtr.Zero;
        /// <summary>
        /// Filled by ScanWindow in order: matching buttons from child index 2 upward, then child 0
        /// last; button indexes given to clickButton and selectOption count into this list.
        /// </summary>
        private List<MSAAObject> _controlList = new List<MSAAObject>();
        private static ILog _logger = LogManager.GetLogger(typeof(IENotificationBar));
        public const string NOTIFICATION_BAR_CLASS = "Frame Notification Bar";
        public const string NOTIFICATION_BAR_SUB_CLASS = "DirectUIHWND";
        /// <summary>
        /// When non-empty, ClickOnMenuItem matches by this name and ignores MenuItemIndex.
        /// </summary>
        private string _menuItem;
        private int _menuItemIndex;
        public const string IEFrame = "IEFrame";
        /// <summary>
        /// A retry count, not seconds: GetNotificationBar makes 3 attempts one second apart, and
        /// the click and menu loops run while their counter is at most 3, that is up to 4 tries 500
        /// ms apart.
        /// </summary>
        private const int MAX_TIMEOUT = 3;
        /// <summary>
        /// Raised by ClickOnMenuItem and polled by selectOption to stop pressing the drop-down.
        /// </summary>
        private bool _isMenuOpened = false;
        /// <summary>
        /// Returns menu item
        /// </summary>
        public string MenuItem
        {
            get { return _menuItem; }
            set { _menuItem = value; }
        }
        /// <summary>
        /// Returns Menu item index
        /// </summary>
        public int MenuItemIndex
        {
            get { return _menuItemIndex; }
            set { _menuItemIndex = value; }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="handle">IE frame handle</param>
        public IENotificationBar(IntPtr handle)
        {
            // Scanning happens at once, so the control list reflects the bar as it is when the
            // object is built.
            ScanWindow(handle);
        }
        /// <summary>
        /// Iterates over the IE window interface to find out Notification bar controls
        /// </summary>
        /// <param name="windowHandle">Handle to IE window</param>
        private void ScanWindow(IntPtr windowHandle)
        {
            int foundIndex = 0;
            // Get list of all the children.
            List<System.IntPtr> ls = GetChildren(windowHandle);
            // GetChildren returns only visible descendants, so a hidden inner window contributes
            // no controls.
            foreach (System.IntPtr ptr in ls)
            {
                //Check for notificationbar class
                string windowClass = Win32API.GetWindowClass(ptr);
                // Class names are compared ignoring case; each matching window appends its buttons
                // to the same list.
                if (string.Compare(windowClass, IENotificationBar.NOTIFICATION_BAR_SUB_CLASS, true) == 0)
                {
                    MSAAObject msaa = new MSAAObject(ptr);
                    _toolBarHandle = ptr;
                    //Iterate over controls to find out buttons
                    for (int i = 2; i <= msaa.ChildCount; i++)
                    {
                        if (msaa.GetChild(i).GetRole() == AccRole.RoleType.PushButton)
                        {
                            _controlList.Add(msaa.GetChild(i));
                        }
                        else if (msaa.GetChild(i).GetRole() == AccRole.RoleType.SplitButton)
                        {
                            _controlList.Add(msaa.GetChild(i));
                        }
                    }
                    // Child 0 is appended without a role check, so it lands after the buttons of
                    // this window.
                    _controlList.Add(msaa.GetChild(0));
                    // Only the container is released here; the children stored in _controlList
                    // stay in use until disposeList.
                    msaa.Dispose();
                }
            }
        }
        /// <summary>
        /// Callback for popup menu event. it finds the option in popup menu and clicks on it
        /// </summary>
        /// <param name="handle">Handle to popup menu</param>
        /// <param name="obj">child object which is clicked</param>
        private void ClickOnMenuItem(IntPtr handle, MSAAObject obj)
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            // Detaching first means a later popup does not trigger a second selection;
            // selectOption also detaches after its loop.
            monitor.OnPopupMenuStart -= new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
            // Setting the flag ends the pressing loop in selectOption.
            _isMenuOpened = true;
            MSAAObject pModeMenu = new MSAAObject(handle);
            //If menu item name specified
            if (!string.IsNullOrEmpty(_menuItem))
            {
                //Iterate over all items
                for (int i = 0; i <= pModeMenu.ChildCount; i++)
                {
                    // The index is passed boxed as the MSAA child id; id 0 denotes the menu object
                    // itself.
                    object CurChild = i;
                    string childName = pModeMenu.GetName(CurChild);

                    // Names are compared ignoring case and the first match is activated.
                    if (string.Compare(childName, MenuItem, true) == 0)
                    {
                        pModeMenu.DoDefaultAction(CurChild);
                        break;
                    }
                }
            }
            else if (_menuItemIndex >= 0 && _menuItemIndex <= pModeMenu.GetChildCount())
            {
                // The index is zero-based while MSAA item ids start at 1, so index 0 activates
                // child id 1.
                pModeMenu.DoDefaultAction(_menuItemIndex + 1);
            }
        }
        /// <summary>
        /// Callback for Enumchildren
        /// </summary>
        /// <param name="hwnd">Handle of the child window</param>
        /// <param name="lParam">destination list to add windows</param>
        /// <returns>true to get all children</returns>
        private static bool EnumChildren(IntPtr hwnd, IntPtr lParam)
        {
            // lParam carries the GCHandle made in GetChildren, which is how this static callback
            // reaches the result list.
            if (hwnd != IntPtr.Zero)
            {
                GCHandle gch = (GCHandle)lParam;
                List<System.IntPtr> windows = gch.Target as List<System.IntPtr>;
                if (Win32API.IsWindowVisible(hwnd))
                    // Add the window to the collection
                    windows.Add(hwnd);
            }
            // Returning true keeps the enumeration going, so every child window is visited.
            return true;
        }
        private void disposeList()
        {
            if (_controlList != null)
            {
                // Items are disposed but left in the list.
                foreach (MSAAObject obj in _controlList)
                {
                    obj.Dispose();
                }
            }
        }
        /// <summary>
        /// returns Notification bar handle in IE
        /// </summary>
        /// <param name="windowIndex">IE window index</param>
        /// <returns>Wrapper NotificationBar</returns>
        public static IENotificationBar GetNotificationBar(int windowIndex)
        {
            try
            {
                // Up to 3 attempts; the sleep sits in the loop's step, so every failed attempt,
                // the last included, waits one second, about 3 seconds before null is returned.
                for (int i = 0; i < MAX_TIMEOUT; i++, System.Threading.Thread.Sleep(1000))
                {
                    SHDocVw.WebBrowserClass browser;
                    IntPtr handle;
                    BrowserUtil.TryGetBrowserAndHandle(windowIndex, out browser, out handle);
                    // The window is shown and the tab at windowIndex made active before searching,
                    // since only visible children are enumerated.
                    Win32API.DisplayWindow(handle.ToInt32());
                    BrowserUtil.SetActiveTab(handle, windowIndex);

                    List<System.IntPtr> ls = GetChildren(handle);
                    foreach (System.IntPtr ptr in ls)
                    {
                        //Check for notificationbar class
                        string windowClass = Win32API.GetWindowClass(ptr);
                        if (string.Compare(windowClass, IENotificationBar.NOTIFICATION_BAR_CLASS, true) == 0)
                        {
                            // The first bar found is returned; its handle is both scanned by the
                            // constructor and stored in _notificationBarHandle.
                            return new IENotificationBar(ptr) { _notificationBarHandle = ptr };
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception is logged at debug level and ends like a bar not found: null is
                // returned.
                _logger.Debug("GetNotificationBar error: " + e);
            }
            return null;
        }
        /// <summary>
        /// Gets children of parent and returns them in list
        /// </summary>
        /// <param name="handle">Handle to parent</param>
        /// <returns>List of childs</returns>
        public static List<System.IntPtr> GetChildren(System.IntPtr handle)
        {
            // Create a list for storing the results.
            List<System.IntPtr> ls = new List<System.IntPtr>();
            // A GCHandle lets the managed list travel through the native lParam; finally frees it
            // even if enumeration throws.
            GCHandle gch = GCHandle.Alloc(ls, GCHandleType.Normal);
            Win32API.EnumWindowsCallback gg = new Win32API.EnumWindowsCallback(EnumChildren);
            try
            {
                Win32API.EnumChildWindows(handle, gg, (IntPtr)gch);
            }
            finally
            {
                gch.Free();
            }
            return ls;
        }
        /// <summary>
        /// Click on button
        /// </summary>
        /// <param name="buttonIndex">Index of button</param>
        /// <returns></returns>
        public bool clickButton(int buttonIndex)
        {
            int tryTimes = 0;
            // Waits for the inner window to exist and be visible; with a Zero or closed handle
            // this sleeps five times (tryTimes 0 to 4, failing once it exceeds 3), about 2.5
            // seconds, then returns false.
            while (!Win32API.IsWindow(_toolBarHandle) || !Win32API.IsWindowVisible(_toolBarHandle))
            {
                System.Threading.Thread.Sleep(500);
                if (tryTimes > MAX_TIMEOUT)
                    return false;
                tryTimes++;
            }
            // An out-of-range index disposes the controls and fails without clicking.
            if (buttonIndex >= _controlList.Count || buttonIndex < 0)
            {
                disposeList();
                return false;
            }
            else
            {
                tryTimes = 0;
                MSAAObject btn = _controlList[buttonIndex];
                bool isStaticTextVisible = Win32API.IsWindowVisible(btn.Handle);
                string textBeforeClick = "";
                //getting static text before click
                MSAAObject toolbar = new MSAAObject(_toolBarHandle);
                for (int i = 0; i <= toolbar.ChildCount; i++)
                {
                    MSAAObject msaa = toolbar.GetChild(i);
                    if (msaa.Role == AccRole.RoleType.StaticText)
                    {
                        if (null != msaa.Value)
                        {
                            textBeforeClick = msaa.Value;
                            msaa.Dispose();
                            break;
                        }
                    }
                    msaa.Dispose();
                }
                bool isStaticTextChanged = false;
                // Up to 4 presses 500 ms apart; the loop stops early when the bar is gone or
                // hidden, when the static text differs from the baseline, or when the button's
                // State reads Focused.
                while (tryTimes <= MAX_TIMEOUT)
                {
                    btn.DoDefaultAction();
                    System.Threading.Thread.Sleep(500);
                    if (!Win32API.IsWindow(_toolBarHandle))
                        break;
                    if (!Win32API.IsWindowVisible(_toolBarHandle))
                        break;
                    for (int i = 0; i <= toolbar.ChildCount; i++)
                    {
                        MSAAObject msaa = toolbar.GetChild(i);
                        if (msaa.Role == AccRole.RoleType.StaticText)
                        {
                            if (null != msaa.Value)
                            {
                                // Only the first static text with a value is compared, the same
                                // one the baseline was taken from.
                                isStaticTextChanged = !textBeforeClick.Equals(msaa.Value);
                                msaa.Dispose();
                                break;
                            }
                        }
                        msaa.Dispose();
                    }
                    if (isStaticTextChanged)
                    {
                        break;
                    }
                    if ("Focused" == btn.State)
                        break;
                    tryTimes++;
                }
                toolbar.Dispose();
                disposeList();
                // true is returned whichever condition ended the loop, running out of tries
                // included.
                return true;
            }
        }
        /// <summary>
        /// Click notification bar button
        /// </summary>
        /// <param name="buttonName">Name of the button</param>
        /// <returns></returns>
        public bool clickButton(string buttonName)
        {
            int tryTimes = 0;
            while (!Win32API.IsWindow(_toolBarHandle) || !Win32API.IsWindowVisible(_toolBarHandle))
            {
                System.Threading.Thread.Sleep(500);
                if (tryTimes > MAX_TIMEOUT)
                    return false;
                tryTimes++;
            }
            // Buttons are matched by exact, case-sensitive name and the first match is pressed;
            // the steps then follow the index overload.
            foreach (MSAAObject obj in _controlList)
            {
                if (obj.Name == buttonName)
                {
                    tryTimes = 0;
                    bool isStaticTextVisible = Win32API.IsWindowVisible(obj.Handle);
                    string textBeforeClick = "";
                    //getting static text before click
                    MSAAObject toolbar = new MSAAObject(_toolBarHandle);
                    for (int i = 0; i <= toolbar.ChildCount; i++)
                    {
                        MSAAObject msaa = toolbar.GetChild(i);
                        if (msaa.Role == AccRole.RoleType.StaticText)
                        {
                            if (null != msaa.Value)
                            {
                                textBeforeClick = msaa.Value;
                                msaa.Dispose();
                                break;
                            }
                        }
                        msaa.Dispose();

                    }
                    bool isStaticTextChanged = false;
                    while (tryTimes <= MAX_TIMEOUT)
                    {
                        _logger.Debug("tryTimes: " + tryTimes);

                        obj.DoDefaultAction();
                        System.Threading.Thread.Sleep(500);
                        if (!Win32API.IsWindow(_toolBarHandle))
                            break;
                        if (!Win32API.IsWindowVisible(_toolBarHandle))
                            break;
                        for (int i = 0; i <= toolbar.ChildCount; i++)
                        {
                            MSAAObject msaa = toolbar.GetChild(i);
                            if (msaa.Role == AccRole.RoleType.StaticText)
                            {
                                if (null != msaa.Value)
                                {
                                    isStaticTextChanged = !textBeforeClick.Equals(msaa.Value);
                                    msaa.Dispose();
                                    break;
                                }
                            }
                            msaa.Dispose();
                        }
                        if (isStaticTextChanged)
                        {
                            break;
                        }
                        if ("Focused" == obj.State)
                            break;
                        tryTimes++;
                    }
                    toolbar.Dispose();
                    disposeList();
                    return true;
                }
            }
            // No button with that name: the controls are disposed and false is returned.
            disposeList();
            return false;
        }
        /// <summary>
        /// Calls default action and if callback for option selection is invoked it selects the option
        /// </summary>
        /// <param name="buttonIndex">Button index</param>
        /// <param name="menuIndex">Option in the menu</param>
        /// <returns></returns>
        public bool selectOption(int buttonIndex, int menuIndex)
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            _isMenuOpened = false;
            // Only the index is set; ClickOnMenuItem uses it only while MenuItem is null or empty.
            _menuItemIndex = menuIndex;
            if (buttonIndex >= _controlList.Count || buttonIndex < 0)
            {
                disposeList();
                return false;
            }
            else
            {
                // Child 0 of the chosen button must be a drop-down arrow; plain push buttons make
                // the call fail.
                MSAAObject btn = _controlList[buttonIndex].GetChild(0);
                if (btn.Role != AccRole.RoleType.ButtonDropDown)
                {
                    disposeList();
                    return false;
                }
                // Subscribing before the first press means the popup it opens is already handled.
                monitor.OnPopupMenuStart += new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                int i = 0;
                // The drop-down is pressed up to 4 times, 500 ms apart, until ClickOnMenuItem sets
                // _isMenuOpened.
                while (!(_isMenuOpened) && i <= MAX_TIMEOUT)
                {
                    btn.DoDefaultAction();
                    i++;
                    System.Threading.Thread.Sleep(500);
                }
                // A new delegate with the same target and method removes the earlier subscription,
                // so the handler is detached whether or not the menu opened.
                monitor.OnPopupMenuStart -= new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                disposeList();
                // The result reports only that the menu opened, not whether ClickOnMenuItem found
                // a matching item.
                return _isMenuOpened ? true : false;
            }
        }
        /// <summary>
        /// Calls default action and if callback for option selection is invoked it selects the option
        /// </summary>
        /// <param name="buttonName">Name of the button</param>
        /// <param name="menuName">Option in the menu</param>
        /// <returns>True/False on success or failure</returns>
        public bool selectOption(string buttonName, string menuName)
        {
            WindowsMonitor monitor = WindowsMonitor.GetInstance();
            _isMenuOpened = false;
            // The name takes precedence over any index in ClickOnMenuItem; an empty name falls
            // back to MenuItemIndex.
            _menuItem = menuName;
            foreach (MSAAObject obj in _controlList)
            {
                // Exact, case-sensitive name match; the first matching button is used.
                if (obj.Name == buttonName)
                {
                    MSAAObject btn = obj.GetChild(0);
                    if (btn.Role != AccRole.RoleType.ButtonDropDown)
                    {
                        disposeList();
                        return false;
                    }
                    monitor.OnPopupMenuStart += new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                    int i = 0;
                    while (!(_isMenuOpened) && i <= MAX_TIMEOUT)
                    {
                        btn.DoDefaultAction();
                        i++;
                        System.Threading.Thread.Sleep(500);
                    }
                    monitor.OnPopupMenuStart -= new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                    disposeList();
                    if (_isMenuOpened)
                        return true;
                    return false;
                }
            }
            // No button with that name: the controls are disposed and false is returned.
            disposeList();
            return false;

        }
        /// <summary>
        /// It returns the test on notification bar 
        /// </summary>
        /// <returns>Notification bar text</returns>
        public string getText()
        {
            MSAAObject toolbar = new MSAAObject(_toolBarHandle);
            // Returns the first static text child whose value is non-empty; empty ones are
            // skipped.
            for (int i = 0; i <= toolbar.ChildCount; i++)
            {
                if (toolbar.GetChild(i).Role == AccRole.RoleType.StaticText)
                {
                    string textBeforeClick = toolbar.GetChild(i).Value;
                    if (string.IsNullOrEmpty(textBeforeClick))
                    {
                        toolbar.GetChild(i).Dispose();
                        continue;
                    }
                    toolbar.Dispose();
                    disposeList();
                    return textBeforeClick;
                }
                toolbar.GetChild(i).Dispose();
            }
            toolbar.Dispose();
            disposeList();
            // null when no static text on the bar has a value.
            return null;
        }

    }
}
