/*
 * Lists the direct children of one DOM node so a caller can walk the page tree one level at a
 * time. With UniqueId 0 it returns a single entry for the html root element. Otherwise it resolves
 * the node from TreePath and UniqueId and returns one entry per child. Each entry holds the
 * element's unique number from HTMLUtil.GetUniqueNumber, its child count, tag name, id and class.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetDomChildrenCommand : TreePathCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetDomChildrenCommand));

        public const string ActionName = "GetDomChildren";
        // #"DOM_CHILDREN_COUNT" children count attribute name
        // #"TAG_NAME" tagName attribute name

        public const string DOM_CHILDREN_COUNT = "DOM_CHILDREN_COUNT";
        public const string TAG_NAME = "TAG_NAME";
        /// <summary>
        /// This key holds the element's className in each returned dictionary.
        /// </summary>
        public const string DOM_ATTRIBUTE_CLASS = "DOM_ATTRIBUTE_CLASS";

        public override string Name
        {
            get { return ActionName; }
        }

        ResultBase _result;

        public override ResultBase Execute()
        {
         
            _result = new ResultBase();
            _result.Source = this;
            _result.IsSuccess = false;

            try
            {               
                // The html element is reached as the parent of body. A document without a body
                // therefore throws here, and the catch below reports failure.
                if (UniqueId == 0) //root is html element, root tag path is always "html"
                {
                    IHTMLElement rootElement = Document.body.parentElement; //html

                    long uniqueId = HTMLUtil.GetUniqueNumber(rootElement);
                    Dictionary<string, string> rootHtmlAttributes = new Dictionary<string, string>();
                    rootHtmlAttributes.Add(OS_WEBDOM_ELEMENT_UNIQUE_ID, uniqueId.ToString());
                    rootHtmlAttributes.Add(DOM_CHILDREN_COUNT, (rootElement.children as IHTMLElementCollection).length.ToString());
                    rootHtmlAttributes.Add(TAG_NAME, rootElement.tagName);
                    rootHtmlAttributes.Add(DOM_ATTRIBUTE_ID, rootElement.id);
                    rootHtmlAttributes.Add(DOM_ATTRIBUTE_CLASS, rootElement.className);

                  
                    // The root case puts exactly one dictionary into ElementAttributes.
                    _result.ElementAttributes.Add(rootHtmlAttributes);
                    _result.IsSuccess = true;
                   
                }
                else
                {
                    IHTMLElement element = DOMPathSearcher.SearchElementByDomTreePath(Document, TreePath, UniqueId);
                    if (element != null)
                    {
                        IHTMLElementCollection childrenCollection = element.children as IHTMLElementCollection;
                        // A node with no children leaves IsSuccess false, the same as a node that
                        // could not be found.
                        if (childrenCollection.length > 0)
                        {
                            _result.IsSuccess = true;

                            // Each child gets a new dictionary, so no key is added twice. Entries
                            // follow the order of the children collection.
                            foreach (IHTMLElement child in childrenCollection)
                            {
                                string usefulTagName = child.tagName;
                                Dictionary<string, string> attributes = new Dictionary<string, string>();
                                attributes.Add(OS_WEBDOM_ELEMENT_UNIQUE_ID, HTMLUtil.GetUniqueNumber(child).ToString());
                                attributes.Add(DOM_CHILDREN_COUNT, (child.children as IHTMLElementCollection).length.ToString());
                                attributes.Add(TAG_NAME, child.tagName);
                                attributes.Add(DOM_ATTRIBUTE_ID, child.id);
                                attributes.Add(DOM_ATTRIBUTE_CLASS, child.className);
                                _result.ElementAttributes.Add(attributes);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug(e);
                _result.IsSuccess = false;
            } 
            return _result;
        }

    }
}
