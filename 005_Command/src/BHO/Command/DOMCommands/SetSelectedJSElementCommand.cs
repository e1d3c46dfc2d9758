/*
 * Stores a DOM element, found by tag, type and index, as a named property on the page's script
 * window so page script can reach it. Execute runs the lookup on the browser window's UI thread
 * and reports failure only when the lookup or assignment throws.
 */
using System;
using System.CodeDom.Compiler;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;
using mshtml;
using SHDocVw;
using System.Runtime.InteropServices.Expando;
using System.Reflection;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    class SetSelectedJSElementCommand : DOMCommand
    {
        public SetSelectedJSElementCommand()
        {
        }

        public const string ActionName = "SetSelectedJSElement";
        /// <summary>
        /// Property name under which the element appears on the window object, readable from page
        /// script by this name.
        /// </summary>
        private const string JSElementName = "selectedGALDELIXWebDomElement";
        /// <summary>
        /// Written on the UI thread by SetJSElement and read by Execute after Invoke returns; reset
        /// on each call so an earlier failure does not carry over.
        /// </summary>
        private bool _success = true;
        private static ILog _logger = LogManager.GetLogger(typeof(SetSelectedJSElementCommand));

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            _success = true;

            // Control.Invoke blocks until the delegate has finished on the UI thread, so _success
            // is final when it is read below.
            IEManager.UIContainers[WindowIndex].Invoke((MethodInvoker)delegate
            {
                this.SetJSElement();
            });
   
            result.IsSuccess = _success;

            return result;
        }

        private void SetJSElement()
        {
            try
            {
                if (Document != null)
                {
                    IHTMLElement selectedElement = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
                    // When nothing matches, the window is left untouched and the command still
                    // reports success.
                    if (selectedElement != null)
                    {
                        IHTMLWindow2 window2 = Document.parentWindow;
                        // Treating the window as IExpando lets a property that is not declared on
                        // it be added at run time.
                        IExpando expando = (IExpando)window2;
                        PropertyInfo pi = expando.AddProperty(JSElementName);
                        pi.SetValue(window2, selectedElement, null);
                        ComUtil.SafeReleaseComObject(window2);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("SetSelectedJSElementCommand.SetJSElement WindowIndex:" + WindowIndex + " DocumentIndex:" + DocumentIndex);
                _logger.Error("SetSelectedJSElementCommand.SetJSElement", e);
                _success = false;
            }
        }
    }
}
