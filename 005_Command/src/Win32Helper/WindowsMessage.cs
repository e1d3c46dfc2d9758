namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// The window messages that the toolbar sends to the windows of dialogs and controls.
    /// </summary>
    public enum WindowsMessage : int
    {
        SetText = 0x000C,
        GetText = 0x000D,
        BM_CLICK = 0x00F5,
        WM_CHAR = 0x0102,
        CB_GETCOUNT = 0x0146,
        CB_GETLBTEXT = 0x0148,
        CB_GETLBTEXTLEN = 0x0149,
        CB_SETCURSEL = 0x014E,
        CB_SHOWDROPDOWN = 0x014F,
        LBUTTONDOWN = 0x0201,
        LBUTTONUP = 0x0202
    }
}
