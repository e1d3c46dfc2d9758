using System;
using System.Runtime.InteropServices;
using System.Text;
using Accessibility;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class MSAAAPI
    {
        public static Guid IACCUID = new Guid("{618736e0-3c3d-11cf-810c-00aa00389b71}");

        [DllImport("oleacc.dll")]
        public static extern uint WindowFromAccessibleObject(IAccessible pacc, ref IntPtr phwnd);


        [DllImport("oleacc.dll", ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object AccessibleObjectFromWindow(IntPtr hwnd, int dwObjectID, ref Guid riid, ref IAccessible ppvObject);


        [DllImport("oleacc.dll")]
        public static extern IntPtr AccessibleObjectFromPoint(WinAPI.POINT pt, [Out, MarshalAs(UnmanagedType.Interface)]
            out IAccessible accObj,
                out object ChildID);


        [DllImport("oleacc.dll")]
        public static extern uint AccessibleObjectFromEvent(IntPtr hwnd, uint dwObjectID, uint dwChildID, out IAccessible iAccessible, [Out, MarshalAs(UnmanagedType.Struct)] out object pvarChild);


        [DllImport("oleacc.dll")]
        public static extern uint GetStateText(uint dwStateBit, [Out] StringBuilder lpszStateBit, uint cchStateBitMax);

        [DllImport("oleacc.dll")]
        public static extern uint GetRoleText(uint dwRole, [Out] StringBuilder lpszRole, uint cchRoleMax);

        [DllImport("Oleacc.dll")]
        public static extern int AccessibleChildren(IAccessible paccContainer, int iChildStart, int cChildren, [Out] object[] rgvarChildren, out int pcObtained);

        // Convert IHTMLElement interface to IAccessible interface.
        public static IAccessible IHTMLElementToMSAA(IHTMLElement element)
        {

            if ((Object)element == null)
                return null;

            WinAPI.IServiceProvider provider = (Object)element as WinAPI.IServiceProvider;

            if (provider == null)
                return null;
            Object accObj;
            Guid accGuid = typeof(IAccessible).GUID;
            int hr = provider.QueryService(ref accGuid, ref accGuid, out accObj);

            if (hr != 0)
                return null;
            return accObj as IAccessible;
        }

        // Convert IHTMLDocument interface to IAccessible interface.
        public static IAccessible IHTMLDocumentToMSAA(IHTMLDocument document)
        {
            if ((Object)document == null)
                return null;

            Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider provider = 
                (Object)document as Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider;

            if ((Object)provider == null)
                return null;

            Object accObj = new Object();
            Guid accGuid = typeof(IAccessible).GUID;
            int hr = provider.QueryService(ref accGuid, ref accGuid, ref accObj);

            if (hr != 0)
                return null;

            return accObj as IAccessible;



        }


        // Convert IAccessible interface to IHTMLElement interface.
        public static IHTMLElement MSAAToIHTMLElement(IAccessible pacc)
        {

            if (pacc == null)
                return null;

            Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider provider = (Object)pacc as Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider;
            if (provider == null)
                return null;

            Object elementObj = new Object();
            Guid mshtmlGuid = typeof(IHTMLElement).GUID;
            int hr = provider.QueryService(ref mshtmlGuid, ref mshtmlGuid, ref elementObj);

            if (hr != 0)
                return null;

            return elementObj as IHTMLElement;
        }

    }
}
