/*
 * Declares P/Invoke entry points into user32, gdi32, kernel32 and oleacc, the sequential structs,
 * enums, delegates and constants they marshal, and helpers that accept int handles or return
 * managed types. Window helpers fill sized StringBuilder buffers and turn native RECTs into
 * System.Drawing rectangles and points. The process helpers share one routine that snapshots all
 * processes into a map from id to parent id; GetParentProcessID looks one id up and GetChildren
 * walks the map breadth first. Registry helpers read and write DWORDs in the 64-bit view.
 * Delegates handed to native code must stay referenced while it may call them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Accessibility;
using Microsoft.Win32;
using Oracle.GALDELIX.OpenScript.IEToolBar.BHOException;
using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    /// <summary>
    /// The user32, kernel32 and oleacc calls of the toolbar and its extensions, with the small helpers built on them.
    /// </summary>
    public static class Win32API
    {
	#region structs for interop
	/// <summary>
	/// Sequential layouts mirroring the Win32 input records; the IntPtr dwExtraInfo fields are
	/// pointer sized, so the layout follows the bitness of the process.
	/// </summary>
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

        // INPUT of type INPUT_MOUSE: MOUSEINPUT is the largest member of the union, so the size is that of INPUT.
        [StructLayout(LayoutKind.Sequential)]
        internal struct INPUT
        {
            /// <summary>
            /// The type field tells SendInput which union member follows; only the mouse member is
            /// declared here.
            /// </summary>
            public Int32 type;
            public MOUSEINPUT mi;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Right and bottom are exclusive edges, so the sizes are plain differences: left 10
            /// and right 110 give Width 100.
            /// </summary>
            public int Width { get { return right - left; } }
            public int Height { get { return bottom - top; } }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        /// <summary>
        /// With AC_SRC_OVER as BlendOp, SourceConstantAlpha scales the whole source (255 leaves
        /// pixel alpha as it is) and AlphaFormat AC_SRC_ALPHA makes UpdateLayeredWindow use the
        /// per-pixel alpha of a premultiplied bitmap.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PAINTSTRUCT
        {
            public IntPtr hdc;
            /// <summary>
            /// These are Win32 BOOLs; a C# bool marshals as a 4-byte BOOL by default, which matches
            /// the native field size.
            /// </summary>
            public bool fErase;
            public Rect rcPaint;
            public bool fRestore;
            public bool fIncUpdate;
            /// <summary>
            /// The 32 reserved bytes belong to the native struct; without SizeConst the marshalled
            /// size would differ from the one BeginPaint and EndPaint expect.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] rgbReserved;
        }

        // AC_SRC_OVER and AC_SRC_ALPHA of BLENDFUNCTION, ULW_ALPHA of UpdateLayeredWindow
        public enum BlendOperation
        {
            AC_SRC_OVER = 0x00,
            AC_SRC_ALPHA = 0x01,
            ULW_ALPHA = 0x02
        }

        // SW_* of ShowWindow
        public enum WindowShowStyle
        {
            Hide = 0,
            ShowNoActivate = 4
        }

        // SWP_* of SetWindowPos
        [Flags]
        public enum SetWindowPosFlags
        {
            /// <summary>
            /// The flags combine bitwise: SWP_NOSIZE | SWP_NOMOVE is 0x0003 and keeps size and
            /// position, so SetWindowPos then changes only z-order and activation.
            /// </summary>
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOZORDER = 0x0004,
            SWP_NOACTIVATE = 0x0010
        }

        public static class RegHive
        {
            /// <summary>
            /// Predefined root-key handles as UIntPtr; the registry helpers turn them into
            /// RegistryHive by casting through uint and int.
            /// </summary>
            public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
            public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        }

        /// <summary>
        /// Native code calls these through function pointers: a delegate given to EnumWindows only
        /// needs to live for that call (returning false stops the enumeration), but one given to
        /// SetWinEventHook or SetWindowsHookEx must stay referenced until it is unhooked, or the
        /// garbage collector may free it while native code still calls it.
        /// </summary>
        public delegate bool EnumWindowsCallback(IntPtr hwnd, IntPtr lParam);
        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
        public delegate Win32UnhandleExceptionResult UnhandledExceptionHandler(IntPtr exceptionPointers);
        public delegate void WinEventDelegate(IntPtr hWinEventHook, UInt32 eventType, IntPtr hWnd, Int32 idObject, Int32 idChild, UInt32 dwEventThread, UInt32 dwmsEventTime);
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        public const int WM_DESTROY = 0x0002;
        public const int WM_PARENTNOTIFY = 0x0210;
        /// <summary>
        /// GetAncestor flags: GA_PARENT gives the parent window, which is the desktop for a
        /// top-level window, and GA_ROOT walks parents up to the top-level window.
        /// </summary>
        private const uint GA_PARENT = 1;
        private const uint GA_ROOT = 2;
        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;
        /// <summary>
        /// CreateToolhelp32Snapshot flag that puts every process of the system into the snapshot.
        /// </summary>
        private const uint TH32CS_SNAPPROCESS = 0x00000002;

        public static Guid IACCUID = new Guid("{618736e0-3c3d-11cf-810c-00aa00389b71}");

        // kept alive here: native code calls it after SetUnhandledExceptionFilter returns
        private static UnhandledExceptionHandler _unhandledExceptionFilter;

        #region user32: windows

        /// <summary>
        /// This overload takes the title as IntPtr, so a caller can pass IntPtr.Zero to match any
        /// title; the string overload below matches a given title. A zero hwndChildAfter starts the
        /// search at the first child.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, IntPtr lpszWindow);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        public static bool BringWindowToTop(int hWnd)
        {
            return BringWindowToTop(new IntPtr(hWnd));
        }

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Private; GetRoot and GetRealParent choose the flag and are the public way in.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Takes POINT by value as the native function does; callers use the WindowFromPoint(int,
        /// int) wrapper.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

        /// <summary>
        /// The text and class functions are private because the string-returning helpers below size
        /// the buffers for them.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(IntPtr hWnd, string lpString);

        /// <summary>
        /// hWndInsertAfter is an int, so special values such as HWND_TOPMOST (-1) can be passed
        /// directly, and uFlags takes SetWindowPosFlags values cast to int.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, ref Rect lpRect);

        /// <summary>
        /// Returns the id of the thread that created the window and writes the process id to the
        /// out parameter; an invalid window gives 0.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);

        /// <summary>
        /// A nonzero fAttach joins the input state of the two threads and 0 separates them again;
        /// they stay joined until detached.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(int idAttach, int idAttachTo, int fAttach);

        /// <summary>
        /// The ref uint overload reads a setting into pvParam; the IntPtr overload passes a
        /// pointer-sized value or pointer, which set actions take.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, ref uint pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        public static extern bool SystemParametersInfo(uint uiAction, int uiParam, IntPtr pvParam, uint fWinIni);

        #endregion

        #region user32 and gdi32: focus, cursor, layered windows

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT lpPoint);

        /// <summary>
        /// GetDC needs a matching ReleaseDC on the same window, and BeginPaint needs a matching
        /// EndPaint with the same PAINTSTRUCT during WM_PAINT handling.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

        [DllImport("user32.dll")]
        public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT lpPaint);

        /// <summary>
        /// With ULW_ALPHA as dwFlags the alpha settings of pblend apply and crKey is ignored;
        /// pptDst and psize move and resize the layered window in the same call.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pprSrc, int crKey, ref BLENDFUNCTION pblend, uint dwFlags);

        /// <summary>
        /// A memory DC from CreateCompatibleDC is freed with DeleteDC; SelectObject returns the
        /// object it replaces, which goes back into the DC before the selected bitmap is freed with
        /// DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hDC);

        #endregion

        #region user32: messages, input, hooks

        /// <summary>
        /// SendMessage waits until the target window procedure returns and gives its result; the
        /// StringBuilder overload serves messages that fill a buffer, such as WM_GETTEXT, whose
        /// size goes in wParam and must not exceed the builder's capacity.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, WindowsMessage msg, int wParam, StringBuilder lParam);

        /// <summary>
        /// PostMessage only queues the message and returns whether queueing worked; the int
        /// overload takes ids outside WindowsMessage, such as those from RegisterWindowMessage.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, WindowsMessage msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Returns an id in the range 0xC000 to 0xFFFF that is the same for every caller
        /// registering the same string, or 0 on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Returns 0 when the call fails or times out after uTimeout milliseconds; the window's own
        /// result arrives in lpdwResult.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessageTimeout(IntPtr hWnd, int msg, int wParam, int lParam, int fuFlags, int uTimeout, out UIntPtr lpdwResult);

        /// <summary>
        /// Returns how many events were inserted, 0 if input was blocked or the call failed; cbSize
        /// must be Marshal.SizeOf(typeof(INPUT)).
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        /// <summary>
        /// idProcess and idThread of 0 hook every process and thread; an out-of-context hook with a
        /// zero hmodWinEventProc runs the callback on the hooking thread, which must pump messages
        /// for it to be called.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWinEventHook(UInt32 eventMin, UInt32 eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, UInt32 idProcess, UInt32 idThread, UInt32 dwFlags);

        [DllImport("user32.dll")]
        public static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        /// <summary>
        /// A hook procedure passes events on with CallNextHookEx and returns its result when nCode
        /// is negative; UnhookWindowsHookEx has to run before the delegate may be dropped.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        #endregion

        #region kernel32

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentProcessId();

        /// <summary>
        /// Thread ids from here and from GetWindowThreadId are the ones AttachThreadInput and
        /// EnumThreadWindows take.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        [DllImport("kernel32.dll")]
        private static extern int GetProcessId(IntPtr hProcess);

        /// <summary>
        /// Private; the public overload below takes a delegate and keeps it referenced.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr SetUnhandledExceptionFilter(IntPtr lpTopLevelExceptionFilter);

        /// <summary>
        /// Signals failure with INVALID_HANDLE_VALUE (-1) rather than zero; SetLastError lets
        /// Marshal.GetLastWin32Error read the cause.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        /// <summary>
        /// CharSet.Auto binds to the wide Process32FirstW and Process32NextW, matching the CharSet
        /// of PROCESSENTRY32, so szExeFile is read as up to 260 UTF-16 characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            /// <summary>
            /// Pointer sized in the native struct, so IntPtr keeps the later fields at their native
            /// offsets in both 32-bit and 64-bit processes.
            /// </summary>
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        #endregion

        #region oleacc

        /// <summary>
        /// Returns an HRESULT, 0 on success; phwnd receives the window that holds the accessible
        /// object.
        /// </summary>
        [DllImport("oleacc.dll")]
        public static extern uint WindowFromAccessibleObject(IAccessible pacc, ref IntPtr phwnd);


        /// <summary>
        /// Returns an HRESULT; riid is passed by ref, so it needs a Guid variable, and ppvObject
        /// receives the object for dwObjectID.
        /// </summary>
        [DllImport("oleacc.dll", ExactSpelling = true)]
        public static extern int AccessibleObjectFromWindow(IntPtr hwnd, int dwObjectID, ref Guid riid, [In, Out, MarshalAs(UnmanagedType.Interface)] ref IAccessible ppvObject);


        /// <summary>
        /// The HRESULT comes back as IntPtr; ChildID is a VARIANT that is CHILDID_SELF (0) when
        /// accObj is the element itself, otherwise the index of a child inside accObj.
        /// </summary>
        [DllImport("oleacc.dll")]
        public static extern IntPtr AccessibleObjectFromPoint(POINT pt, [Out, MarshalAs(UnmanagedType.Interface)]
            out IAccessible accObj,
                out object ChildID);


        /// <summary>
        /// The hwnd, object id and child id come from a WinEventDelegate callback; pvarChild tells
        /// which child of iAccessible raised the event.
        /// </summary>
        [DllImport("oleacc.dll")]
        public static extern uint AccessibleObjectFromEvent(IntPtr hwnd, uint dwObjectID, uint dwChildID, out IAccessible iAccessible, [Out, MarshalAs(UnmanagedType.Struct)] out object pvarChild);


        /// <summary>
        /// Both return the text length, or the length needed when the buffer is null; the cch
        /// argument is the buffer capacity.
        /// </summary>
        [DllImport("oleacc.dll")]
        public static extern uint GetStateText(uint dwStateBit, [Out] StringBuilder lpszStateBit, uint cchStateBitMax);

        [DllImport("oleacc.dll")]
        public static extern uint GetRoleText(uint dwRole, [Out] StringBuilder lpszRole, uint cchRoleMax);

        /// <summary>
        /// rgvarChildren must hold at least cChildren entries; pcObtained reports how many were
        /// filled, each either an IAccessible or an int child id.
        /// </summary>
        [DllImport("Oleacc.dll")]
        public static extern int AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren, [Out] object[] rgvarChildren, out int pcObtained);

        /// <summary>
        /// WindowFromAccessibleObject on a single-threaded apartment: from another thread, on a short-lived STA thread.
        /// </summary>
        public static uint WindowFromAccessibleObjectInSTA(IAccessible pacc, ref IntPtr phwnd)
        {
            // A thread that is already in an STA calls directly, so no extra thread is created.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                return WindowFromAccessibleObject(pacc, ref phwnd);
            }
            // An anonymous method cannot capture a ref parameter, so the handle passes through a
            // local and is copied back after Join.
            IntPtr hwnd = phwnd;
            uint result = 0;
            // The new thread runs only this one call; Join blocks the caller until it ends, so
            // result and hwnd are set by the time they are read.
            Thread staThread = new Thread(delegate() { result = WindowFromAccessibleObject(pacc, ref hwnd); });
            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();
            phwnd = hwnd;
            return result;
        }

        #endregion

        #region helpers

        public static string GetWindowClass(IntPtr hWnd)
        {
            // 256 characters is the longest class name Windows allows; if the call fails the
            // builder stays empty and the result is an empty string.
            StringBuilder className = new StringBuilder(256);
            GetClassName(hWnd, className, className.Capacity);
            return className.ToString();
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            // The capacity is the text length plus one for the terminating null, which
            // GetWindowText counts in nMaxCount; a window without text gives an empty string, and
            // text that grows between the two calls is cut to the old length.
            StringBuilder text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
            GetWindowText(hWnd, text, text.Capacity);
            return text.ToString();
        }

        public static bool SetWindowText(int hWnd, StringBuilder text)
        {
            return SetWindowText(new IntPtr(hWnd), text.ToString());
        }

        public static IntPtr WindowFromPoint(int x, int y)
        {
            return WindowFromPoint(new POINT(x, y));
        }

        /// <summary>The top-level window that holds the window.</summary>
        public static IntPtr GetRoot(IntPtr hWnd)
        {
            // GA_ROOT follows parent links, not owners, so an owned top-level popup returns
            // itself.
            return GetAncestor(hWnd, GA_ROOT);
        }

        /// <summary>
        /// Whether the window or one of its parents is a popup menu (class "#32768"); if so, handle is set to the menu.
        /// </summary>
        public static bool IsPopupMenu(ref IntPtr handle)
        {
            // GetParent also returns the owner of a popup window, so the walk can pass from
            // parents into owners. Example: given a child of a menu window, or the menu itself,
            // handle becomes the menu and the result is true; when no match is found, handle is
            // left unchanged.
            for (IntPtr h = handle; h != IntPtr.Zero; h = GetParent(h))
            {
                if (GetWindowClass(h) == "#32768")
                {
                    handle = h;
                    return true;
                }
            }
            return false;
        }

        /// <summary>The parent window (not the owner); IntPtr.Zero for a top-level window.</summary>
        public static IntPtr GetRealParent(IntPtr hWnd)
        {
            // For a top-level window GetAncestor returns the desktop window, and the comparison
            // with GetDesktopWindow turns that into IntPtr.Zero.
            IntPtr parent = GetAncestor(hWnd, GA_PARENT);
            return parent == GetDesktopWindow() ? IntPtr.Zero : parent;
        }

        /// <summary>Restores the window if it is minimized, shows it and brings it to the foreground.</summary>
        public static void DisplayWindow(int hWnd)
        {
            IntPtr handle = new IntPtr(hWnd);
            // SW_SHOW leaves a minimized window minimized, so IsIconic selects SW_RESTORE to bring
            // it back to its normal size first.
            ShowWindow(handle, IsIconic(handle) ? SW_RESTORE : SW_SHOW);
            SetForegroundWindow(handle);
        }

        public static Rectangle GetWindowRect(IntPtr hWnd)
        {
            Rect rect = new Rect();
            // The native result is not checked, so for an invalid handle the zeroed rect gives an
            // empty Rectangle at (0, 0). FromLTRB turns edges into position and size: left 100,
            // top 50, right 300, bottom 250 become X 100, Y 50, Width 200, Height 200.
            GetWindowRect(hWnd, ref rect);
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }

        public static bool GetWindowRect(int hWnd, ref Rectangle rectangle)
        {
            Rect rect = new Rect();
            // Returns the native success flag but writes the rectangle in both cases, so after a
            // failure the caller gets an empty one.
            bool ret = GetWindowRect(new IntPtr(hWnd), ref rect);
            rectangle = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
            return ret;
        }

        /// <summary>The centre of the window, in screen coordinates.</summary>
        public static Point GetWindowCenterPoint(IntPtr hWnd)
        {
            Rectangle rect = GetWindowRect(hWnd);
            // Integer division truncates: a window at (100, 50) sized 200 by 201 has its centre at
            // (200, 150).
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        public static int GetWindowThreadId(IntPtr hWnd)
        {
            int processId;
            // The return value of GetWindowThreadProcessId is the thread id; the process id output
            // is discarded, and an invalid window gives 0.
            return GetWindowThreadProcessId(hWnd, out processId);
        }

        public static int GetWindowProcessId(IntPtr hWnd)
        {
            int processId;
            // Only the out parameter is kept; the thread id the call returns is dropped.
            GetWindowThreadProcessId(hWnd, out processId);
            return processId;
        }

        /// <summary>The id of the process that owns the window.</summary>
        public static long WindowProcess(int hWnd)
        {
            // The int handle is widened to IntPtr and the int process id to long.
            return GetWindowProcessId(new IntPtr(hWnd));
        }

        public static int LOWORD(uint value)
        {
            // Keeps the low 16 bits: 0x00050003 gives 3, and the result is always within 0 to
            // 65535.
            return (int)(value & 0xFFFF);
        }

        public static void SetUnhandledExceptionFilter(UnhandledExceptionHandler handler)
        {
            // Stored before registering so the delegate stays reachable while native code may call
            // it; null registers IntPtr.Zero, and the previous filter returned by the native call
            // is not kept.
            _unhandledExceptionFilter = handler;
            SetUnhandledExceptionFilter(handler == null ? IntPtr.Zero : Marshal.GetFunctionPointerForDelegate(handler));
        }

        #endregion

        #region processes

        // process id -> parent process id, for every process of the system
        private static Dictionary<int, int> GetParentProcessIds()
        {
            Dictionary<int, int> parents = new Dictionary<int, int>();
            IntPtr snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
            // On failure the result is an empty map, so every lookup through it reports parent 0.
            if (snapshot == new IntPtr(-1))
            {
                return parents;
            }
            try
            {
                PROCESSENTRY32 entry = new PROCESSENTRY32();
                // dwSize must hold the struct size before Process32First, which rejects the entry
                // otherwise.
                entry.dwSize = (uint)Marshal.SizeOf(typeof(PROCESSENTRY32));
                // Process32First and Process32Next fill the same entry in turn and return false
                // once no process is left, which ends the loop.
                for (bool more = Process32First(snapshot, ref entry); more; more = Process32Next(snapshot, ref entry))
                {
                    // Indexer assignment rather than Add, so a repeated id overwrites instead of
                    // throwing. Example: an entry with id 1234 and parent 567 stores parents[1234]
                    // = 567.
                    parents[(int)entry.th32ProcessID] = (int)entry.th32ParentProcessID;
                }
            }
            finally
            {
                // Runs even when the loop throws, so the snapshot handle is closed in every case.
                CloseHandle(snapshot);
            }
            return parents;
        }

        /// <summary>The id of the process that started the process, 0 if unknown.</summary>
        public static int GetParentProcessID(int processId)
        {
            try
            {
                int parentId;
                // Each call takes a fresh snapshot of every process; an id missing from it, as
                // after a failed snapshot, gives 0.
                return GetParentProcessIds().TryGetValue(processId, out parentId) ? parentId : 0;
            }
            catch (DllNotFoundException)
            {
                // no kernel32 (Linux): the browser's process tree is unknown, which the toolbar's start tolerates
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        public static Process GetParentProcess(IntPtr hProcess)
        {
            // GetProcessId returns 0 on failure, and that id is either absent from the map or has
            // parent 0, so the result is null. Process.GetProcessById throws ArgumentException
            // when no process has the parent id, and this method does not catch it.
            int parentId = GetParentProcessID(GetProcessId(hProcess));
            return parentId > 0 ? Process.GetProcessById(parentId) : null;
        }

        /// <summary>Adds the process and all the processes it started, directly or not, to the map.</summary>
        public static void GetChildren(Process process, Dictionary<int, Process> processMap)
        {
            // One snapshot serves the whole walk, so processes started after it are not found.
            Dictionary<int, int> parents = GetParentProcessIds();
            Queue<Process> todo = new Queue<Process>();
            todo.Enqueue(process);
            // Breadth first: each process taken from the queue is added, then every snapshot entry
            // naming it as parent is queued. Example: if 10 started 20 and 20 started 30, the map
            // gains 10, then 20, then 30.
            while (todo.Count > 0)
            {
                Process current = todo.Dequeue();
                // processMap doubles as the visited set: an id already in it, including ones the
                // caller put there, is neither added again nor expanded, so each id is handled at
                // most once and the walk ends.
                if (processMap.ContainsKey(current.Id))
                {
                    continue;
                }
                processMap.Add(current.Id, current);
                foreach (KeyValuePair<int, int> pair in parents)
                {
                    // Skipping entries that name themselves as parent, such as the idle process
                    // with id 0 and parent 0, keeps a process from being queued as its own child.
                    if (pair.Value == current.Id && pair.Key != current.Id)
                    {
                        try
                        {
                            // Process.GetProcessById throws ArgumentException for a process gone
                            // since the snapshot; the descendants of that process are then not
                            // reached either.
                            todo.Enqueue(Process.GetProcessById(pair.Key));
                        }
                        catch (ArgumentException)
                        {
                            // exited meanwhile
                        }
                    }
                }
            }
        }

        #endregion

        #region 64-bit registry view

        public static int? GetRegKey64Dword(UIntPtr hive, string keyName, string valueName)
        {
            // The UIntPtr is cast to uint and then int, which in the default unchecked context
            // turns 0x80000002 into -2147483646, the value of RegistryHive.LocalMachine.
            // Registry64 reads the 64-bit view even from a 32-bit process, bypassing WOW64
            // redirection.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)(int)hive.ToUInt32(), RegistryView.Registry64))
            using (RegistryKey key = baseKey.OpenSubKey(keyName))
            {
                // A missing key or value gives null, and so does a value of another kind: DWORD
                // values come back as int, strings as string and QWORDs as long, so only a DWORD
                // yields a number.
                object value = key == null ? null : key.GetValue(valueName);
                return value is int ? (int?)value : null;
            }
        }

        public static void SetRegKey64Dword(UIntPtr hive, string keyName, string valueName, int value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)(int)hive.ToUInt32(), RegistryView.Registry64))
            using (RegistryKey key = baseKey.CreateSubKey(keyName))
            {
                key.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        #endregion
    }
}
