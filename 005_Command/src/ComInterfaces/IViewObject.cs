using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces
{
    public enum DVASPECT
    {
        DVASPECT_CONTENT = 1
    }

    // RECTL, passed by reference (a class, so that null stands for no rectangle)
    [StructLayout(LayoutKind.Sequential)]
    public class _RECTL
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public _RECTL(Rectangle rect)
        {
            left = rect.Left;
            top = rect.Top;
            right = rect.Right;
            bottom = rect.Bottom;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class tagDVTARGETDEVICE
    {
        public uint tdSize;
        public ushort tdDriverNameOffset;
        public ushort tdDeviceNameOffset;
        public ushort tdPortNameOffset;
        public ushort tdExtDevmodeOffset;
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000010D-0000-0000-C000-000000000046")]
    public interface IViewObject
    {
        void Draw(
            [MarshalAs(UnmanagedType.U4)] DVASPECT dwDrawAspect,
            int lindex,
            IntPtr pvAspect,
            [In] tagDVTARGETDEVICE ptd,
            IntPtr hdcTargetDev,
            IntPtr hdcDraw,
            [In] _RECTL lprcBounds,
            [In] _RECTL lprcWBounds,
            IntPtr pfnContinue,
            int dwContinue);
    }
}
