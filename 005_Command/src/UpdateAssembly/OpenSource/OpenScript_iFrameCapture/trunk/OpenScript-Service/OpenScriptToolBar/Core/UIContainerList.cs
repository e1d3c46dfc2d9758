using System.Collections.Generic;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Core
{
    /// <summary>
    /// The UI containers (toolbars and external dialogs), one per browser window; a window's index is its position here.
    /// </summary>
    public class UIContainerList : List<ContainerControl>
    {
    }
}
