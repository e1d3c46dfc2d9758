/*
 * Finds HTML elements in an MSHTML document and describes where each one sits, so that the rest of
 * the toolbar can locate it again. An element can be addressed in three ways: by tag (and input
 * type) plus its position among the matches, by a chain of child positions starting at the html
 * root, or by the number HTMLUtil.GetUniqueNumber gives it. The index and path builders produce
 * the values that the search methods later take back in. SearchElementInUIThread and
 * FindCustomObject run their work on the thread of a window's container from
 * IEManager.UIContainers. The custom-object lookups walk up the ancestors and call JavaScript
 * functions in the page, and COM items read during a scan are handed to
 * ComUtil.SafeReleaseComObject.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.JScript;

using mshtml;
using SHDocVw;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using static Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.Identifications;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DomPath
{
    /// <summary>
    /// Only static helpers; the class keeps no state except the logger.
    /// </summary>
    public sealed class DOMPathSearcher 
    {
        /// <summary>
        /// Runs SearchElement on the thread that owns the container at windowIndex, passing
        /// document, tag, type and index through Invoke and casting the result back to
        /// IHTMLElement. Any exception, including one from an out-of-range windowIndex, is logged
        /// at debug level and the method returns null.
        /// </summary>
        public static IHTMLElement SearchElementInUIThread(int windowIndex,IHTMLDocument2 document2,
            String tag, String type,
            int index)
        {
            try
            {
                // InvokeRequired is true when the caller is not on the container's thread, so the
                // search is marshalled there and this call blocks until it finishes.
                if (IEManager.UIContainers[windowIndex].InvokeRequired)
                {
                    return IEManager.UIContainers[windowIndex].Invoke(
                            new IEManager.ParametersUIJob9(SearchElement),
                            document2, tag, type, index) as IHTMLElement;
                }
                // Already on the owning thread, so the search runs directly.
                return SearchElement(document2, tag, type, index);
            }
            catch (Exception ee)
            {
                _logger.Debug("SearchElementInUIThread", ee);
            }
            return null;
        }



        /// <summary>
        /// Returns the element at zero-based position index among the document's elements with this
        /// tag; for "input" only inputs whose type equals type are counted. Example: tag "input",
        /// type "text", index 1, inputs [text, checkbox, text]: the checkbox is skipped, the first
        /// text gets 0, the third element gets 1 and is returned. Returns null for a null document
        /// or when fewer elements match.
        /// </summary>
        public static IHTMLElement  SearchElement(IHTMLDocument2 document2,
            String tag,String type,
            int index)
        {
            if (document2 == null) return null;
            IHTMLDocument3 doc = (IHTMLDocument3)document2;
            IHTMLElementCollection els = doc.getElementsByTagName(tag); 
            IHTMLElement foundElment = null;
            if (els != null)
            {
                int i = 0;
                for (int pos = 0; pos < els.length;pos++ )
                {
                    IHTMLElement el = els.item(pos, 0) as IHTMLElement;
                    // The type filter applies only when the tag is "input" (compared
                    // case-insensitively) and the item is an input; for other tags every element
                    // counts. The type comparison itself is case-sensitive.
                    if (el is IHTMLInputElement && tag.ToLower().Equals("input"))
                    {
                        IHTMLInputElement eleInput = (IHTMLInputElement)el;
                        if (!eleInput.type.Equals(type))
                        {
                            ComUtil.SafeReleaseComObject(eleInput);
                            continue;
                        }
                    }
                    // i counts only elements that passed the filter; the post-increment compares
                    // its value before it is raised.
                    if (i++ == index)
                    {
                        // The collection is released before returning, while the found element is
                        // handed to the caller unreleased.
                        ComUtil.SafeReleaseComObject(els);
                        return el;
                    }
                    ComUtil.SafeReleaseComObject(el);
                }
            }

            ComUtil.SafeReleaseComObject(els);

            // foundElment stays null here, so reaching this line means no element reached the
            // requested position.
            return foundElment;
        }


        /// <summary>
        /// From the current HTML Element move up to the parent object to build the tree, 
        /// save the array of index, and return the entire tree path.
        /// </summary>
        /// <returns></returns>
        public static List<int> GetElementTreePath(IHTMLElement element)
        {
            // Builds the path root-first: each step puts the element's position in its parent at
            // the front and moves up until parentElement is null. Example: html (0) > body as
            // second child (1) > div as third child of body (2) gives [0, 1, 2].
            List<int> paths = new List<int>();
            do
            {
                paths.Insert(0, GetElementIndexInParent(element));
                element = element.parentElement;

            } while (element != null);

            return paths;
        }


        /// <summary>
        /// Get the element tree path string for the input HTMLElement
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetElementTreePathString(IHTMLElement element)
        {
            // Joins the positions with underscores. Example: [0, 1, 2] builds "_0_1_2", and
            // Substring(1) drops the leading underscore to give "0_1_2".
            List<int> positionPath = GetElementTreePath(element);

            string sPath = "";
            foreach (int p in positionPath)
            {
                sPath = sPath + "_" + p;
            }

            return sPath.Substring(1);
        }

        /// <summary>
        /// Get the element index in its parent element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static int GetElementIndexInParent(IHTMLElement element)
        {
            // Returns -1 for a null element, 0 for the html element or an element without a
            // parent, and otherwise the number of element siblings that come before it.
            if (element == null) return -1;
            if ("html".Equals(element.tagName, StringComparison.OrdinalIgnoreCase))
            {
                //HTML element is always 0
                return 0;
            }
            int pos = 0;

            IHTMLElement parent = element.parentElement;
            if (parent == null) return 0;

            // Siblings are matched by HTMLUtil.GetUniqueNumber, not by reference. If no child
            // matches, pos ends up equal to the number of children.
            foreach (IHTMLElement childElement in (parent.children as IHTMLElementCollection))
            {
                if (HTMLUtil.GetUniqueNumber(element) == HTMLUtil.GetUniqueNumber(childElement))
                {
                    break;
                }
                pos++;
            }
            return pos;
        }

        /// <summary>
        /// Searches the ElementTreePath and returns the matched HTML Element
        /// </summary>
        /// <param name="positionPath"></param>
        /// <returns></returns>
        public static IHTMLElement SearchElementByDomTreePath(IHTMLDocument2 document2, List<int> positionPath, long OSWebDomElementId)
        {
            // Returns null when any input is missing, when the path is empty or when the id is 0;
            // a path is accepted only together with a non-zero id to confirm it against.
            if (document2 == null || OSWebDomElementId == 0 || positionPath == null || positionPath.Count == 0) return null;
            // The walk starts at the html element, reached as the parent of body. Path entry 0 is
            // the html element's own position, so the loop begins at entry 1.
            IHTMLElement targetElement = document2.body.parentElement;

            //Ignore the first element which is HTML element
            for (int pos = 1; pos < positionPath.Count; pos++)
            {
                // search the element
                IHTMLElementCollection elements = targetElement.children as IHTMLElementCollection;
                IHTMLElement matchedElement = null;
                try
                {
                    // Picks the child at the stored position. Both an exception and a null result
                    // end the walk with null, for example when the page now has fewer children at
                    // that level.
                    matchedElement = elements.item(positionPath[pos], 0) as IHTMLElement;
                }
                catch (Exception)
                {
                    matchedElement = null;
                }
                if (matchedElement == null)
                {
                    return null;
                }
                else
                {
                    targetElement = matchedElement;
                }
            }
            // The element the path leads to is returned only if its unique number still equals the
            // stored id. A path that now lands on a different element therefore gives null rather
            // than a wrong match.
            if (HTMLUtil.GetUniqueNumber(targetElement) == OSWebDomElementId)
            {
                return targetElement;
            }
            return null;
        }



        /// <summary>
        /// Searches the Element by using the input OSWebDomElementId
        /// </summary>
        /// <param name="positionPath"></param>
        /// <returns></returns>
        public static IHTMLElement SearchElementByWebDomId(IHTMLDocument2 document2, String tag, long OSWebDomElementId)
        {
            // Scans every element with the tag and returns the first whose unique number equals
            // OSWebDomElementId. Returns null when the document is null, the id is 0 or nothing
            // matches.
            if (document2 == null || OSWebDomElementId == 0) return null;
            IHTMLDocument3 doc = (IHTMLDocument3)document2;
            IHTMLElementCollection els = doc.getElementsByTagName(tag);
            IHTMLElement foundElment = null;
            if (els != null)
            {
                int i = 0;
                for (int pos = 0; pos < els.length; pos++)
                {
                    IHTMLElement el = els.item(pos, 0) as IHTMLElement;
                    long eId = HTMLUtil.GetUniqueNumber(el);
                    if (eId == OSWebDomElementId)
                    {
                        return el;
                    }
                }
            }

            return foundElment;
        }

        /// <summary>
        /// Get elements with dom tree path.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="doc3"></param>
        /// <returns>elements</returns>
        public static List<IHTMLElement> GetElementsByPath(DOMPathNode path, IHTMLDocument3 doc3)
        {
            // Returns an empty list when the document or node is null, when the node has no "tag"
            // attribute, or when its Type is not element.
            List<IHTMLElement> elements = new List<IHTMLElement>();
            if (doc3 == null || path == null || !path.Attributes.ContainsKey("tag")) return elements;
            if (path.Type == DOMPathNode.NodeType.element)
            {
                String tag = path.Attributes["tag"];
                bool isInput = false;
                String type = null;
                // The input type filter is used only for "input" tags that carry a non-empty
                // "type" attribute; otherwise every element with the tag is returned.
                if(tag != null && "input".Equals(tag.ToLower())) {
                    isInput = true;
                    if (path.Attributes.ContainsKey("type")) type = path.Attributes["type"];
                }
                IHTMLElementCollection elementsWithTag = doc3.getElementsByTagName(tag);
                for (int j = 0; j < elementsWithTag.length; j++)
                {
                    IHTMLElement tmpElement = elementsWithTag.item(j, 0) as IHTMLElement;
                    if (isInput && type != null && !"".Equals(type))
                    {
                        IHTMLInputElement input = (IHTMLInputElement)tmpElement;
                        // Only the stored type is lowercased before the case-sensitive comparison
                        // with the element's reported type.
                        if (!type.ToLower().Equals(input.type))
                        {
                            ComUtil.SafeReleaseComObject(tmpElement);
                            continue;
                        }
                    }
                    // Elements added to the list are not released here; the caller receives them.
                    elements.Add(tmpElement);
                }
                ComUtil.SafeReleaseComObject(elementsWithTag);
            }
            return elements;
        }
        
        /// <summary>
        /// Find the parent table of current element.
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        public static IHTMLElement FindParentTable(IHTMLElement current)
        {
            // The element passed in is tested first, so a table returns itself. Returns null when
            // no ancestor is a table.
            while (current != null && !(current is IHTMLTable))
            {
                current = current.parentElement;
            }
            return current;
        }

        /// <summary>
        /// Find root element of input element
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        public static List<IHTMLElement> FindRootElement(IHTMLElement current)
        {
            // Returns the chain from the given element up to the root, element first. This is the
            // reverse order of GetElementTreePath.
            List<IHTMLElement> lstElement = new List<IHTMLElement>();
            lstElement.Add(current);
            while (current.parentElement != null)
            {
                current = current.parentElement;
                lstElement.Add(current);
            }

            return lstElement;
        }


        /// <summary>
        /// Returns the position of the BrowserActionCollector that has a DOMActionCollector whose
        /// Document FrameUtil.IsDocumentEqual says equals this document. The value is used as an
        /// index into IEManager.UIContainers.
        /// </summary>
        public static int GetWinDocIndexesByDocument(IHTMLDocument2 document)
        {
            int windowIndex = 0;
            int documentIndex = 0;
            foreach (BrowserActionCollector c in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
            {
                foreach (DOMActionCollector dc in c.DOMActionCollectors)
                {
                    try
                    {
                        if (FrameUtil.IsDocumentEqual(document, dc.Document))
                        {
                            return windowIndex;
                        }
                    }
                    catch (Exception e)
                    {
                        // A comparison that throws is logged and skipped, so the scan goes on with
                        // the next collector.
                        _logger.Debug("Document equal error.", e);
                    }

                    documentIndex++;
                }
                documentIndex = 0;
                windowIndex++;
            }
            //If refresh or reload, no BrowserActionCollector for new document,
            //Then treate it as window 0,
            return 0;
        }



        /// <summary>
        /// Returns the browser collector that holds this DOM collector, matched with Equals, or
        /// null when none holds it.
        /// </summary>
        public static BrowserActionCollector GetBrowserByDOMCollector(DOMActionCollector dc)
        {
            foreach (BrowserActionCollector c in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
            {
                foreach (DOMActionCollector d in c.DOMActionCollectors)
                {
                    if (dc.Equals(d))
                    {
                        return c;
                    }
                }
            }
            return null;
        }



        /// <summary>
        /// Builds text by walking childNodes: text nodes (type 3) add their nodeValue, element
        /// nodes (type 1) are walked recursively except script, and other node types add nothing.
        /// Example: &lt;td&gt;Hi &lt;b&gt;you&lt;/b&gt;&lt;script&gt;x&lt;/script&gt;&lt;/td&gt;
        /// gives "Hi you". On an exception it logs and returns the text gathered so far.
        /// </summary>
        public static String TryGetInnerText(IHTMLElement parent)
        {
            String innerText = "";
            try
            {
                IHTMLDOMChildrenCollection children = (parent as IHTMLDOMNode).childNodes as IHTMLDOMChildrenCollection;
                int length = children.length;
                for(int i=0;i<length;i++) {
                    IHTMLDOMNode child = children.item(i)  as IHTMLDOMNode;
                    if (child.nodeType == 3)
                    {
                        _logger.Debug("TryGetInnerText: nodeName:" + child.nodeValue);

                        // Text node
                        innerText += child.nodeValue;
                    }
                    else if (child.nodeType == 1)
                    {
                        if (child.nodeName != null && !"script".Equals(child.nodeName.ToLower()))
                        {
                            _logger.Debug("TryGetInnerText: nodeName:" + child.nodeName);
                            // Element node.
                            innerText += TryGetInnerText(child as IHTMLElement);
                        }
                    }
                    ComUtil.SafeReleaseComObject(child);
                }
                ComUtil.SafeReleaseComObject(children);
            }catch(Exception e) {
                _logger.Debug("TryGetInnerText forward:", e);
                _logger.Debug("TryGetInnerText backward:" + DebugUtil.GetStack());
            }
            return innerText;
        }

        /// <summary>
        /// Returns the element's text followed by the values of its direct child text-like inputs
        /// and buttons and the src of image inputs. If that is still empty, it uses the src of the
        /// first direct child img. A null element gives "".
        /// </summary>
        public static String GetTableText(IHTMLElement tableElement)
        {
            String innerText = null;
            if (tableElement == null)
            {
                innerText = "";
            }
            else
            {
                innerText = tableElement.innerText;
                // When GlobalSettings.BugWorkaround returns true for this key, the innerText
                // property is replaced by the TryGetInnerText walk, which leaves out script
                // content.
                if (GlobalSettings.BugWorkaround("BUG19561738"))
                {
                    _logger.Debug("BUG19561738 entered");
                    innerText = TryGetInnerText(tableElement);
                }
        
                IHTMLElementCollection childElements = tableElement.children as IHTMLElementCollection;

                if (innerText == null)
                    innerText = "";
                // Only direct children are checked, so inputs nested deeper add nothing beyond
                // what innerText already gives.
                foreach (Object child in childElements)
                {
                    if (child is IHTMLInputElement)
                    {
                        IHTMLInputElement inputEle = child as IHTMLInputElement;
                        String type = inputEle.type;
                        // Listed input types add their value; checkbox, radio and other types not
                        // named here add nothing.
                        if (type.Equals("button") || type.Equals("password") || type.Equals("submit") ||
                            type.Equals("text") || type.Equals("email") || type.Equals("number") || type.Equals("search") ||
                            type.Equals("tel") || type.Equals("url"))
                        {
                            innerText += inputEle.value;
                            if (innerText == null)
                                innerText = "";

                        }
                        else if(type.Equals("image"))
                        {   
                            _logger.Debug("image text:"+inputEle.src);
                            innerText += inputEle.src;
                            if (innerText == null)
                                innerText = "";
                        }
                    }
                    else if (child is IHTMLButtonElement)
                    {
                        IHTMLButtonElement buttonEle = child as IHTMLButtonElement;
                        innerText += buttonEle.value;
                        if (innerText == null)
                            innerText = "";
                    }

                    ComUtil.SafeReleaseComObject(child);
                }
                // The img fallback is used only when neither text nor any control value was found.
                // It enumerates the same children a second time and stops at the first img.
                if (string.IsNullOrEmpty(innerText))
                {
                    foreach (Object child in childElements)
                    {
                        if (child is IHTMLImgElement)
                        {
                            IHTMLImgElement imgEle = child as IHTMLImgElement;
                            innerText += imgEle.src;
                            ComUtil.SafeReleaseComObject(child);
                            break;
                        }
                        ComUtil.SafeReleaseComObject(child);
                    }
                }
                ComUtil.SafeReleaseComObject(childElements);
            }
            return innerText;
        }
        
        /// <summary>
        /// Table lookup: climbs the ancestors and asks the page function GetCustomTableById about
        /// each element id.
        /// </summary>
        public static NameValuePair FindCustomTableObject(IHTMLElement current)
        {
            return FindCustomObject(current,true);
        }

        /// <summary>
        /// Component lookup: climbs the ancestors and asks the "adf" or "jet" page helpers which
        /// component each one belongs to.
        /// </summary>
        public static NameValuePair FindCustomObject(IHTMLElement current)
        {
            return FindCustomObject(current,false);
        }

        /// <summary>
        /// Runs the chosen JavaScript lookup on the container thread of the document's window and
        /// gets back [name, id] or [name, CustomObject]. Returns null when there is no result, when
        /// the name is empty, or when capturing and the configuration ignores the name. Returns
        /// null after logging when an exception is thrown. Otherwise the pair's Value is the
        /// CustomObject's element, or the element found by getElementById with the returned id.
        /// </summary>
        private static NameValuePair FindCustomObject(IHTMLElement current, bool isTable)
        {
            NameValuePair lp = new NameValuePair();
            IHTMLDocument2 doc = current.document as IHTMLDocument2;
            
            // A document that no collector holds falls back to window 0.
            int window = GetWinDocIndexesByDocument(doc);
            ContainerControl container = IEManager.UIContainers[window];
            try
            {
                Object results = null;
                if (isTable)
                {
                    // The two arguments are wrapped in an extra object array so that Invoke passes
                    // that array as the single parameter of ParametersUIJob.
                    results = container.Invoke(new IEManager.ParametersUIJob(GetCustomTableById),
                                new object[] { new object[] { current,doc} });
                }
                else
                {
                    results = container.Invoke(new IEManager.ParametersUIJob(GetCustomComponentTypeById),
                                new object[] { new object[] { current,doc} });
                }
                if (results == null) return null;
                Object[] resultArray = results as Object[];
                String name = resultArray[0].ToString();
                Object idValue = resultArray[1];
                if (String.IsNullOrEmpty(name))
                {
                    return null;
                }

                // The ignore list is checked only while IEManager.IsCapturing is true.
                if(IEManager.IsCapturing 
                    && CustomComponentsConfiguratoin.ShouldBeIgnored(name)){
                    return null;
                }
                lp.Name = name;

                if (idValue is CustomObject)
                {
                    CustomObject obj = idValue as CustomObject;
                    lp.Value = obj.CustomObjectElement;
                }
                else
                {
                    String autoId = idValue.ToString();
                    IHTMLDocument3 doc3 = doc as IHTMLDocument3;
                    IHTMLElement htmlEle = doc3.getElementById(autoId);
                    lp.Value = htmlEle;
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Invoke JS API failed.", e);
                lp = null;
            }
            return lp;
        }


        /// <summary>
        /// Returns the element's position among the document elements with the same tag, counting
        /// only inputs of the same type, or -1 when the element or its tag is null or it is not
        /// found.
        /// </summary>
        public static int GetElementIndexInAllTag(IHTMLDocument2 doc2, IHTMLElement element)
        {
            IHTMLDocument3 doc = (IHTMLDocument3)doc2;
            if (element == null) return -1;
            string tag = element.tagName;
            if (tag == null) return -1;
            String type = element is IHTMLInputElement ? ((IHTMLInputElement)element).type :null;
            IHTMLElementCollection eles = doc.getElementsByTagName(tag);
            return GetElementIndex(element,eles);
        }


        /// <summary>
        /// Maps each element to its position among the document's elements with its tag (inputs
        /// counted only within their own type). One document scan serves every element with the
        /// same tag. Example: inputs A and B of type text, where the document's text inputs are [B,
        /// X, A]: the list of unique numbers is [uB, uX, uA], so A maps to 2 and B to 0. A null tag
        /// maps to -1. Elements not found in the scan are left out of the result.
        /// </summary>
        public static Dictionary<IHTMLElement, int> GetElementsIndex(List<IHTMLElement> elements)
        {
            Dictionary<IHTMLElement, int> uidAbsIndex = new Dictionary<IHTMLElement, int>();
            
            foreach (IHTMLElement element in elements)
            {
                // Stops early once every element in the list has an entry.
                if (uidAbsIndex.Count == elements.Count)
                {
                    break;
                }
                // Null elements and ones already mapped by an earlier pass are skipped.
                if (element == null || uidAbsIndex.ContainsKey(element)){
                    continue;
                }
                IHTMLDocument3 doc = element.document as IHTMLDocument3;
                string tag = element.tagName;
                if (tag == null)
                {
                    uidAbsIndex.Add(element, -1);
                    continue;
                }
                string type = element is IHTMLInputElement ? ((IHTMLInputElement)element).type : null;
                IHTMLElementCollection eles = doc.getElementsByTagName(tag);
                List<int> allAbs = new List<int>();
                for (int i = 0; i < eles.length; i++)
                {
                    IHTMLElement ele = eles.item(i, 0) as IHTMLElement;
                    if (ele is IHTMLInputElement && tag.ToLower().Equals("input"))
                    {
                        IHTMLInputElement eleInput = (IHTMLInputElement)ele;
                        if (!eleInput.type.Equals(type))
                        {
                            ComUtil.SafeReleaseComObject(ele);
                            continue;
                        }
                    }
                    // The list keeps document order, so the position of a unique number in it is
                    // the element's index.
                    allAbs.Add(HTMLUtil.GetUniqueNumber(ele));
                    ComUtil.SafeReleaseComObject(ele);
                }
                ComUtil.SafeReleaseComObject(eles);
                ComUtil.SafeReleaseComObject(doc);
                int absIndex = 0;
                foreach (IHTMLElement e in elements)
                {
                    // Only elements with exactly the same tagName (case-sensitive) are filled from
                    // this scan. An input of another type is not found in allAbs and gets its own
                    // pass later.
                    if (e == null || uidAbsIndex.ContainsKey(e) || e.tagName != tag)
                    {
                        continue;
                    }
                    absIndex = allAbs.IndexOf(HTMLUtil.GetUniqueNumber(e));
                    if (absIndex < 0)
                    {
                        continue;
                    }
                    uidAbsIndex.Add(e, absIndex);
                }
            }
            return uidAbsIndex;
        }



        /// <summary>
        /// Returns the element at index in document.all when parentTag is null, or among the
        /// elements with the lowercased parentTag otherwise. Returns null when index is outside the
        /// collection.
        /// </summary>
        public static IHTMLElement GetElementByIndex(IHTMLDocument2 doc2, int index, string parentTag)
        {
            IHTMLDocument3 doc3 = (IHTMLDocument3)doc2;
            IHTMLElementCollection eles = null;
            if(parentTag == null)
            {
                eles = doc2.all;
            }
            else
            {
                eles = doc3.getElementsByTagName(parentTag.ToLower());
            }
            if (index >= 0 && index < eles.length)
            {
                IHTMLElement ele = eles.item(index, 0) as IHTMLElement;
                ComUtil.SafeReleaseComObject(eles);
                return ele;
            }
            ComUtil.SafeReleaseComObject(eles);
            return null;
        }


        /// <summary>
        /// Runs on the container thread via Invoke. Walks from the element up through its ancestors
        /// and returns [name, id] or [name, CustomObject] for the first one the page identifies as
        /// a component whose name is a key of IdentificationMap. Returns null when none matches or
        /// an exception is thrown.
        /// </summary>
        private static Object GetCustomComponentTypeById(Object paras)
        {
            try
            {
                Object[] arr = paras as Object[];
                IHTMLElement ele = arr[0] as IHTMLElement;
                IHTMLDocument2 doc = arr[1] as IHTMLDocument2;
                IHTMLElement parent = ele;

                while (parent != null)
                {
                    string module = "no";
                    // The module is chosen again for each ancestor: while capturing from
                    // IEManager.Module, otherwise from the modules GlobalJS reports. "jet" is
                    // checked second, so it wins if both are present.
                    if(IEManager.Status == IEManager.BHOStatus.CAPTURE){
                        if (IEManager.Module.Equals("adf")) module = "adf";
                        if (IEManager.Module.Equals("jet")) module = "jet";
                    }else{ 
                        if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.adf")) module = "adf";
                        if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet")) module = "jet";
                    }
                
                    // The "adf" lookup needs an id, because the page function receives only
                    // parent.id and the id is what FindCustomObject later resolves with
                    // getElementById.
                    if (module.Equals("adf") && !String.IsNullOrEmpty(parent.id))
                    {
                        Object found = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(doc, "GetCustomComponentTypeById",
                            new Object[] { parent.id});
                        if (found != null)
                        {
                            string componentName = found.ToString();
                            if (!String.IsNullOrEmpty(componentName)
                                && IdentificationMap.ContainsKey(componentName))
                            {
                                return new Object[] { componentName, parent.id};
                            }
                        }
                    }

                    if (module.Equals("jet"))
                    {
                        // The "jet" lookup passes the element itself and expects an object with
                        // name, element and componentIndex properties.
                        JsObject found = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(doc,
                            "OATSJETAdapter_ExecuteJETJSFunction",
                            new Object[] { parent, "GALDELIX.OpenScript.JETExtension.Global.getCaptureComponentFromElement" });
                        if (found != null)
                        {
                            if (found.isObject() && found.hasProperty("name") )
                            {
                                string componentName = found.getProperty("name").getString();
                                if (!String.IsNullOrEmpty(componentName)
                                && IdentificationMap.ContainsKey(componentName))
                                {
                                    IHTMLElement jetElement = found.getProperty("element").getHTMLElement();
                                    int componentIndex = found.getProperty("componentIndex").getInteger();
                                    CustomObject obj = new CustomObject();
                                    obj.CustomObjectElement = jetElement;
                                    // componentIndex travels as an attribute of the CustomObject;
                                    // FindCustomObject takes only its element as the pair's value.
                                    obj.Attributes.Add(new NameValuePair("componentIndex", componentIndex));
                                    return new Object[] { componentName, obj};
                                }
                            }
                        }
                    }
                    // SVG elements move up via parentNode cast to IHTMLElement instead of
                    // parentElement. If that node is not an element the cast throws, and the catch
                    // returns null.
                    parent = parent is ISVGElement ? (IHTMLElement)((parent as IHTMLDOMNode).parentNode) : parent.parentElement;
                }
            }
            catch (Exception e)
            {
                _logger.Debug("GetCustomComponentTypeById", e);
            }
            return null;
        }

        /// <summary>
        /// Walks from the element up and returns [tableName, id] for the first ancestor with an id
        /// for which the page function GetCustomTableById returns a non-empty name. Exceptions are
        /// not caught here; they come back through Invoke to FindCustomObject's catch.
        /// </summary>
        private static Object GetCustomTableById(Object paras)
        {
            Object[] arr = paras as Object[];
            IHTMLElement ele = arr[0] as IHTMLElement;
            IHTMLDocument2 doc = arr[1] as IHTMLDocument2;
            IHTMLElement parent = ele;
            while (parent != null)
            {
                if (!String.IsNullOrEmpty(parent.id))
                {
                    string[] mp = new List<string>{ parent.id }.ToArray();
                    
                    Object found = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(doc, "GetCustomTableById", mp);
                    if (found != null)
                    {
                        string tableName = found.ToString();
                        if (!String.IsNullOrEmpty(tableName))
                        {
                            return new Object[] { tableName, parent.id};
                        }
                    }
                }
                parent = parent.parentElement;
            }
            return null;
        }


        /// <summary>
        /// Search the element index in HTML Document
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static int GetElementIndex(IHTMLElement element, IHTMLElementCollection elements)
        {
            // Searches the whole collection with the count starting at 0 and discards the raw
            // position.
            int arrayPos = 0;
            return GetElementIndex(element, elements, out arrayPos);
        }
        
        /// <summary>
        /// Search the element index in HTML Document
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static int GetElementIndex(IHTMLElement element, IHTMLElementCollection elements, out int arrayPos)
        {
            // Begin 0 and end 0 are widened below to the full collection.
            return GetElementIndex(element, elements, 0, 0, 0, out arrayPos);
        }

        /// <summary>
        /// Search the element index in HTML Document
        /// </summary>
        /// <param name="element"></param>
        /// <param name="elements"></param>
        /// <param name="arrayBegin">search begin position</param>
        /// <param name="arrayEnd">search end position</param>
        /// <param name="defaultIndex">default indexes when element in elements</param>
        /// <param name="arrayPos">element index in elements</param>
        /// <returns>the index in elements, return -1 when not found.</returns>
        public static int GetElementIndex(IHTMLElement element, IHTMLElementCollection elements,
                                          int arrayBegin, int arrayEnd, int defaultIndex, out int arrayPos)
        {
            // Returns defaultIndex plus the number of same-type elements in [arrayBegin, arrayEnd)
            // that come before the element, and sets arrayPos to the element's raw position.
            // Example: [text, checkbox, text target] with bounds 0, 0 and default 0: end becomes
            // 3, the checkbox is skipped without counting, and the target returns 1 with arrayPos
            // 2. Not found gives -1.
            arrayPos = -1;
            if (element != null && elements != null && elements.length > 0)
            {
                string elementTag = element.tagName;
                if (!String.IsNullOrEmpty(elementTag))
                {
                    // The tag check here is case-insensitive, while the later type comparison is
                    // case-sensitive.
                    bool isInput = String.Compare(elementTag, "input", true) == 0;
                    String type = null;
                    if (isInput)
                    {
                        type = ((IHTMLInputElement)element).type;
                    }

                    if (arrayBegin < 0)
                    {
                        arrayBegin = 0;
                    }
                    // An end not above begin, or past the collection, is widened to the collection
                    // length. A negative begin or default is raised to 0.
                    if (arrayEnd <= arrayBegin || arrayEnd > elements.length)
                    {
                        arrayEnd = elements.length;
                    }
                    if (defaultIndex < 0)
                    {
                        defaultIndex =  0;
                    }

                    int rtnIndex = defaultIndex;
                    for (int i = arrayBegin; i<arrayEnd; i++)
                    {
                        IHTMLElement tempElement = elements.item(i, 0) as IHTMLElement;
                        if (isInput)
                        {
                            IHTMLInputElement tempInput = tempElement as IHTMLInputElement;
                            // Items that are not inputs pass the filter and are counted, since
                            // tempInput is null for them.
                            if (tempInput != null && !tempInput.type.Equals(type))
                            {
                                ComUtil.SafeReleaseComObject(tempInput);
                                continue;
                            }
                        }

                        if (HTMLUtil.GetUniqueNumber(element) == HTMLUtil.GetUniqueNumber(tempElement))
                        {
                            arrayPos = i;
                            ComUtil.SafeReleaseComObject(tempElement);
                            return rtnIndex;
                        }
                        ComUtil.SafeReleaseComObject(tempElement);
                        rtnIndex++;
                    }
                }
            }
            return -1;
        }



        /// <summary>
        /// Shared debug logger; every failure path in the class reports through it.
        /// </summary>
        private static log4net.ILog _logger = LogManager.GetLogger(typeof(DOMPathSearcher));
    }
}
