/*
 * Returns the next element sibling of one element. Execute runs GetElementNextSibling
 * synchronously on the window's UI container. That method searches for the element by tag, type
 * and index and stores its next element sibling in _element. Execute adds the sibling as a tree
 * node when there is one.
 */
using System;
using System.Linq;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetElementNextSiblingCommand : DOMCommand
    {
        public const string ActionName = "GetElementNextSibling";
        private IHTMLElement _element;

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
                container.Invoke(new IEManager.UIJob(GetElementNextSibling));
                if (_element != null)
                {
                    result.TreeNodes.Add(_element);
                }
                // SuccessfulMessage is added even when no element or sibling was found. Only a
                // missing container gives FailedMessage.
                result.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                result.Result.Add(ActionName, FailedMessage);
            }

            return result;
        }

        public void GetElementNextSibling()
        {
            IHTMLElement from = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            // Cleared before each search, so a sibling from an earlier run is not returned when
            // nothing matches now.
            _element = null;
            if (from != null)
            {
                _element = NextSibling(from);
            }
        }

        /// <summary>
        /// Walks forward through nextSibling and skips every node whose nodeType is not 1, such as
        /// whitespace text nodes. For example, in &lt;a/&gt;text&lt;!--c--&gt;&lt;b/&gt;, a gives
        /// b. It returns null at the end of the sibling list.
        /// </summary>
        public IHTMLElement NextSibling(IHTMLElement element)
        {
            IHTMLDOMNode node = element as IHTMLDOMNode;
            while (true)
            {
                IHTMLDOMNode next = node.nextSibling;
                if (next == null)
                {
                    break;
                }
                if (next.nodeType == 1)
                {
                    return next as IHTMLElement;
                }
                node = next;
            }
            return null;
        }
    }
}
