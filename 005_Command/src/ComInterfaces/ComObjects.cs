/*
 * Managed declarations of shell and COM interfaces and structures used by a band object: service
 * lookup, docking window control, stream persistence and the record that carries the band's sizes
 * and title. The COM runtime supplies the implementations, matched through ComImport and the
 * GUIDs. Methods marked PreserveSig hand back the raw HRESULT instead of raising an exception, so
 * callers must check the returned int.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.BandObjectLib;
using System.Runtime.InteropServices.ComTypes;
using Oracle.GALDELIX.OpenScript.IEToolBar.BHOException;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    public interface IServiceProvider
    {
        /// <summary>
        /// With PreserveSig a failed lookup comes back as a negative HRESULT, not as a
        /// COMException.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryService(
            ref Guid guidService,
            ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    // DESKBANDINFO Flags
    [Flags]
    public enum DBIM : uint
    {
        /// <summary>
        /// Bits for dwMask that say which DESKBANDINFO fields the host wants filled in; the same
        /// type also types dwModeFlags.
        /// </summary>
        MINSIZE = 0x0001,
        MAXSIZE = 0x0002,
        INTEGRAL = 0x0004,
        ACTUAL = 0x0008,
        TITLE = 0x0010,
        MODEFLAGS = 0x0020,
        BKCOLOR = 0x0040,
    };

    /// <summary>
    /// Sequential Unicode layout so the fields line up with the native record; the title is an
    /// inline buffer of 255 wide characters, so longer text is truncated.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DESKBANDINFO
    {
        /// <summary>
        /// Only the fields whose bits are set here are read by the host.
        /// </summary>
        public DBIM dwMask;
        public System.Drawing.Point ptMinSize;
        public System.Drawing.Point ptMaxSize;
        public System.Drawing.Point ptIntegral;
        public System.Drawing.Point ptActual;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        public string wszTitle;
        public DBIM dwModeFlags;
        public int crBkgnd;
    }

    [ComImport]
    [Guid("012dd920-7b26-11d0-8ca9-00a0c92dbfe8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDockingWindow
    {
        /// <summary>
        /// These methods lack PreserveSig, so a failing HRESULT surfaces as an exception.
        /// </summary>
        void GetWindow(out IntPtr phwnd);

        void ContextSensitiveHelp([In] bool fEnterMode);

        void ShowDW([In] bool fShow);

        void CloseDW([In] uint dwReserved);

        void ResizeBorderDW(
            IntPtr prcBorder,
            [In, MarshalAs(UnmanagedType.IUnknown)] object punkToolbarSite,
            bool fReserved);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7FD52380-4E07-101B-AE2D-08002B2EC713")]
    [ComVisible(true)]
    public interface IPersistStreamInit    // : IPersist
    {
        void GetClassID(
            [In, Out] ref Guid pClassID);

        /// <summary>
        /// Returns the HRESULT directly: S_OK (0) when changed since the last save, S_FALSE (1)
        /// when not.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int IsDirty();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Load(
            [In, MarshalAs(UnmanagedType.Interface)] IStream pstm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Save(
            [In, MarshalAs(UnmanagedType.Interface)] IStream pstm,
            [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

        void GetSizeMax(
            [Out, MarshalAs(UnmanagedType.LPArray)] long pcbSize);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int InitNew();
    }

    /// <summary>
    /// Inside this namespace an unqualified IStream, as in IPersistStreamInit above, resolves to
    /// this declaration rather than to the ComTypes one brought in by the using directive; Read and
    /// Write take a raw buffer pointer and a byte count.
    /// </summary>
    [ComImport]
    [Guid("0000000C-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStream
    {
        int Read(
            [In] IntPtr buf,
            [In] int len);

        int Write(
            [In] IntPtr buf,
            [In] int len);

        /// <summary>
        /// Returns the new position; dwOrigin is the standard origin code, 0 for start, 1 for
        /// current and 2 for end.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I8)]
        long Seek(
            [In, MarshalAs(UnmanagedType.I8)] long dlibMove,
            [In] int dwOrigin);

        void SetSize(
            [In, MarshalAs(UnmanagedType.I8)] long libNewSize);

        [return: MarshalAs(UnmanagedType.I8)]
        long CopyTo(
            [In, MarshalAs(UnmanagedType.Interface)] IStream pstm,
            [In, MarshalAs(UnmanagedType.I8)] long cb,
            [Out, MarshalAs(UnmanagedType.LPArray)] long[] pcbRead);

        void Commit(
            [In] int grfCommitFlags);

        void Revert();

        void LockRegion(
            [In, MarshalAs(UnmanagedType.I8)] long libOffset,
            [In, MarshalAs(UnmanagedType.I8)] long cb,
            [In] int dwLockType);

        void UnlockRegion(
            [In, MarshalAs(UnmanagedType.I8)] long libOffset,
            [In, MarshalAs(UnmanagedType.I8)] long cb,
            [In] int dwLockType);

        void Stat(
            [In] IntPtr pStatstg,
            [In] int grfStatFlag);

        [return: MarshalAs(UnmanagedType.Interface)]
        IStream Clone();
    }
}
