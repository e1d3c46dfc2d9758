/*
 * Finds one element by id, either anywhere in the document or only beneath an element located by
 * Tag, Type and INDEX, and returns it as a tree node. Execute runs GetElementById on the window's
 * UI container through Invoke and then reads the element that call stored in _element, so the two
 * methods share that field. The scoped case uses a recursive depth-first walk over children
 * instead of the document's own lookup.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using BrowserUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.BrowserUtil;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetElementByIdCommand : DOMCommand
    {
        private string _id;
        private const string _idAttr = "id";
        public const string ActionName = "GetElementById";

        /// <summary>
        /// Script gets and sets the id that is searched for.
        /// </summary>
        public string Script
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private IHTMLElement _element;

      
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(GetElementByIdCommand._idAttr))
            {
                _id = attributes[GetElementByIdCommand._idAttr];
            }
        }
        public override Result.ResultBase Execute()
        {
            Result.ResultBase rb = new Result.ResultBase();
            rb.Source = this;
            System.Windows.Forms.ContainerControl cc = IEManager.UIContainers[WindowIndex];
            if (cc != null)
            {
                // Invoke blocks until GetElementById has finished, so _element is already set when
                // the next line reads it.
                cc.Invoke(new IEManager.UIJob(GetElementById));  
                // _element may be null when nothing matched, yet the result still carries
                // SuccessfulMessage: success here means the lookup ran, not that it found
                // anything.
                rb.TreeNodes.Add(_element);
				rb.WindowIndex = this.WindowIndex;
                rb.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                rb.Result.Add(ActionName, FailedMessage);
            }
            return rb;

        }

        public void GetElementById()
        {
            // A null document or id returns without touching _element, which leaves whatever an
            // earlier run on this instance stored there.
            if (Document == null || _id == null)
                    return;
            // A non-null Tag limits the search to descendants of the matched element; the matched
            // element itself is never compared against the id.
            if (Tag != null)
            { 
                IHTMLElement element = DOMPathSearcher.SearchElement(this.Document, Tag, Type, INDEX);                
                this._element = GetChildElementById(element, _id);                
            }
            else
            {
                IHTMLDocument3 doc = Document as IHTMLDocument3;
                this._element = doc.getElementById(_id);
            }
        }

        /// <summary>
        /// The walk is depth-first and pre-order: each child is compared before its own descendants
        /// are searched. For example, if child A contains a descendant X with the id and a later
        /// sibling B also has it, X is returned, because A's whole subtree is searched before B is
        /// checked.
        /// </summary>
        public IHTMLElement GetChildElementById(IHTMLElement src, string id)
        {
            if (src == null)
            {
                return null;
            }
            IHTMLElementCollection children = src.children as IHTMLElementCollection;
            if (children.length == 0)
                return null;
            for (int i = 0; i < children.length; i++)
            {
                IHTMLElement element = children.item(i, 0) as IHTMLElement;
                // The comparison is case-sensitive, and a child whose id is null never matches.
                if (id.Equals(element.id))
                    return element;
                IHTMLElement result = GetChildElementById(element, id);
                if (result != null)
                {
                    return result;
                }
               
            }
            return null;

        }
    }
}
