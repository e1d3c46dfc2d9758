using System;
using System.Runtime.InteropServices;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
	#region structs for interop
	[StructLayout(LayoutKind.Sequential)]
	internal struct MOUSEINPUT
	{
		public Int32 dx;
		public Int32 dy;
		public Int32 mouseData;
		public Int32 dwFlags;
		public Int32 time;
		public IntPtr dwExtraInfo;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct KEYBDINPUT
	{
		public short wVk;
		public short wScan;
		public Int32 dwFlags;
		public Int32 time;
		public IntPtr dwExtraInfo;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct HARDWAREINPUT
	{
		public Int32 uMsg;
		public short wParamL;
		public short wParamH;
	}
	#endregion
}
