/*
 * Moves to the next or previous custom component whose attribute values match SearchingPattern,
 * across windows and their documents. Execute walks the windows forward from WindowIndex when
 * IsSearchingNext is set, and backward otherwise. It calls GetAllADFComponents on each window's UI
 * thread, which walks that window's documents and stops at the first one with a hit.
 * SearchingElement asks page JavaScript for the component list and scans it from the position
 * after or before Index. MatchingComponents fetches one component's attribute values and tests
 * them against the pattern.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using mshtml;
using System.Windows.Forms;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetAllCustomElementsCommand : GetAllElementsCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetCustomElementsCommand));
        public const string ActionName = "GetAllCustomElements";
        private const string _javaScriptError = "JavaScript Runtime Error";
        private string _identificationName;

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            List<Dictionary<string, string>> allComponents;
            try
            {
                allComponents = new List<Dictionary<string, string>>();
                // Each window adds at most one match, so ElementAttributes can hold several
                // entries, one per window in search order. A window that fails is logged and
                // skipped.
                if (IsSearchingNext)
                {
                    // Forward search covers WindowIndex up to the last window. For example,
                    // WindowIndex 1 with three windows searches windows 1 and 2.
                    for (int i = WindowIndex; i < IEManager.UIContainers.Count; i++)
                    {
                        if (IEManager.UIContainers[i] != null)
                        {
                            try
                            {
                                List<Dictionary<string, string>> r = IEManager.UIContainers[i].Invoke(new IEManager.ParametersUIJob2(GetAllADFComponents),
                                    new object[] { i }) as List<Dictionary<string, string>>;
                                allComponents.AddRange(r);
                            }
                            catch (Exception e)
                            {
                                _logger.Debug("Execute JavaScript Function to get All component failed.", e);
                            }

                        }
                    }
                }
                else
                {
                    // Backward search goes from WindowIndex down to 0. For example, WindowIndex 2
                    // searches windows 2, 1 and 0.
                    for (int i = WindowIndex; i >= 0; i--)
                    {
                        if (IEManager.UIContainers[i] != null)
                        {
                            try
                            {
                                List<Dictionary<string, string>> r = IEManager.UIContainers[i].Invoke(new IEManager.ParametersUIJob2(GetAllADFComponents),
                                    new object[] { i }) as List<Dictionary<string, string>>;
                                allComponents.AddRange(r);
                            }
                            catch (Exception e)
                            {
                                _logger.Debug("Execute JavaScript Function to get All component failed.", e);
                            }
                        }
                    }

                }

                result.IsSuccess = true;
                result.ElementAttributes = allComponents;
            }
            catch (Exception)
            {
                result.IsSuccess = false;
                result.Result.Add(ActionName, _javaScriptError);
                return result;
            }
            return result;
        }

        private List<Dictionary<string, string>> GetAllADFComponents(int windowIndex)
        {
           List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            try
            {
                WebBrowserClass webBrowser = null;
                BrowserUtil.TryGetBrowserAndHandle(windowIndex, out webBrowser);
                List<IHTMLDocument2> allDocuments = GetDocumentsByBrowser(webBrowser);
                if (IsSearchingNext)
                {
                    // Only the window where the search started resumes at DocumentIndex. Later
                    // windows start at their first document. The loop ends at the first document
                    // that yields a match.
                    for (int i = (windowIndex == WindowIndex ? DocumentIndex : 0); i < allDocuments.Count; i++)
                    {
                        Dictionary<string, string> temp = SearchingElement(allDocuments, i, windowIndex);
                        if (temp != null)
                        {
                            result.Add(temp);
                            break;
                        }
                    }
                }
                else
                {
                    // In the starting window the search resumes at DocumentIndex, and earlier
                    // windows start at their last document. For example, three documents give
                    // indexes 2, 1 and 0.
                    for (int i = (windowIndex == WindowIndex ? DocumentIndex : allDocuments.Count - 1); i >= 0; i--)
                    {
                        Dictionary<string, string> temp = SearchingElement(allDocuments, i, windowIndex);
                        if (temp != null)
                        {
                            result.Add(temp);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Search element in window failed.", ex);
            }
            return result;
        }

        private Dictionary<string, string> SearchingElement(List<IHTMLDocument2> allDocuments, int documentIndex, int windowIndex)
        {
            List<IHTMLElement> allComponents = new List<IHTMLElement>();
            // Nothing is passed to the page function; the empty list only produces an empty
            // argument array.
            List<string> parameters = new List<string>();
            string[] args = parameters.ToArray();
            IHTMLDocument2 document = allDocuments[documentIndex];

            // The returned value is handled either as an array of components, which is converted
            // and stripped of nulls, or as a single element.
            object result = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(document, "GetAllADFComponentByName", args);

            if (result != null)
            {
                object[] resultForArray;
                if (ArrayUtil.IsArray(result))
                {
                    resultForArray = ArrayUtil.GetObjectArrayFromCOMObjectArray(result);

                    foreach (object component in resultForArray)
                    {
                        if (component != null)
                        {
                            _logger.Debug("component:" + (component as IHTMLElement).tagName);
                            allComponents.Add(component as IHTMLElement);
                        }
                    }
                }
                else
                {
                    if (result != null)
                        allComponents.Add(result as IHTMLElement);
                }

                if (IsSearchingNext)
                {
                    // Index is the position of the last hit within the starting document. In any
                    // later document or window it is reset to -1, so the scan starts at position
                    // 0. Index is a command property, so the reset also holds for the remaining
                    // documents of this Execute.
                    if (documentIndex > DocumentIndex || windowIndex > WindowIndex) //new document need start from beginning.
                    {
                        Index = -1;
                    }
                    // The forward scan starts just after Index. For example, Index 2 with five
                    // components checks positions 3 and 4 and returns the first one with a
                    // non-empty id that matches.
                    if (Index < allComponents.Count - 1)
                    {
                        for (int i = Index + 1; i < allComponents.Count; i++)
                        {
                            IHTMLElement currentElement = allComponents[i];
                            // Components without an id are skipped, because the attribute lookup
                            // in MatchingComponents is keyed by id.
                            string id = currentElement.id;
                            if (!string.IsNullOrEmpty(id))
                            {
                                Dictionary<string, string> attributrs = MatchingComponents(document, id, documentIndex, windowIndex, i);
                                if (attributrs != null)
                                    return attributrs;
                            }
                        }
                    }
                    else
                    {
                        // When Index is at or past the last position, only the last component is
                        // tested. For example, Index 4 with five components checks position 4
                        // again.
                        if (allComponents.Count > 0)
                        {
                            IHTMLElement lastElement = allComponents[allComponents.Count - 1];
                            string id = lastElement.id;
                            if (!string.IsNullOrEmpty(id))
                            {
                                Dictionary<string, string> attributrs = MatchingComponents(document, id, documentIndex, windowIndex, allComponents.Count - 1);
                                if (attributrs != null)
                                    return attributrs;
                            }
                        }
                    }
                }
                else
                {
                    // In an earlier document or window, Index is set to the component count so the
                    // scan below starts at the last component.
                    if (documentIndex < DocumentIndex || windowIndex < WindowIndex) //new document need start from beginning.
                    {
                        Index = allComponents.Count;
                    }
                    // The backward scan starts just before Index; for example, Index 3 checks
                    // positions 2, 1 and 0. With Index 0 or less, only the first component is
                    // tested.
                    if (Index > 0)
                    {
                        for (int i = Index - 1; i >= 0; i--)
                        {
                            IHTMLElement currentElement = allComponents[i];
                            string id = currentElement.id;
                            if (!string.IsNullOrEmpty(id))
                            {
                                Dictionary<string, string> attributrs = MatchingComponents(document, id, documentIndex, windowIndex, i);
                                if (attributrs != null)
                                    return attributrs;
                            }
                        }
                    }
                    else
                    {
                        if (allComponents.Count > 0)
                        {
                            IHTMLElement firstElement = allComponents[0];
                            string id = firstElement.id;
                            if (!string.IsNullOrEmpty(id))
                            {
                                Dictionary<string, string> attributrs = MatchingComponents(document, id, documentIndex, windowIndex, 0);
                                if (attributrs != null)
                                    return attributrs;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the id to a page function and tests each returned value against SearchingPattern,
        /// ignoring case, with ^ and $ applying per line. On the first match it returns the id, the
        /// component's position, the window index and the document index. A result that is not an
        /// array, or one with no match, gives null.
        /// </summary>
        private Dictionary<string, string> MatchingComponents(IHTMLDocument2 doc, string id, int docIndex, int winIndex, int index)
        {
            Dictionary<string, string> attributs = new Dictionary<string, string>();
            string[] args = new string[] { id };
            object results = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(doc, "GetAttributeFromComponent", args);
            if (ArrayUtil.IsArray(results))
            {
                object[] resultForArray = ArrayUtil.GetObjectArrayFromCOMObjectArray(results);
                bool ret = false;
                foreach (object value in resultForArray)
                {
                    Regex regex = new Regex(SearchingPattern,
                  RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    if (value != null)
                    {
                        // Match finds the pattern anywhere in the value's text unless the pattern
                        // itself is anchored. Null values are skipped.
                        Match matchId = regex.Match(value.ToString());
                        if (matchId.Success)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
                if (ret)
                {
                    attributs.Add("id", id);
                    // index is the component's position in the list built by SearchingElement.
                    attributs.Add(DOM_ATTRIBUTE_INDEX, index.ToString());
                    attributs.Add(AttrWindowIndex, winIndex.ToString());
                    attributs.Add(AttrDocumentIndex, docIndex.ToString());
                    return attributs;
                }
            }
            return null;
        }
 

    }    
}
