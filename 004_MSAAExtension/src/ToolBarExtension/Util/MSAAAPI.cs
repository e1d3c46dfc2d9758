namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    // The oleacc calls are in the toolbar's Util.Win32API and the MSAA conversions in its ComInterop.ComUtil.
    public class MSAAAPI
    {
        // NAVDIR_* of IAccessible.accNavigate
        public enum MSAANavigate
        {
            /// <summary>
            /// These values must stay equal to the NAVDIR constants they mirror.
            /// </summary>
            Next = 5,
            Previous = 6
        }
    }
}
