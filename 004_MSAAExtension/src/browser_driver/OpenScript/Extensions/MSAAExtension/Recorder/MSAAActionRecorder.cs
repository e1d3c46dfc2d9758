/*
 * When the IE manager is in record status, creates a collector and attaches its event hooks; the
 * hooks are static, so only the first attach installs them.
 */
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Recorder
{
    public class MSAAActionRecorder
    {
        public static void StartRecorder(IWebBrowser2 browser, IHTMLDocument2 doc)
        {
            if (IEManager.Status == IEManager.BHOStatus.RECORD)
            {
                MSAAActionCollector actionCollector = new MSAAActionCollector();
                actionCollector.AttachEvent();
            }
        }
    }
}
