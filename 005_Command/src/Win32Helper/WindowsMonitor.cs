using System;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Hook;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// Watches the windows of the browser's processes (WinEvents: objects created, destroyed, focused, changed, menus)
    /// and the user's mouse and keys (WindowsHook, through the toolbar's WndProc), and raises them as events for the
    /// recorder, the player and the extensions. One instance, started by recording or playback.
    /// </summary>
    public class WindowsMonitor
    {
        private const int EVENT_SYSTEM_MENUPOPUPSTART = 0x0006;
        private const int EVENT_OBJECT_CREATE = 0x8000;
        private const int EVENT_OBJECT_DESTROY = 0x8001;
        private const int EVENT_OBJECT_SHOW = 0x8002;
        private const int EVENT_OBJECT_FOCUS = 0x8005;
        private const int EVENT_OBJECT_SELECTION = 0x8006;
        private const int EVENT_OBJECT_VALUECHANGE = 0x800E;
        private const int EVENT_OBJECT_INVOKED = 0x8013;

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WindowsMonitor));
        private static readonly object _lock = new object();
        private static WindowsMonitor _instance;

        private MSAAEventHook _eventHook;
        private bool _started;
        private bool _objectEventsOnly;

        public delegate void PopupMenuHandler(IntPtr hwnd, MSAAObject obj);
        public delegate void ValueChangeHandler(MSAAObject obj);
        public delegate void TextChangeHandler(MSAAObject obj);
        public delegate void SelectChangeHandler(MSAAObject obj);
        public delegate void ButtonClickHandler(MSAAObject obj);
        public delegate void NewWindowPopupHandler(IntPtr hwnd);
        public delegate void ObjectCreateHandler(MSAAObject obj);
        public delegate void ObjectDestroyHandler(IntPtr hwnd, int dwObjectID, int dwChildID);
        public delegate void ObjectFocusHandler(MSAAObject obj);
        public delegate void MouseDownHandler(int x, int y, int button);
        public delegate void MouseUpHandler(int x, int y, int button);
        public delegate void MouseClickHandler(int x, int y, int button);
        public delegate void MouseDblClickHandler(int x, int y, int button);
        public delegate void KeyDownHandler(int keyCode);
        public delegate void KeyUpHandler(int keyCode);

        public event PopupMenuHandler OnPopupMenuStart;
        public event PopupMenuHandler OnPopupMenuClick;
        public event ValueChangeHandler OnValueChange;
        public event TextChangeHandler OnTextChange;
        public event SelectChangeHandler OnSelectChange;
        public event ButtonClickHandler OnButtonClick;
        public event NewWindowPopupHandler OnNewWindowPopup;
        public event ObjectCreateHandler OnObjectCreate;
        public event ObjectDestroyHandler OnObjectDestroy;
        public event ObjectFocusHandler OnObjectFocus;
        public event MouseDownHandler OnMouseDown;
        public event MouseUpHandler OnMouseUp;
        public event MouseClickHandler OnMouseClick;
        public event MouseDblClickHandler OnMouseDblClick;
        public event KeyDownHandler OnKeyDown;
        public event KeyUpHandler OnKeyUp;

        /// <summary>The frame window of the browser being recorded.</summary>
        public IntPtr CurrentBrowserHandle { get; set; }

        private WindowsMonitor()
        {
        }

        public static WindowsMonitor GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new WindowsMonitor();
                }
                return _instance;
            }
        }

        /// <summary>Watches windows, objects, mouse and keys (recording).</summary>
        public void Start()
        {
            Start(false);
        }

        /// <summary>Starts watching, on the calling thread; with objectEventsOnly (playback) not the mouse and keys.</summary>
        public void Start(bool objectEventsOnly)
        {
            _started = true;
            _objectEventsOnly = objectEventsOnly;
            InstallEventHook();
        }

        /// <summary>(Re)installs the hooks of a started monitor on the calling thread, e.g. when the thread that held them ends.</summary>
        public void InstallEventHook()
        {
            if (!_started)
            {
                return;
            }
            RemoveHooks();
            _eventHook = new MSAAEventHook(EVENT_SYSTEM_MENUPOPUPSTART, EVENT_OBJECT_INVOKED);
            _eventHook.OnWindowsEvent += new MSAAEventHook.WindowsEventHandler(OnWindowsEvent);
            _eventHook.InstallEventHook();
            if (!_objectEventsOnly)
            {
                IntPtr toolbarWindow = GetToolbarWindow();
                try
                {
                    if (toolbarWindow != IntPtr.Zero)
                    {
                        WindowsHook.Install(toolbarWindow);
                    }
                }
                catch (DllNotFoundException e)
                {
                    // no user32 (Linux): recording goes on with the page's own events
                    _logger.Debug("No mouse and keyboard hooks: " + e.Message);
                }
                catch (EntryPointNotFoundException e)
                {
                    _logger.Debug("No mouse and keyboard hooks: " + e.Message);
                }
            }
        }

        public void UninstallEventHook()
        {
            _started = false;
            RemoveHooks();
        }

        private void RemoveHooks()
        {
            if (_eventHook != null)
            {
                _eventHook.Dispose();
                _eventHook = null;
            }
            WindowsHook.Uninstall();
        }

        // the window that WindowsHook posts to: a toolbar's, whose WndProc calls the On*Handler methods
        private static IntPtr GetToolbarWindow()
        {
            foreach (ContainerControl container in IEManager.UIContainers)
            {
                OpenScriptToolBar toolbar = container as OpenScriptToolBar;
                if (toolbar != null)
                {
                    return toolbar.OpenScriptToolBarHwnd;
                }
            }
            return IntPtr.Zero;
        }

        private void OnWindowsEvent(IntPtr hwnd, int dwObjectID, int dwChildID, uint eventType)
        {
            switch ((int)eventType)
            {
                case EVENT_SYSTEM_MENUPOPUPSTART:
                    if (OnPopupMenuStart != null)
                    {
                        OnPopupMenuStart(hwnd, new MSAAObject(hwnd, dwObjectID, dwChildID));
                    }
                    break;
                case EVENT_OBJECT_CREATE:
                    if (OnObjectCreate != null)
                    {
                        OnObjectCreate(new MSAAObject(hwnd, dwObjectID, dwChildID));
                    }
                    break;
                case EVENT_OBJECT_DESTROY:
                    if (OnObjectDestroy != null)
                    {
                        OnObjectDestroy(hwnd, dwObjectID, dwChildID);
                    }
                    break;
                case EVENT_OBJECT_SHOW:
                    // a top-level window appears
                    if (OnNewWindowPopup != null && dwObjectID == 0 && dwChildID == 0 && Win32API.GetParent(hwnd) == IntPtr.Zero)
                    {
                        OnNewWindowPopup(hwnd);
                    }
                    break;
                case EVENT_OBJECT_FOCUS:
                    if (OnObjectFocus != null)
                    {
                        OnObjectFocus(new MSAAObject(hwnd, dwObjectID, dwChildID));
                    }
                    break;
                case EVENT_OBJECT_SELECTION:
                    if (OnSelectChange != null)
                    {
                        OnSelectChange(new MSAAObject(hwnd, dwObjectID, dwChildID));
                    }
                    break;
                case EVENT_OBJECT_VALUECHANGE:
                    if (OnValueChange != null || OnTextChange != null)
                    {
                        MSAAObject obj = new MSAAObject(hwnd, dwObjectID, dwChildID);
                        if (OnValueChange != null)
                        {
                            OnValueChange(obj);
                        }
                        if (OnTextChange != null && obj.Role == AccRole.RoleType.Text)
                        {
                            OnTextChange(obj);
                        }
                    }
                    break;
                case EVENT_OBJECT_INVOKED:
                    if (OnPopupMenuClick != null)
                    {
                        MSAAObject item = new MSAAObject(hwnd, dwObjectID, dwChildID);
                        if (item.Role == AccRole.RoleType.MenuItem)
                        {
                            OnPopupMenuClick(hwnd, item);
                        }
                    }
                    break;
            }
        }

        #region mouse and keys, from the toolbar's WndProc (button 0 left, 1 right; screen coordinates)

        public void OnMouseDownHandler(int x, int y, int button)
        {
            if (OnMouseDown != null)
            {
                OnMouseDown(x, y, button);
            }
        }

        public void OnMouseUpHandler(int x, int y, int button)
        {
            if (OnMouseUp != null)
            {
                OnMouseUp(x, y, button);
            }
        }

        public void OnMouseClickHandler(int x, int y, int button)
        {
            if (OnMouseClick != null)
            {
                OnMouseClick(x, y, button);
            }
            if (OnButtonClick != null && button == 0)
            {
                MSAAObject obj = new MSAAObject(x, y);
                if (obj.Role == AccRole.RoleType.PushButton)
                {
                    OnButtonClick(obj);
                }
            }
        }

        public void OnMouseDblClickHandler(int x, int y, int button)
        {
            if (OnMouseDblClick != null)
            {
                OnMouseDblClick(x, y, button);
            }
        }

        public void OnKeyDownHandler(int keyCode)
        {
            if (OnKeyDown != null)
            {
                OnKeyDown(keyCode);
            }
        }

        public void OnKeyUpHandler(int keyCode)
        {
            if (OnKeyUp != null)
            {
                OnKeyUp(keyCode);
            }
        }

        #endregion
    }
}
