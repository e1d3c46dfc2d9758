/*
 * Replays opening an element's context menu by raising a scripted contextmenu event on it, not by
 * clicking the mouse. The element given to the recording constructor is kept in a static field
 * that other code can read as the last context-menu element. For document modes up to 10, or when
 * the global setting forces it, Run uses legacy fireEvent on a thread-pool thread. Otherwise it
 * posts a dispatched event to the browser window's UI container.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System.Windows.Forms;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class ShowContextMenu : DOMAction
    {
        public const string ActionName = "ShowContextMenu";
        /// <summary>
        /// Shared by all instances and overwritten by each construction with an element; the
        /// parameterless constructor leaves it unchanged.
        /// </summary>
        private static IHTMLElement _lastContextMenuElement = null;
        public static IHTMLElement LastContextMenuElement
        {
            get
            {
                return _lastContextMenuElement;
            }
        }

        public ShowContextMenu() : base(null) { }
        public ShowContextMenu(IHTMLElement src) : base(src)
        {
            _lastContextMenuElement = src;
        }

        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override void Run()
        {
            if (Src != null)
            {
                HighLight();
                int mode = HTMLUtil.GetDocumentMode(Src);
                if (GlobalSettings.IsForceToUseFireEvent || mode <= 10)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DisplayContextMenu));
                }
                else
                {
                    // The standard-mode dispatch is posted with BeginInvoke to the container for
                    // this action's window, so it runs on that control's thread and Run does not
                    // wait for it; WindowIndex must be within UIContainers.
                    ContainerControl container = IEManager.UIContainers[WindowIndex];
                    MethodInvoker dispathHandle = () => DisplayContextMenu_DispathEvent(null);

                    container.BeginInvoke(dispathHandle);
                }
            }
        }

        private void DisplayContextMenu(Object state)
        {
            try
            {
                IHTMLElement3 element = Src as IHTMLElement3;
                IHTMLElement2 element2 = Src as IHTMLElement2;
                IHTMLDocument4 doc = Src.document as IHTMLDocument4;
                object Event = null;
                object obj = doc.CreateEventObject(ref Event);

                // The element is focused before the event fires. Any failure, a failed focus
                // included, is logged as an error, and the event is then not fired.
                element2.focus();
                element.FireEvent("oncontextmenu", ref obj);
                ComUtil.SafeReleaseComObject(doc);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to display context menu", ex);
            }
        }

        private void DisplayContextMenu_DispathEvent(Object state)
        {
            DispatchContextMenuEvent(Src);
        }

        private static ILog _logger = LogManager.GetLogger(typeof(ShowContextMenu));
    }
}
