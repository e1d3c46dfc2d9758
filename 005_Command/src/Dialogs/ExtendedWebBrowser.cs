/*
 * Extends the WinForms WebBrowser so that when a child window of the control is destroyed inside
 * an ExternalDialogForm, the form is told through WebBrowserQuit. During recording, the form's
 * position in IEManager.UIContainers is also noted as the closed window index.
 */
using System;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs
{
    public class ExtendedWebBrowser : WebBrowser
    {
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Win32API.WM_PARENTNOTIFY:
                    if (!DesignMode)
                    {
                        // WM_PARENTNOTIFY carries the child event in the low word of wParam, e.g.
                        // 0x00010002 gives 0x0002, which is WM_DESTROY.
                        if (Win32API.LOWORD(unchecked((uint)m.WParam.ToInt64())) == Win32API.WM_DESTROY)
                        {
                            ExternalDialogForm dlg = Parent as ExternalDialogForm;
                            if (dlg != null)
                            {
                                if (IEManager.IsRecording)
                                {
                                    DOMActionCollector.ClosedWindowIndex = IEManager.UIContainers.IndexOf(dlg);
                                }

                                dlg.WebBrowserQuit();
                            }
                        }
                    }
                    // WM_PARENTNOTIFY goes straight to DefWndProc and returns, bypassing
                    // WebBrowser's own WndProc for this message, in design mode too.
                    DefWndProc(ref m);
                    return;
            }
            base.WndProc(ref m);
        }
    }
}
