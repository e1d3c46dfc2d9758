/*
 * Finds the next or previous element, across browser windows and their frame documents, whose
 * relevant attribute values match a regular expression. The search resumes from the position given
 * by WindowIndex, DocumentIndex and index. Execute calls GetAllElements, which locks
 * IEManager.UIContainers, walks windows forward or backward, and runs GetElementsFromWindow on
 * each window's UI thread through Invoke. Elements are numbered 0 for the root html element and
 * i+1 for item i of root.all. The first match comes back as a one-item list carrying its tree
 * path, window, document and number, and _index is rewritten as documents change.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetAllElementsCommand : CommandBase
    {

        #region Constants
        public const string ActionName = "GetAllElements";

        /// <summary>
        /// Attribute keys read by LoadFieldsFromDictionary; "index" is also the key GenerateResult
        /// writes into each result.
        /// </summary>
        const string _indexAttribute = "index";
        const string _searchingPatternAttribute = "searchingPattern";
        const string _searchingNextAttribute = "searchingNext";

        #endregion
        #region Members

        private static ILog _logger = LogManager.GetLogger(typeof(GetAllChildrenCommand));

        /// <summary>
        /// Element number where the search resumes: 0 is the root html element and n is item n-1 of
        /// root.all. GetElementsFromWindow overwrites it when it moves to another document or
        /// window.
        /// </summary>
        int _index;
        /// <summary>
        /// Pattern matched case-insensitively against attribute values. If it is null, the Regex
        /// constructor throws, and GetElementsFromWindow's catch turns that into an empty result
        /// for the window.
        /// </summary>
        string _searchingPattern;
        /// <summary>
        /// True searches forward from the current position; false searches backward.
        /// </summary>
        bool _isSearchingNext;
        #endregion

        #region Properties

        public override string Name
        {
            get { return ActionName; }
        }

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public bool IsSearchingNext
        {
            get { return _isSearchingNext; }
        }

        public string SearchingPattern
        {
            get { return _searchingPattern; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// GetAllElements returns an empty list rather than null when nothing matches, so IsSuccess
        /// is true even with no element found. Callers must check the list count.
        /// </summary>
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            List<Dictionary<string, string>> resultElements = GetAllElements();

            if (resultElements == null)
                return result;

            result.IsSuccess = true;
            result.ElementAttributes = resultElements;

            return result;
        }

        /// <summary>
        /// Missing keys leave the fields unchanged; int.Parse and bool.Parse throw on malformed
        /// text.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_indexAttribute))
            {
                _index = int.Parse(attributes[_indexAttribute]);
            }
            if (attributes.ContainsKey(_searchingPatternAttribute))
            {
                _searchingPattern = attributes[_searchingPatternAttribute];
            }
            if (attributes.ContainsKey(_searchingNextAttribute))
            {
                _isSearchingNext = bool.Parse(attributes[_searchingNextAttribute]);
            }
        }

        /// <summary>
        /// Holding the lock on UIContainers makes other code that locks the same list wait while
        /// window indexes are walked. The first window with a non-empty result wins; otherwise an
        /// empty list is returned.
        /// </summary>
        List<Dictionary<string, string>> GetAllElements()
        {
            lock (IEManager.UIContainers)
            {
                List<Dictionary<string, string>> resultElements = null;

                if (_isSearchingNext)
                {
                    // For example, WindowIndex 1 with three windows checks windows 1 and 2
                    // forward, while the backward loop below checks windows 1 and 0.
                    for (int i = WindowIndex; i < IEManager.UIContainers.Count; i++)
                    {
                        resultElements = GetElementsFromWindowInUIThread(i);

                        if (resultElements != null && resultElements.Count > 0)
                            return resultElements;
                    }
                }
                else
                {
                    for (int i = WindowIndex; i >= 0; i--)
                    {
                        resultElements = GetElementsFromWindowInUIThread(i);

                        if (resultElements != null && resultElements.Count > 0)
                            return resultElements;
                    }
                }

                return new List<Dictionary<string, string>>();
            }
        }

        List<Dictionary<string, string>> GetElementsFromWindowInUIThread(int windowIndex)
        {
            // Invoke runs GetElementsFromWindow on the thread that owns the window's control and
            // blocks until it returns. A returned object of another type becomes null through the
            // as cast.
            ContainerControl windowContainer = IEManager.UIContainers[windowIndex];

            List<Dictionary<string, string>> result = windowContainer.Invoke(new IEManager.ParametersUIJob2(GetElementsFromWindow), windowIndex) as List<Dictionary<string, string>>;

            return result;
        }

        List<Dictionary<string, string>> GetElementsFromWindow(int windowIndex)
        {

            // Stays empty when the window index is out of range, when nothing matches, or when an
            // exception is caught.
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();

            try
            {
                if (windowIndex >= 0 && windowIndex < IEManager.UIContainers.Count)
                {
                    WebBrowserClass browser = null;
                    // If browser is left null, browser.Document in GetDocumentsByBrowser throws
                    // and the catch below logs it.
                    BrowserUtil.TryGetBrowserAndHandle(windowIndex, out browser);

                    List<IHTMLDocument2> documents = GetDocumentsByBrowser(browser);

                    if (_isSearchingNext)
                    {
                        // In the starting window, the search resumes at DocumentIndex; any later
                        // window starts at document 0.
                        for (int documentIndex = windowIndex == WindowIndex ? DocumentIndex : 0; documentIndex < documents.Count; documentIndex++)
                        {
                            IHTMLDocument2 document = documents[documentIndex];

                            IHTMLElement root = document.body.parentElement;
                            IHTMLElementCollection collection = root.all as IHTMLElementCollection;
                            Dictionary<string, string> attrs = new Dictionary<string, string>();

                            // Any later document, or any other window, is searched from its start,
                            // which -1 signals.
                            if (documentIndex > DocumentIndex || windowIndex != WindowIndex)
                            {
                                _index = -1;
                            }

                            // From the start, the root (number 0) is checked first and then every
                            // item in order. For example, a match at item 4 is reported as index
                            // 5.
                            if (_index == -1)
                            {
                                bool isFound = false;
                                //first element in all collection is html tag instead of head tag.
                                MatchingElement(root, out attrs, out isFound);

                                if (isFound)
                                {
                                    GenerateResult(windowIndex, result, documentIndex, 0, root, attrs);

                                    return result;
                                }

                                //all elements start from index 1
                                for (int i = 0; i < collection.length; i++)
                                {
                                    IHTMLElement currentElement = collection.item(i, 0) as IHTMLElement;
                                    MatchingElement(currentElement, out attrs, out isFound);

                                    if (isFound)
                                    {
                                        GenerateResult(windowIndex, result, documentIndex, i + 1, currentElement, attrs);

                                        return result;
                                    }
                                }
                            }
                            else
                            {
                                //all elements start from index 1
                                for (int i = _index; i < collection.length; i++)
                                {
                                    // The loop starts at item _index, which is element number
                                    // _index+1, so the stored match is skipped. A stored index 5
                                    // (item 4) resumes at item 5 and would report 6.
                                    IHTMLElement currentElement = collection.item(i, 0) as IHTMLElement;
                                    bool isFound = false;
                                    MatchingElement(currentElement, out attrs, out isFound);

                                    if (isFound)
                                    {
                                        GenerateResult(windowIndex, result, documentIndex, i + 1, currentElement, attrs);

                                        return result;
                                    }
                                }
                            }


                        }

                    }
                    else
                    {

                        // In the starting window, the search resumes at DocumentIndex; other
                        // windows start from their last document.
                        for (int documentIndex = windowIndex == WindowIndex ? DocumentIndex : documents.Count - 1; documentIndex >= 0; documentIndex--)
                        {
                            IHTMLDocument2 document = documents[documentIndex];

                            IHTMLElement root = document.body.parentElement;
                            IHTMLElementCollection collection = root.all as IHTMLElementCollection;

                            bool isFound = false;

                            // Earlier documents and other windows start past the end. With length
                            // 10, _index becomes 11, the loop checks items 9 down to 0 (numbers 10
                            // to 1), and the root comes last.
                            if (documentIndex < DocumentIndex || windowIndex != WindowIndex)
                            {
                                _index = collection.length + 1;
                            }

                            // 0 means the root was the last match, and nothing precedes it in this
                            // document. The previous document then gets _index reset because its
                            // documentIndex is below DocumentIndex.
                            if (_index == 0)
                            {
                                //index==0, no need to search
                                continue;
                            }
                            // 1 means the last match was item 0, so only the root remains to
                            // check.
                            if (_index == 1)
                            {
                                Dictionary<string, string> attrs;

                                MatchingElement(root, out attrs, out isFound);

                                if (isFound)
                                {
                                    GenerateResult(windowIndex, result, documentIndex, 0, root, attrs);

                                    return result;
                                }
                            }
                            else
                            {
                                //all elements start from index 1
                                for (int i = _index - 1; i > 0; i--)
                                {
                                    Dictionary<string, string> attrs;
                                    // Element number i is item i-1. Starting the loop at _index-1
                                    // skips the current match, so a stored 6 checks item 4 first.
                                    IHTMLElement currentElement = collection.item(i - 1, 0) as IHTMLElement;
                                    MatchingElement(currentElement, out attrs, out isFound);

                                    if (isFound)
                                    {
                                        GenerateResult(windowIndex, result, documentIndex, i, currentElement, attrs);

                                        return result;
                                    }
                                }

                                //last step to check head tag
                                if (!isFound)
                                {
                                    Dictionary<string, string> attrs;
                                    //first element in all collection is html tag instead of head tag
                                    MatchingElement(root, out attrs, out isFound);

                                    if (isFound)
                                    {
                                        GenerateResult(windowIndex, result, documentIndex, 0, root, attrs);

                                        return result;
                                    }
                                }
                            }

                        }
                    }

                }

            }
            catch (Exception e)
            {
                // Any exception ends this window's search with an empty list, because every match
                // returns immediately after it is added. GetAllElements then moves to the next
                // window.
                _logger.Debug("Get element failed.", e);
            }

            return result;
        }

        /// <summary>
        /// isFound is true when any non-null attribute value contains a match anywhere in it. For
        /// example, the pattern "log" matches "Login" because the case is ignored and Match finds
        /// substrings. The attribute dictionary is returned whether or not a match is found.
        /// </summary>
        void MatchingElement(IHTMLElement element, out Dictionary<string, string> attributes, out bool isFound)
        {
            attributes = DOMPathNode.GetRelevantAttributes(element, null, false);
            isFound = false;
            foreach (string val in attributes.Values)
            {
                Regex regex = new Regex(_searchingPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (val != null)
                {
                    Match match = regex.Match(val);
                    if (match.Success)
                    {
                        isFound = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the element's tree path with underscores, so [0, 2, 5] becomes "0_2_5", the format
        /// TreePathCommand parses back. It then adds the window, document and element number.
        /// Dictionary.Add throws if GetRelevantAttributes already supplied one of these keys.
        /// </summary>
        static void GenerateResult(int windowIndex, List<Dictionary<string, string>> resultElements, int docIndex, int i, IHTMLElement element, Dictionary<string, string> attributes)
        {

            List<int> path = DOMPathSearcher.GetElementTreePath(element);

            string treePath = "";
            foreach (int index in path)
            {
                if (string.IsNullOrEmpty(treePath))
                {
                    treePath = index.ToString();
                }
                else
                {
                    treePath += "_" + index.ToString();
                }
            }

            attributes.Add("TreePath", treePath);
            attributes.Add(AttrWindowIndex, windowIndex.ToString());
            attributes.Add(AttrDocumentIndex, docIndex.ToString());
            attributes.Add("index", i.ToString());

            resultElements.Add(attributes);
        }

        /// <summary>
        /// The top document comes first and frame documents follow, so document index 0 is the
        /// top-level page.
        /// </summary>
        protected static List<IHTMLDocument2> GetDocumentsByBrowser(WebBrowserClass browser)
        {
            //Get all documents
            IHTMLDocument2 document = browser.Document as IHTMLDocument2;
            List<IHTMLDocument2> frameDocuments = FrameUtil.GetAllFrameDocuments(document);
            List<IHTMLDocument2> documents = new List<IHTMLDocument2>();
            documents.Add(document);
            documents.AddRange(frameDocuments);

            return documents;
        }

        //function to append children to a tree
        void AppendChildren(IHTMLElement parentElement, List<Dictionary<string, string>> result, string treePath, int windowIndex, int documentIndex)
        {
            // A null child ends that branch of the recursive walk.
            if (parentElement == null)
            {
                return;
            }
            IHTMLElementCollection childElements = parentElement.children as IHTMLElementCollection;

            if (childElements != null && childElements.length > 0)
            {

                // An element with children records only its relevant attributes. Only childless
                // elements also get window, document and tree path keys.
                Dictionary<string, string> attributes = DOMPathNode.GetRelevantAttributes(parentElement, null, false);
                result.Add(attributes);

                for (int i = 0; i < childElements.length; i++)
                {
                    IHTMLElement childElement = childElements.item(i, 0) as IHTMLElement;

                    // The child position is appended to the path, so parent "0_3" with its third
                    // child gives "0_3_2".
                    AppendChildren(childElement, result, treePath + "_" + i, windowIndex, documentIndex);
                }
            }
            else
            {
                Dictionary<string, string> attributes = DOMPathNode.GetRelevantAttributes(parentElement, null, false);
                attributes.Add(AttrWindowIndex, windowIndex.ToString());
                attributes.Add(AttrDocumentIndex, documentIndex.ToString());
                attributes.Add("TreePath", treePath);
                result.Add(attributes);
            }
        }

        #endregion
    }
}
