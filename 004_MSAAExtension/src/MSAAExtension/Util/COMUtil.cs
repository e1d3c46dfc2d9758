using System;
using System.Runtime.InteropServices;
using Accessibility;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class COMUtil
    {

        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult(
            UIntPtr lResult,
            [MarshalAs(UnmanagedType.LPStruct)] Guid refiid,
            IntPtr wParam);

        public static readonly Guid IID_IWebBrowserApp = new Guid("{0002DF05-0000-0000-C000-000000000046}");
        public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
        public static readonly Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");


        public const int SMTO_ABORTIFHUNG = 0x0002;

        public static IHTMLDocument2 GetFrameDocument(IHTMLWindow2 frameWindow)
        {
            IHTMLDocument2 doc = null;
            try
            {
                //会抛异常
                doc = frameWindow.document;
            }
            catch
            {
                SHDocVw.IWebBrowser2 webBrowser2 = COMUtil.HtmlWindowToHtmlWebBrowser(frameWindow);
                if (webBrowser2 != null)
                {
                    doc = webBrowser2.Document as IHTMLDocument2;
                }
            }
            return doc;
        }

        public static SHDocVw.IWebBrowser2 HtmlWindowToHtmlWebBrowser(IHTMLWindow2 spWindow)
        {
            if (spWindow == null)
            {
                return null;
            }

            IServiceProvider spSvc = spWindow as IServiceProvider;
            if (spSvc == null)
            {
                return null;
            }

            object ppvObject;
            Guid SID_SWebBrowserApp = IID_IWebBrowserApp;
            Guid riid = IID_IWebBrowser2;
            int hr = spSvc.QueryService(
                ref SID_SWebBrowserApp,
                ref riid,
                out ppvObject);
            if (hr != 0)
            {
                return null;
            }
            return ppvObject as SHDocVw.IWebBrowser2;

        }

        public static IHTMLDocument GetDocumentFromHandle(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                try
                {
                    IntPtr h = handle;
                    while (h != IntPtr.Zero)
                    {
                        string wClass = WinAPI.GetWindowClass(h);
                        if (String.Compare(wClass, Constant.IESERVER, true) == 0)
                        {
                            break;
                        }
                        h = WinAPI.GetParent(h);
                    }

                    if (h != IntPtr.Zero)
                    {
                        int lMsg = WinAPI.RegisterWindowMessage("WM_HTML_GETOBJECT");
                        UIntPtr lResult;
                        if (WinAPI.SendMessageTimeout(h, lMsg, 0, 0, SMTO_ABORTIFHUNG, 1000, out lResult) != 0)
                        {

                            object obj = COMUtil.ObjectFromLresult(lResult, typeof(IHTMLDocument).GUID, IntPtr.Zero);
                            return (IHTMLDocument)obj;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

    }
}
