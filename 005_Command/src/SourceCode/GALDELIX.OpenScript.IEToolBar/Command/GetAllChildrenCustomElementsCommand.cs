/*
 * Finds custom components named by an identification string beginning "ADF", "EOne" or "JET" in
 * every document and frame of one or all browser windows, and returns them grouped by window.
 * Execute chooses the scope from _parentType. The search for each window is run on that window's
 * UI container, where each top document and frame document is handed to a prefix-specific routine
 * that calls page-side JavaScript functions. Each routine calls its function only when GlobalJS
 * reports the matching module is present, and always clears the shared Identifications state
 * afterwards. Each found item is paired with its window and document index so a caller can locate
 * it later.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetAllChildrenCustomElementsCommand : GetAllChildrenCommand
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetAllChildrenCustomElementsCommand));
        public const string ActionName = "GetAllChildrenCustomElements";
        /// <summary>
        /// Message stored under ActionName in the result when Execute fails for any reason.
        /// </summary>
        private const string _javaScriptError = "JavaScript Runtime Error";
        //<attribute name="Identification" encrypt="false">ADFBreadCrumbs</attribute>
        private const string AttrIdentification = "Identification";
        private List<IHTMLElement> _rootElements = new List<IHTMLElement>();
        /// <summary>
        /// Identification name read from the command attributes; its prefix selects the search
        /// routine, and it is echoed back in the result's Identification.
        /// </summary>
        private string _currentIdenName = "";
        private ResultBase _result = null;

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(AttrIdentification))
            {
                _currentIdenName = attributes[AttrIdentification].ToString();                
            }
        }

        public override ResultBase Execute()
        {
            var resultBase = new ResultBase();
            resultBase.Source = this;
            try
            {
                // With no parent, the result holds one list per window, each at the position equal
                // to its window index.
                if (_parentType == null)
                {
                    resultBase.TreeNodesGroupByWindowIndex = GetAllComponentInAllWindowInUIThread(_currentIdenName);
                    resultBase.IsSuccess = true;
                    resultBase.Identification = new Identification(_currentIdenName);
                }
                else
                {
                    // An unknown parent type makes Enum.Parse throw, which the catch below reports
                    // as a JavaScript error.
                    DOMPathNode.NodeType parentType = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), _parentType);

                    switch (parentType)
                    {
                        case DOMPathNode.NodeType.window:
                            List<ElementAttributePair> componentsFromSpecificWindow = GetAllComponentInWindowInUIThread(_currentIdenName, _parentId);
                            // For example, _parentId 2 yields [[], [], components], so the outer
                            // list again lines up with window indexes.
                            for (int i = 0; i < _parentId; i++)
                            {
                                resultBase.TreeNodesGroupByWindowIndex.Add(new List<ElementAttributePair>()); // _parentId > 0, add empty item to let the treeview same as previous case : parent type null
                            }
                            resultBase.TreeNodesGroupByWindowIndex.Add(componentsFromSpecificWindow);
                            resultBase.IsSuccess = true;
                            resultBase.Identification = new Identification(_currentIdenName);
                            break;
                        // Element and other parent types set no tree nodes, success flag or
                        // identification.
                        case DOMPathNode.NodeType.element:
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception exc)
            {
                // Every exception, including one from Enum.Parse or the UI-thread call, is
                // reported with the same fixed message.
                resultBase.IsSuccess = false;
                resultBase.Result.Add(GetAllChildrenCustomElementsCommand.ActionName, GetAllChildrenCustomElementsCommand._javaScriptError);
            }
            return resultBase;

        }
               
        public List<List<ElementAttributePair>> GetAllComponentInAllWindowInUIThread(string identificationName)
        {
            List<List<ElementAttributePair>> customElements = null;
            try
            {
                // Capacity is set to the window count, and one list is added per window in index
                // order, even when a window yields nothing.
                customElements = new List<List<ElementAttributePair>>(Core.IEManager.UIContainers.Count);

                for (int i = 0; i < Core.IEManager.UIContainers.Count; i++)
                {
                    _logger.Debug("GetAllComponentInAllWindowInUIThread windowIndex:" + i.ToString());
                    List<ElementAttributePair> component = GetAllComponentInWindowInUIThread(identificationName, i);
                    
                    customElements.Add(component);
                }

                
            }
            catch (System.Exception e)
            {
                // Logged and rethrown so that Execute records the failure.
                _logger.Debug("GetAllComponentInAllWindowInUIThread:", e);
                throw e;
            }
            return customElements;
        }

        public List<ElementAttributePair> GetAllComponentInWindowInUIThread(string identificationName, int windowIndex)
        {
            try
            {
                // Runs GetAllComponentInWindow on the given window's UI thread; the as cast gives
                // null if the job result is not a list of pairs.
                return Core.IEManager.UIContainers[windowIndex].Invoke(new Core.IEManager.ParametersUIJob6(GetAllComponentInWindow), identificationName, windowIndex) as List<ElementAttributePair>;
            }
            catch (System.Exception e)
            {
                _logger.Debug("GetAllComponentInWindowInUIThread:", e);
                throw e;
            }
        }
        /// <summary>
        /// Walks the top document at index 0 followed by all frame documents, and for each picks
        /// the search routine from the prefix of the identification name.
        /// </summary>
        public List<ElementAttributePair> GetAllComponentInWindow(string identificationName, int windowIndex)
        {
            List<ElementAttributePair> result = new List<ElementAttributePair>();
            try
            {
                SHDocVw.WebBrowserClass webBrowser = null;
                Util.BrowserUtil.TryGetBrowserAndHandle(windowIndex, out webBrowser);
                mshtml.IHTMLDocument2 topDocument = webBrowser.Document as mshtml.IHTMLDocument2;
                List<mshtml.IHTMLDocument2> frameDocuments = Util.FrameUtil.GetAllFrameDocuments(topDocument);
                List<mshtml.IHTMLDocument2> documents = new List<mshtml.IHTMLDocument2>();
                documents.Add(topDocument);
                documents.AddRange(frameDocuments);
                for (int i = 0; i < documents.Count; i++)
                {
                    _logger.Debug("GetAllComponentInWindow: documentIndex:" + i.ToString());
                    List<object> elementsFromTargetedDocument = null;
                    try
                    {
                        // Prefixes are tested in order with StartsWith, which is case-sensitive,
                        // and only the first match runs.
                        if (identificationName.StartsWith("ADF"))
                        {
                            elementsFromTargetedDocument = GetAllADFComponentInDocument(identificationName, documents[i]);
                        }
                        else if (identificationName.StartsWith("EOne"))
                        {
                            elementsFromTargetedDocument = GetAllEOneControlInDocument(identificationName, documents[i]);
                        }
                        else if (identificationName.StartsWith("JET"))
                        {
                            elementsFromTargetedDocument = GetAllJETComponentInDocument(windowIndex, identificationName, documents[i]);
                        }

                    }
                    catch (System.Runtime.InteropServices.COMException comExc)
                    {
                        _logger.Debug("GetAllComponentInWindow Checking DISP_E_UNKNOWNNAME", comExc);
                        // The code matched here is the one the debug line calls
                        // DISP_E_UNKNOWNNAME. It is handled as the page-side functions being
                        // absent in this frame, so the frame contributes nothing instead of
                        // failing the whole window. Any other COM error is rethrown.
                        if (comExc.ErrorCode == -2147352570)
                        {
                            _logger.Warn("GlobalJS failed to inject into the current frame");
                            elementsFromTargetedDocument = new List<object>();
                        }
                        else
                        {
                            throw comExc;
                        }
                    }

                    foreach (object item in elementsFromTargetedDocument)
                    {
                        Dictionary<string, string> attributes = new Dictionary<string, string>();
                        // Window and document indexes travel with each item; for example, the
                        // second frame of window 1 gets windowIndex 1 and documentIndex 2.
                        attributes.Add(AttrWindowIndex, windowIndex.ToString());
                        attributes.Add(AttrDocumentIndex, i.ToString());
                        result.Add(new ElementAttributePair(item, attributes));
                    }

                }
            }
            catch (System.Exception e)
            {
                _logger.Debug("GetAllComponentInWindow:", e);
                throw e;
            }
            return result;
        }

        /// <summary>
        ///  support ADFTable, ADFBreadCrumbs, ADFMenuGroup, ADFMenuItem, ADFBreadCrumbsTrailItem, ADFCarouselDisplayItem, ADFRichTextEditor, ADFPage, ADFSelectOneChoice
        /// </summary>
        public List<object> GetAllADFComponentInDocument(string identificationName, IHTMLDocument2 document)
        {
            List<string> parameters = new List<string>();
            List<object> result = new List<object>();
            try
            {
                // Maps the identification name to a page-side type name. Two names have fixed
                // mappings, and every other name has "ADF" replaced with "oracle.adf.Rich", so
                // "ADFTable" becomes "oracle.adf.RichTable". Replace changes every occurrence of
                // "ADF" in the name, not only the prefix.
                if (identificationName.Equals("ADFRichTextEditor"))
                {
                    parameters.Add("oracle.adf.RichTextEditor");
                }
                else if (identificationName.Equals("ADFPage"))
                {
                    parameters.Add("oracle.adf.RichDocument");
                }
                else
                {
                    parameters.Add(identificationName.Replace("ADF", "oracle.adf.Rich"));
                }
               
                string[] customElementfunctionArguments = parameters.ToArray();

                // Without the module, the function is not called and an empty list is returned.
                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.adf"))
                {

                    object returnResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(document, "GetAllADFComponentByName", customElementfunctionArguments);
                    if (returnResult != null)
                    {
                        // The script may return an array of elements or a single element; both are
                        // stored through an IHTMLElement cast, which turns any item that is not an
                        // element into null.
                        if (ArrayUtil.IsArray(returnResult))
                        {
                            object[] components = ArrayUtil.GetObjectArrayFromCOMObjectArray(returnResult);
                            foreach (var component in components)
                            {
                                _logger.Debug("component:" + (component as IHTMLElement).tagName);
                                result.Add(component as IHTMLElement);
                            }
                        }
                        else
                        {
                            _logger.Debug("components:" + (returnResult as IHTMLElement).tagName);
                            result.Add(returnResult as IHTMLElement);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Debug("GetAllComponentInDocument:", e);
                throw e;
            }
            finally
            {
                // Runs after success and after failure alike, so the shared identification state
                // is reset after every call.
                Identifications.ClearIdentification();
            }
            return result;
        }

        public List<object> GetAllEOneControlInDocument(string identificationName, IHTMLDocument2 document)
        {
            List<string> parameters = new List<string>();
            List<object> result = new List<object>();

            try
            {
                // The argument array is empty, so the listing function is called with no
                // arguments.
                string[] customElementfunctionArguments = parameters.ToArray();

                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.enterpriseOne"))
                {
                    object returnResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(document, "OATSEOneAdapter_GetAllEOneControls", customElementfunctionArguments);
                    if (returnResult != null)
                    {
                        if (ArrayUtil.IsArray(returnResult))
                        {
                            object[] components = ArrayUtil.GetObjectArrayFromCOMObjectArray(returnResult);
                            // The listing is read as name/value pairs, where the name identifies a
                            // control and the value gives its index; both are passed back to fetch
                            // that control's attributes.
                            List<NameValuePair> eOneControls = ArrayUtil.ConvertToNameValuePair(components);
                            foreach (var eOneControl in eOneControls)
                            {
                                string eOneControlName = eOneControl.Name;
                                string eOneControlIndex = eOneControl.Value.ToString();
                                object attributesObj = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(document, "OATSEOneAdapter_GetEOneControlAttributes", new object[] { eOneControlName, eOneControlIndex });
                                // Controls whose attribute result is null or not an array are left
                                // out of the result.
                                if (attributesObj != null && ArrayUtil.IsArray(attributesObj))
                                {
                                    object[] attributeValuePairs = ArrayUtil.GetObjectArrayFromCOMObjectArray(attributesObj);
                                    List<NameValuePair> attributePairs = ArrayUtil.ConvertToNameValuePair(attributeValuePairs);
                                    // Each control becomes a CustomObject built only from its
                                    // attribute pairs, with no element reference set.
                                    result.Add(new CustomObject(attributePairs));
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Debug("GetAllComponentInDocument:", e);
                throw e;
            }
            finally
            {
                Identifications.ClearIdentification();
            }
            return result;
        }

        public List<object> GetAllJETComponentInDocument(int windowIndex, string identificationName, IHTMLDocument2 document)
        {
            List<string> parameters = new List<string>();
            List<object> result = new List<object>();
            try
            {
                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
                {
                    // Substring(3) drops the three-letter prefix, so "JETButton" becomes "Button";
                    // the second argument names the page function that the adapter runs.
                    parameters.Add(identificationName.Substring(3));
                    parameters.Add("GALDELIX.OpenScript.JETExtension.Global.getAllJETComponentByName2");

                    string[] customElementfunctionArguments = parameters.ToArray();
                    JsObject jsResult = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(document, "OATSJETAdapter_ExecuteJETJSFunction", customElementfunctionArguments);
                    
                    if (jsResult != null && jsResult.isArray())
                    {
                        List<JsObject> jsResultArrayList = jsResult.getArray();
                        for (int i = 0; i < jsResultArrayList.Count; i++)
                        {
                            CustomObject customObject = new CustomObject();
                            // componentIndex records the item's position in the returned array,
                            // starting at 0.
                            customObject.Attributes.Add(new NameValuePair("componentIndex", i));
                            var jsObjectAttributes = jsResultArrayList[i].getProperty("attributes");
                            if (jsObjectAttributes.isArray())
                            {
                                List<JsObject> jsObjectAttributesArrayList = jsObjectAttributes.getArray();
                                // The attributes array is a flat list of alternating names and
                                // values. Stepping by two while j is below Count - 1 pairs entries
                                // 0/1, 2/3 and so on, so with 5 entries the last one is ignored.
                                for (int j = 0; j < jsObjectAttributesArrayList.Count - 1; j += 2)
                                {
                                    NameValuePair nameValuePair = new NameValuePair(jsObjectAttributesArrayList[j].Value.ToString(), jsObjectAttributesArrayList[j + 1].Value);
                                    customObject.Attributes.Add(nameValuePair);
                                }
                            }
                            // The element and its window index are kept with the attributes so the
                            // component can be reached on the page later.
                            customObject.CustomObjectElement = jsResultArrayList[i].getProperty("element").getHTMLElement();
                            customObject.CustomObjectElementWindowIndex = windowIndex;
                            result.Add(customObject);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Debug("GetAllComponentInDocument:", e);
                throw e;
            }
            finally
            {
                // Cleared in every case, as in the other two routines.
                Identifications.ClearIdentification();
            }
            return result;
        }
    }
}
