using System;
using System.Runtime.InteropServices;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces
{
    #region Messaging

    /// <summary>
    /// In PreTranslateMessage, points are valid that are returned by
    /// GetMessagePos(). In TranslateMessage, points are valid
    /// that are returned by ::GetMessagePos() and ::GetCursorPos().
    /// </summary>
    public struct POINT
    {
        /// <summary>
        /// Mouse click x position in the client area of the browser
        /// </summary>
        public int x;
        /// <summary>
        /// Mouse click y position in the client area of the browser
        /// </summary>
        public int y;
    }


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
