/*
 * Extends the children query so that, when no parent is given, documents or elements are gathered
 * from every open browser window instead of one. GetDocuments and GetElements pick the scope from
 * _parentType: none means all windows, "window" means only the window at _parentId, and other
 * types fall back to the base lookup for elements or yield an empty list for documents. Work for
 * each window is run on that window's UI container through Invoke. For elements, each top document
 * and its frame documents are walked in turn, and the document index reaches the inherited
 * GetDocumentChildren through the _parentId field.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetAllChildrenCommand : GetChildrenCommand
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetAllChildrenCommand));
        public const string ActionName = "GetAllChildren";

        public override string Name
        {
            get { return ActionName; }
        }

        protected override List<Dictionary<string, string>> GetDocuments()
        {
            var documents = new List<Dictionary<string, string>>();
            // With no parent type, the result covers the documents of every window, in
            // UIContainers order.
            if (_parentType == null)
            {
                documents = GetAllDocuments();                
            }
            else
            {
                // Enum.Parse throws on a name that is not a NodeType member, so an unknown parent
                // type reaches the caller as an exception.
                DOMPathNode.NodeType parentType = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), _parentType);
                
                switch (parentType)
                {
                    case DOMPathNode.NodeType.window:
                        documents = GetDocumentsInUIThread(_parentId);
                        break;
                    // An element parent contributes no documents, so the empty list created above
                    // is returned.
                    case DOMPathNode.NodeType.element:
                        break;
                    default:
                        break;
                }

            }
            return documents;
        }

        protected override List<Dictionary<string, string>> GetElements()
        {
            List<Dictionary<string, string>> elements = new List<Dictionary<string, string>>();
            if (_parentType == null)
            {
                elements = GetAllElements();
            }
            else
            {
                DOMPathNode.NodeType parentType = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), _parentType);
                
                switch (parentType)
                {
                    case DOMPathNode.NodeType.window:
                        elements = GetElementsFromWindowInUIThread(_parentId);
                        break;
                    default:
                        // Element and other parent types use the single-parent lookup of the base
                        // command.
                        elements = base.GetElements();
                        break;
                }
            }
            return elements;
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_attrParentType))
            {
                _parentType = attributes[_attrParentType].ToString();
            }

            if (attributes.ContainsKey(_attrParentID))
            {
                // int.Parse throws if the parent ID is not a whole number, so a malformed value
                // stops the load here.
                _parentId = int.Parse(attributes[_attrParentID].ToString());
            }
            if (attributes.ContainsKey("tag"))
            {
                _tag = attributes["tag"].ToString();
            }
            if (attributes.ContainsKey("type"))
            {
                _type = attributes["type"].ToString();
            }
            if (attributes.ContainsKey(_attrParentTag))
            {
                _parentTag = attributes[_attrParentTag].ToString();
            }
        }

        private List<Dictionary<string, string>> GetAllDocuments()
        {
            List<Dictionary<string, string>> documents;
            // The lock on UIContainers is held for the whole loop, so other code locking the same
            // collection waits until every window has been visited.
            lock (Core.IEManager.UIContainers)
            {
                documents = new List<Dictionary<string, string>>();
                for (int i = 0; i < Core.IEManager.UIContainers.Count; i++)
                {
                    // Window i's documents are appended in turn: window 0's come first, then
                    // window 1's, and so on.
                    var windowDocuments = GetDocumentsInUIThread(i);                    
                    documents.AddRange(windowDocuments);
                }

                return documents;
            }
        }

        private List<Dictionary<string, string>> GetAllElements()
        {
            List<Dictionary<string, string>> elements;
            lock (Core.IEManager.UIContainers)
            {
                elements = new List<Dictionary<string, string>>();
                for (int i = 0; i < Core.IEManager.UIContainers.Count; i++)
                {
                    var windowElements = GetElementsFromWindowInUIThread(i);
                    elements.AddRange(windowElements);
                }
                return elements;
            }
        }

        private List<Dictionary<string, string>> GetElementsFromWindowInUIThread(int windowIndex)
        {
            var ui = Core.IEManager.UIContainers[windowIndex];
            // Runs GetElementsFromWindow on the UI thread that owns the window; the as cast yields
            // null if the job returns anything other than the expected list.
            var rs = ui.Invoke(new Core.IEManager.ParametersUIJob2(GetElementsFromWindow), windowIndex) as List<Dictionary<string, string>>;
            return rs;
        }

        private List<Dictionary<string, string>> GetElementsFromWindow(int windowIndex)
        {
            var elements = new List<Dictionary<string, string>>();
            try
            {
                // An out-of-range index returns an empty list rather than throwing.
                if (windowIndex >= 0 && windowIndex < Core.IEManager.UIContainers.Count)
                {
                    WindowIndex = windowIndex;
                    SHDocVw.WebBrowserClass webBrowser = null;
                    Util.BrowserUtil.TryGetBrowserAndHandle(windowIndex, out webBrowser);
                    mshtml.IHTMLDocument2 topDocument = webBrowser.Document as mshtml.IHTMLDocument2;
                    List<mshtml.IHTMLDocument2> frameDocuments = Util.FrameUtil.GetAllFrameDocuments(topDocument);
                    List<mshtml.IHTMLDocument2> documents = new List<mshtml.IHTMLDocument2>();
                    // The top document is index 0 and frames follow in the order
                    // GetAllFrameDocuments returns them; a page with two frames is walked as
                    // indices 0, 1 and 2.
                    documents.Add(topDocument);
                    documents.AddRange(frameDocuments);                    
                    for (int i = 0; i < documents.Count; i++)
                    {
                        // GetDocumentChildren takes no arguments, so the document index is handed
                        // over through _parentId; after the loop the field holds the last index.
                        _parentId = i;
                        List<Dictionary<string, string>> elementsFromDocument = GetDocumentChildren();
                        if (elementsFromDocument != null)
                            elements.AddRange(elementsFromDocument);
                        else
                            _logger.Debug("GetElementsFromWindow:_parentId:" + _parentId.ToString() + " elementsFromDocument==null");
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Any failure is logged, and the elements gathered before it are still returned.
                _logger.Debug("GetElementsFromWindow", exc);
            }
            return elements;
        }
    }
}
