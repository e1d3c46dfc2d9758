/*
 * Finds an element by tag, type and index and returns its parent element. The search runs on the
 * window's UI thread through Control.Invoke. The parent comes back through the _element field:
 * GetParent sets it, and Execute reads it after Invoke returns.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    internal class GetParentCommand : DOMCommand
    {
        public const string ActionName = "GetParent";

        private const string _targetTagAttrName = "targetTag";

        /// <summary>
        /// This stays null when no element is found, and it keeps any parent from an earlier run of
        /// the same instance. In either case Execute adds the value to TreeNodes and still reports
        /// the success message.
        /// </summary>
        private IHTMLElement _element = null;

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            ContainerControl webWindow = IEManager.UIContainers[WindowIndex];
            if (webWindow != null)
            {
                result.WindowIndex = WindowIndex;
                // Invoke is synchronous, so GetParent has set _element before the next line reads
                // it.
                webWindow.Invoke(new IEManager.UIJob(GetParent));
                result.TreeNodes.Add(_element);
                result.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                result.Result.Add(ActionName, FailedMessage);
            }
            return result;
        }

        public void GetParent()
        {
            IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            if (element != null)
            {
                _element = element.parentElement;

            }
        }

    }
}
