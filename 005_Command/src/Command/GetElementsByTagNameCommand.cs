/*
 * Returns every element with a given tag name, taken either from the whole document or from below
 * an element located by Tag, Type and INDEX. The target tag comes from the "targetTag" key; the
 * inherited Tag only selects the scope. Execute runs GetElementByTagName on the window's UI
 * container, then copies the collection stored in _elements into the result's tree nodes. The
 * success message is reported whenever the container exists, even if nothing matched.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetElementsByTagNameCommand : DOMCommand
    {

        private string _tag;
        private string _targetTag;
        private const string _targetTagAttrName = "targetTag";


        private IHTMLElementCollection _elements;

	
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

            if (attributes.ContainsKey(_targetTagAttrName))
            {
                _targetTag = attributes[_targetTagAttrName];
            }
        }
        public override Result.ResultBase Execute()
        {
            Result.ResultBase rb = new Result.ResultBase();
            rb.Source = this;
            // WindowIndex is copied into the result before anything else, so a failed result
            // carries it too.
            rb.WindowIndex = WindowIndex;
            System.Windows.Forms.ContainerControl cc = IEManager.UIContainers[WindowIndex];
            if (cc != null)
            {
                cc.Invoke(new IEManager.UIJob(GetElementByTagName));
                if (_elements != null)
                {
                    foreach (IHTMLElement element in _elements)
                    {
                        rb.TreeNodes.Add(element);
                    }
                }
                rb.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                rb.Result.Add(ActionName, FailedMessage);
            }
            return rb;
        }
       

        public const string ActionName = "GetElementsByTagName";
        public void GetElementByTagName()
        {
            // A missing target tag or document returns early and leaves _elements as an earlier
            // run left it.
            if (Document == null || _targetTag == null)
                return;
            if (Tag != null)
            {
                IHTMLElement element = DOMPathSearcher.SearchElement(this.Document, Tag, Type, INDEX);
                IHTMLElement2 element2 = element as IHTMLElement2;
                // If the search finds no scoping element, the cast yields null and _elements
                // becomes null, which gives a result with no tree nodes but the success message.
                this._elements = element2 != null ? element2.getElementsByTagName(_targetTag) : null;
            }
            else
            {
                IHTMLDocument3 doc = (Document as IHTMLDocument3);
                // Without a Tag, the whole document is searched through IHTMLDocument3.
                this._elements = doc.getElementsByTagName(_targetTag);
            }

        }
    }


}
