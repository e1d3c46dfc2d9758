using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// The user's mouse buttons and keys, caught by low-level hooks on the installing thread and posted as messages
    /// (WM_USER + 80 ...) to the toolbar's window, whose WndProc hands them to WindowsMonitor. Process helpers.
    /// </summary>
    public class WindowsHook
    {
        private const int WH_KEYBOARD_LL = 13;
        private const int WH_MOUSE_LL = 14;
        private const int WM_KEYDOWN = 0x0100, WM_KEYUP = 0x0101, WM_SYSKEYDOWN = 0x0104, WM_SYSKEYUP = 0x0105;
        private const int WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202, WM_RBUTTONDOWN = 0x0204, WM_RBUTTONUP = 0x0205;

        // the messages of OpenScriptToolBar.WndProc: wParam x, lParam y (screen), or wParam the virtual key
        private const int MSG_RBUTTONDOWN = 1104, MSG_RBUTTONCLICK = 1105, MSG_LBUTTONDOWN = 1106, MSG_LBUTTONCLICK = 1107;
        private const int MSG_LBUTTONDBLCLK = 1108, MSG_RBUTTONDBLCLK = 1109, MSG_LBUTTONUP = 1110, MSG_RBUTTONUP = 1111;
        private const int MSG_KEYDOWN = 1120, MSG_KEYUP = 1121;

        private static Win32API.HookProc _mouseProc = MouseProc;
        private static Win32API.HookProc _keyboardProc = KeyboardProc;
        private static IntPtr _mouseHook = IntPtr.Zero;
        private static IntPtr _keyboardHook = IntPtr.Zero;
        private static IntPtr _target = IntPtr.Zero;

        private static int _lastDownButton = -1;
        private static int _lastDownTime;
        private static int _lastDownX, _lastDownY;

        public static int GetParentProcessId(int processId)
        {
            return Win32API.GetParentProcessID(processId);
        }

        /// <summary>Whether the user's input in the process is the toolbar's: the browser's process family.</summary>
        public static bool IsProcessHooked(int processId)
        {
            return ToolBarUtil.IsRelaventProcess(processId);
        }

        /// <summary>Hooks the mouse and the keyboard on the calling thread, posting to the given window.</summary>
        public static void Install(IntPtr target)
        {
            Uninstall();
            _target = target;
            IntPtr module = Marshal.GetHINSTANCE(typeof(WindowsHook).Module);
            _mouseHook = Win32API.SetWindowsHookEx(WH_MOUSE_LL, _mouseProc, module, 0);
            _keyboardHook = Win32API.SetWindowsHookEx(WH_KEYBOARD_LL, _keyboardProc, module, 0);
        }

        public static void Uninstall()
        {
            if (_mouseHook != IntPtr.Zero)
            {
                Win32API.UnhookWindowsHookEx(_mouseHook);
            }
            if (_keyboardHook != IntPtr.Zero)
            {
                Win32API.UnhookWindowsHookEx(_keyboardHook);
            }
            _mouseHook = _keyboardHook = IntPtr.Zero;
        }

        private static IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                // MSLLHOOKSTRUCT starts with the screen POINT
                int x = Marshal.ReadInt32(lParam, 0);
                int y = Marshal.ReadInt32(lParam, 4);
                switch (wParam.ToInt32())
                {
                    case WM_LBUTTONDOWN:
                        Win32API.PostMessage(_target, IsDoubleClick(0, x, y) ? MSG_LBUTTONDBLCLK : MSG_LBUTTONDOWN, x, y);
                        break;
                    case WM_LBUTTONUP:
                        Win32API.PostMessage(_target, MSG_LBUTTONUP, x, y);
                        Win32API.PostMessage(_target, MSG_LBUTTONCLICK, x, y);
                        break;
                    case WM_RBUTTONDOWN:
                        Win32API.PostMessage(_target, IsDoubleClick(1, x, y) ? MSG_RBUTTONDBLCLK : MSG_RBUTTONDOWN, x, y);
                        break;
                    case WM_RBUTTONUP:
                        Win32API.PostMessage(_target, MSG_RBUTTONUP, x, y);
                        Win32API.PostMessage(_target, MSG_RBUTTONCLICK, x, y);
                        break;
                }
            }
            return Win32API.CallNextHookEx(_mouseHook, nCode, wParam, lParam);
        }

        private static IntPtr KeyboardProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                int message = wParam.ToInt32();
                int virtualKey = Marshal.ReadInt32(lParam, 0); // KBDLLHOOKSTRUCT.vkCode
                if (message == WM_KEYDOWN || message == WM_SYSKEYDOWN)
                {
                    Win32API.PostMessage(_target, MSG_KEYDOWN, virtualKey, 0);
                }
                else if (message == WM_KEYUP || message == WM_SYSKEYUP)
                {
                    Win32API.PostMessage(_target, MSG_KEYUP, virtualKey, 0);
                }
            }
            return Win32API.CallNextHookEx(_keyboardHook, nCode, wParam, lParam);
        }

        // a second press of the button, soon and near the first, is a double click (as Windows' WM_xBUTTONDBLCLK)
        private static bool IsDoubleClick(int button, int x, int y)
        {
            bool isDouble = button == _lastDownButton
                && Environment.TickCount - _lastDownTime <= SystemInformation.DoubleClickTime
                && Math.Abs(x - _lastDownX) <= SystemInformation.DoubleClickSize.Width / 2
                && Math.Abs(y - _lastDownY) <= SystemInformation.DoubleClickSize.Height / 2;
            _lastDownButton = isDouble ? -1 : button;
            _lastDownTime = Environment.TickCount;
            _lastDownX = x;
            _lastDownY = y;
            return isDouble;
        }
    }
}
