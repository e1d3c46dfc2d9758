using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// Real mouse input (SendInput) at screen positions, and a button click by message.
    /// The int results are the number of input events that were inserted: greater than 0 on success.
    /// </summary>
    public class MouseOp
    {
        private const int INPUT_MOUSE = 0;
        private const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        private const int MOUSEEVENTF_LEFTUP = 0x0004;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
        private const int MOUSEEVENTF_RIGHTUP = 0x0010;

        public static Point GetMousePos()
        {
            return Cursor.Position;
        }

        /// <summary>Left click at the screen position.</summary>
        public static int Click(int x, int y)
        {
            return Press(x, y, MOUSEEVENTF_LEFTDOWN, MOUSEEVENTF_LEFTUP, 1);
        }

        /// <summary>Left click at the position relative to the window's top-left corner.</summary>
        public static int Click(IntPtr hwnd, int x, int y)
        {
            Rectangle rect = Win32API.GetWindowRect(hwnd);
            return Click(rect.Left + x, rect.Top + y);
        }

        /// <summary>Left click at the centre of the window.</summary>
        public static int Click(IntPtr hwnd)
        {
            Point center = Win32API.GetWindowCenterPoint(hwnd);
            return Click(center.X, center.Y);
        }

        public static int DblClick(int x, int y)
        {
            return Press(x, y, MOUSEEVENTF_LEFTDOWN, MOUSEEVENTF_LEFTUP, 2);
        }

        public static int DblClick(IntPtr hwnd, int x, int y)
        {
            Rectangle rect = Win32API.GetWindowRect(hwnd);
            return DblClick(rect.Left + x, rect.Top + y);
        }

        /// <summary>Right click at the screen position, then puts the cursor back where it was.</summary>
        public static void RightClickAndRestore(int x, int y)
        {
            Point old = GetMousePos();
            Press(x, y, MOUSEEVENTF_RIGHTDOWN, MOUSEEVENTF_RIGHTUP, 1);
            Win32API.SetCursorPos(old.X, old.Y);
        }

        /// <summary>Clicks a button control by sending it BM_CLICK.</summary>
        public static int ButtonClick(IntPtr hwnd)
        {
            return Win32API.SendMessage(hwnd, WindowsMessage.BM_CLICK, 0, 0);
        }

        // moves the cursor to (x, y) and presses the button the given number of times
        private static int Press(int x, int y, int downFlag, int upFlag, int times)
        {
            Win32API.SetCursorPos(x, y);
            Win32API.INPUT[] inputs = new Win32API.INPUT[2 * times];
            for (int i = 0; i < inputs.Length; i++)
            {
                inputs[i].type = INPUT_MOUSE;
                inputs[i].mi.dwFlags = i % 2 == 0 ? downFlag : upFlag;
            }
            return (int)Win32API.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(Win32API.INPUT)));
        }
    }
}
