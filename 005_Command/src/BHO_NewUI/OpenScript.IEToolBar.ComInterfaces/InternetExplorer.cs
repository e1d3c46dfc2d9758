/*
 * Mirrors the Win32 MSG record in native field order: target window, message id, its two
 * parameters, post time and cursor position.
 */
using System;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces
{
    #region Messaging

    public struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public uint wParam;
        public int lParam;
        public uint time;
        public POINT pt;
    }
    #endregion
}
