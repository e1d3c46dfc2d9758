namespace Oracle.GALDELIX.OpenScript.IEToolBar.Shared
{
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

        public POINT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
