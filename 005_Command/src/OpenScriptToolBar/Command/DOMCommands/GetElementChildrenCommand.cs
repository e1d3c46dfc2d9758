/*
 * Returns the child elements of one element. Execute runs GetElementChildren synchronously on the
 * window's UI container. That method searches for the element by tag, type and index and copies
 * its children collection into _elements. Execute then adds those children to the result as tree
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Windows.Forms;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetElementChildrenCommand : DOMCommand
    {
        private static ILog _logger = log4net.LogManager.GetLogger(typeof(GetElementChildrenCommand));
        public const string ActionName = "GetElementChildren";
        private List<IHTMLElement> _elements;

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            ContainerControl container = IEManager.UIContainers[WindowIndex];
            if (container != null)
            {
                container.Invoke(new IEManager.UIJob(GetElementChildren));
                if (_elements != null)
                {
                    foreach (IHTMLElement element in _elements)
                    {
                        result.TreeNodes.Add(element);
                    }
                }
                // SuccessfulMessage is reported even when no element matched or it has no
                // children. Only a missing container gives FailedMessage.
                result.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                result.Result.Add(ActionName, FailedMessage);
            }

            return result;
        }

        public void GetElementChildren()
        {
            IHTMLElement from = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            // A new list is made on each call, so children from an earlier run are never returned
            // again.
            _elements = new List<IHTMLElement>();
            if (from != null)
            {
                // The element's children collection is used here, and each entry is cast to
                // IHTMLElement when copied.
                IHTMLElementCollection col = from.children as IHTMLElementCollection;
                if (col != null)
                {
                    if (col.length > 0)
                    {
                        foreach (IHTMLElement element in col)
                        {
                            _elements.Add(element);
                        }
                    }
                }
                // The collection and the searched element are handed to
                // ComUtil.SafeReleaseComObject after copying. The child elements stay in _elements
                // and are returned as tree nodes.
                ComUtil.SafeReleaseComObject(col);
            }
            ComUtil.SafeReleaseComObject(from);
        }
    }
}
