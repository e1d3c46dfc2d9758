/*
 * Mirrors the next-sibling command in the other direction. Execute runs GetElementPreviousSibling
 * synchronously on the window's UI container. That method searches for the element by tag, type
 * and index and stores the nearest preceding element sibling in _element. Execute adds it as a
 * tree node when found.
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
    public class GetElementPreviousSiblingCommand : DOMCommand
    {
        public const string ActionName = "GetElementPreviousSibling";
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
                container.Invoke(new IEManager.UIJob(GetElementPreviousSibling));
                if (_element != null)
                {
                    result.TreeNodes.Add(_element);
                }
                // SuccessfulMessage is added whether or not a sibling was found. Only a missing
                // container gives FailedMessage.
                result.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                result.Result.Add(ActionName, FailedMessage);
            }
            return result;
        }

        public void GetElementPreviousSibling()
        {
            IHTMLElement from = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            // Reset before the search, so a missing element leaves no stale sibling from an
            // earlier run.
            _element = null;
            if (from != null)
            {
                _element = PreviousSibling(from);
            }
        }

        /// <summary>
        /// Walks backward through previousSibling and skips non-element nodes such as text and
        /// comments. For example, in &lt;a/&gt; &lt;b/&gt;, b gives a, and the first element in its
        /// parent gives null.
        /// </summary>
        public IHTMLElement PreviousSibling(IHTMLElement element)
        {
            IHTMLDOMNode node = element as IHTMLDOMNode;
            while (true)
            {
                IHTMLDOMNode previous = node.previousSibling;
                if (previous == null)
                {
                    break;
                }
                if (previous.nodeType == 1)
                {
                    return previous as IHTMLElement;
                }
                node = previous;
            }
            return null;
        }
    }
}
