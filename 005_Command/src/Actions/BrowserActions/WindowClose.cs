/*
 * Closes the window at WindowIndex by finding it in IEManager's list of UI containers and asking
 * the matching kind of form to shut its browser; containers of any other type are left alone.
 */
using System;
using System.Collections.Generic;

using log4net;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    public sealed class WindowClose : BrowserAction
    {
        public const string ActionName = "CloseWindow";
        private static ILog _logger = LogManager.GetLogger(typeof(WindowClose));
        public WindowClose() { }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override void Run()
        {
            // An index of -1 from an unparsable WindowIndex, or one at or past the end of the
            // list, fails this check, and Run then does nothing.
            if (this._windowIndex >= 0 && this._windowIndex < IEManager.UIContainers.Count)
            {
                ContainerControl form = IEManager.UIContainers[this._windowIndex];
                // For a dialog form, Control.Invoke runs WebBrowserQuit on that form's UI thread
                // and blocks the caller until it returns; the toolbar branch instead calls Quit on
                // the current thread.
                if (form as ExternalDialogForm != null)
                {
                    //only way to get a dialog closed so far
                    form.Invoke(new IEManager.UIJob(((ExternalDialogForm)form).WebBrowserQuit));
                }
                else if (form as OpenScriptToolBar != null)
                {
                    _logger.Debug("Closing window at index:" + this._windowIndex);
                    (form as OpenScriptToolBar).Explorer.Quit();
                }
            }
            
        }   
    }
}
