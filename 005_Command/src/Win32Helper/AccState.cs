using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// The text of an MSAA state mask (oleacc STATE_SYSTEM_*).
    /// </summary>
    public class AccState
    {
        /// <summary>
        /// The names of the states set in the mask, joined by "," (e.g. "Focused,Focusable"); "None" for no state.
        /// </summary>
        public static string GetStateText(int state)
        {
            return ((AccessibleStates)state).ToString().Replace(", ", ",");
        }
    }
}
