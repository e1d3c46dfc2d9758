/*
 * Bit flags naming where a band object can be shown; the values combine with bitwise OR.
 */
using System;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.BandObjectLib
{
    [Flags]
    [Serializable]
    public enum BandObjectStyle : uint
    {
        Vertical = 0x00000001,
        Horizontal = 0x00000002,
        ExplorerToolbar = 0x00000004,
        TaskbarToolBar = 0x00000008,
    };
}
