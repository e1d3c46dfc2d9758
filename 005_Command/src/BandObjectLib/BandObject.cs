using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.BandObjectLib
{
    /// <summary>
    /// A band object: the control that Internet Explorer creates from the toolbar's registration, hands its site
    /// (SetSite: the browser) and shows in its rebar.
    /// </summary>
    [ComVisible(true)]
    public abstract class BandObject : UserControl, IObjectWithSite, IDeskBand, IDockingWindow, IOleWindow, IInputObject, IPersistStream
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_FAIL = unchecked((int)0x80004005);
        private static readonly Guid SID_SShellBrowser = new Guid("000214E2-0000-0000-C000-000000000046");

        private object _site;
        private IInputObjectSite _inputObjectSite;

        /// <summary>The browser that the band belongs to.</summary>
        public WebBrowserClass Explorer { get; private set; }

        /// <summary>The identity of the browser object (ComUtil.GetWrappedObjectPtr).</summary>
        public IntPtr ExplorerPtr { get; private set; }

        /// <summary>The browser's frame window.</summary>
        public IntPtr BrowserHandle
        {
            get { return Explorer == null ? IntPtr.Zero : new IntPtr(Explorer.HWND); }
        }

        /// <summary>The window of the band's tab (TabWindowClass); the frame window where the browser has no tabs.</summary>
        public IntPtr TabWindowHandle { get; private set; }

        /// <summary>The size, title and mode of the band, asked by the browser for the fields of dbi.dwMask.</summary>
        public virtual void GetBandInfo(UInt32 dwBandID, UInt32 dwViewMode, ref DESKBANDINFO dbi)
        {
        }

        #region IObjectWithSite

        /// <summary>
        /// The browser's site is handed in, or null when the band is unloaded. Internet Explorer hands a COM site
        /// whose IServiceProvider gives the browser (SID_SWebBrowserApp); a host may hand its browser object itself.
        /// </summary>
        public virtual void SetSite(object pUnkSite)
        {
            if (_site != null && _site != Explorer)
            {
                ComUtil.SafeReleaseComObject(_site);
            }
            ComUtil.SafeReleaseComObject(Explorer);
            _site = pUnkSite;
            _inputObjectSite = pUnkSite as IInputObjectSite;
            Explorer = null;
            ExplorerPtr = IntPtr.Zero;
            TabWindowHandle = IntPtr.Zero;
            if (pUnkSite == null)
            {
                return;
            }

            ComInterfaces.IServiceProvider provider = pUnkSite as ComInterfaces.IServiceProvider;
            object browser = pUnkSite;
            if (!(pUnkSite is IWebBrowser2) && provider != null)
            {
                browser = QueryService(provider, ComUtil.IID_IWebBrowserApp, ComUtil.IID_IWebBrowser2);
            }
            Explorer = ComUtil.GetWebBrowserClass(browser);
            ExplorerPtr = ComUtil.GetWrappedObjectPtr(Explorer);

            IOleWindow tabWindow = provider == null ? null : QueryService(provider, SID_SShellBrowser, typeof(IOleWindow).GUID) as IOleWindow;
            IntPtr tabHandle = IntPtr.Zero;
            if (tabWindow != null)
            {
                tabWindow.GetWindow(out tabHandle);
            }
            TabWindowHandle = tabHandle != IntPtr.Zero ? tabHandle : BrowserHandle;

            // the band's window goes into the window of its site
            IOleWindow siteWindow = pUnkSite as IOleWindow;
            if (siteWindow != null)
            {
                IntPtr parent;
                siteWindow.GetWindow(out parent);
                Win32API.SetParent(Handle, parent);
            }
        }

        public virtual void GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
            if (_site == null)
            {
                throw new COMException("The band has no site.", E_FAIL);
            }
            IntPtr unknown = Marshal.GetIUnknownForObject(_site);
            try
            {
                Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, ref riid, out ppvSite));
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }

        private static object QueryService(ComInterfaces.IServiceProvider provider, Guid service, Guid riid)
        {
            object result;
            return provider.QueryService(ref service, ref riid, out result) == S_OK ? result : null;
        }

        #endregion

        #region IDeskBand, IDockingWindow, IOleWindow

        public virtual void GetWindow(out IntPtr phwnd)
        {
            phwnd = Handle;
        }

        public virtual void ContextSensitiveHelp(bool fEnterMode)
        {
        }

        public virtual void ShowDW(bool fShow)
        {
            if (fShow)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public virtual void CloseDW(UInt32 dwReserved)
        {
            Dispose();
        }

        // not called for band objects
        public virtual void ResizeBorderDW(IntPtr prcBorder, object punkToolbarSite, bool fReserved)
        {
        }

        #endregion

        #region IInputObject

        public virtual void UIActivateIO(Int32 fActivate, ref MSG msg)
        {
            if (fActivate != 0)
            {
                Select();
            }
        }

        public virtual Int32 HasFocusIO()
        {
            return ContainsFocus ? S_OK : S_FALSE;
        }

        public virtual Int32 TranslateAcceleratorIO(ref MSG msg)
        {
            return S_FALSE;
        }

        // the site keeps track of the band that has the focus
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (_inputObjectSite != null)
            {
                _inputObjectSite.OnFocusChangeIS(this, 1);
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (_inputObjectSite != null && !ContainsFocus)
            {
                _inputObjectSite.OnFocusChangeIS(this, 0);
            }
        }

        #endregion

        #region IPersistStream: the band keeps no state

        void IPersistStream.GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
        }

        int IPersistStream.IsDirty()
        {
            return S_FALSE;
        }

        void IPersistStream.Load(IStream pStm)
        {
        }

        void IPersistStream.Save(IStream pStm, bool fClearDirty)
        {
        }

        void IPersistStream.GetSizeMax(out long pcbSize)
        {
            pcbSize = 0;
        }

        #endregion

        #region registration (regasm)

        [ComRegisterFunction]
        public static void Register(Type t)
        {
            string guid = ToolBarGuid(t);
            ToolBarUtil.RegisterToolBar(guid, t.Name);
            ToolBarUtil.ResetRuntimeVersionForDotNet4(guid);
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            ToolBarUtil.UnregisterToolBar(ToolBarGuid(t));
        }

        // "{...}" as the class declares it in its Guid attribute
        private static string ToolBarGuid(Type t)
        {
            GuidAttribute guid = (GuidAttribute)Attribute.GetCustomAttribute(t, typeof(GuidAttribute));
            return "{" + (guid != null ? guid.Value : t.GUID.ToString()) + "}";
        }

        #endregion
    }
}
