/*
 * Builds the reply to a capture request from the element the user picked in the browser.
 * LoadFieldsFromDictionary reads the GetValues, CaptureId and CaptureObjectType attributes into
 * fields. Execute first refreshes the captured DOM path on the window's UI container. It then
 * reads the element and path from DOMPathCap and fills a ResultBase in a different way for each
 * IEManager capture mode: XML test, table test, object capture or object details view. Page work
 * such as reading custom table cells is run on the same container through a blocking Invoke, and
 * the output comes back through a field. Every result, including failures, carries the capture ID.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class CaptureObjectCommand : CommandBase
    {
        private static ILog _logger = log4net.LogManager.GetLogger(typeof(CaptureObjectCommand));
        public const string ActionName = "CaptureObject";
        private const string _getValuesAttrName = "GetValues";
        /// <summary>
        /// These attribute keys are read by LoadFieldsFromDictionary. The CaptureId key is also
        /// used as the output key when Execute adds the capture ID to the result.
        /// </summary>
        private const string _captureIdAttrName = "CaptureId";
        private const string _captureObjectTypeAttrName = "CaptureObjectType";
        // This capture ID is used to when send back the capture result
        private string _captureId = "";
        // This field is used to decide whether a CustomeObject or other Object is captured when test designer user wants to Create a CustomeObject 
        private string _captureObjecType = "";
        // flag to indicate whether get values (values include attribtues set for test object and the dompath captured) when capture values
        private bool _isGetValues;

        /// <summary>
        /// Result key under which the path of the saved XML document is returned in XML-test
        /// capture mode.
        /// </summary>
        private const string XML_FILE_PATH = "XML_FILE_PATH";

        // when capturing a table, capturing the values includes getting the table cells for table object
        private List<Dictionary<string, string>> _customTableCells;

        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Each attribute is optional. A missing key leaves the field as it was, which is an empty
        /// string or false on a fresh instance.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_getValuesAttrName))
            {
                // Boolean.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace, and throws FormatException for any other text.
                _isGetValues = Boolean.Parse(attributes[_getValuesAttrName]);
            }

            if (attributes.ContainsKey(_captureIdAttrName))
            {
                _captureId = attributes[_captureIdAttrName];
            }

            if (attributes.ContainsKey(_captureObjectTypeAttrName))
            {
                _captureObjecType = attributes[_captureObjectTypeAttrName];
            }
        }

        /// <summary>
        /// IsSuccess is set explicitly only in some branches: false on each failure path, and true
        /// in XML-test mode when a file was saved. The other branches leave the ResultBase default.
        /// </summary>
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            // update DOM path when actually capture
            UpateDOMPath();

            // Src, DOMPath, LastElement and IdentificationName are all read from DOMPathCap after
            // the refresh above, so the update has to run before any of them.
            IHTMLElement capturedElement = DOMPathCap.Src;

            // A missing path or a missing element fails the capture. The capture ID is still added
            // at the end.
            if (DOMPathCap.DOMPath == null || capturedElement == null)
            {
                result.IsSuccess = false;
            }
            else
            {
                // add returned results
                result.DOMPath = DOMPathCap.DOMPath;
                // get capture point and add to result, so that it can be used when record UI performer
                result.ElementAttributes.Add(DOMPathCap.ElementPosition);

                // process captured results according to different capturing modes
                if (IEManager.IsCapturingXmlTest)
                {
                    // if user wants to capture XmlTest object, the values of object need capturing, which is an XML file
                    if (_isGetValues == true)
                    {
                        // Saves the element's owning document as XML. A null or empty path leaves
                        // the result without XML_FILE_PATH and without an explicit success flag.
                        string aPath = HTMLUtil.SaveXmlDocument(capturedElement.document as IHTMLDocument2);
                        if (!String.IsNullOrEmpty(aPath))
                        {
                            result.Result.Add(XML_FILE_PATH, aPath);
                            result.IsSuccess = true;
                        }
                    }
                }
                else if (IEManager.IsCapturingTableTest)
                {
                    // fill table test related stuffs
                    if (IsCustomTableCaptured())
                    {
                        // IsCustomTableCaptured passes only for the names ADFTable and
                        // ADFTreeTable, and this indexer is used without a ContainsKey check, so
                        // both names have to be keys of IdentificationMap.
                        result.Identification = Identifications.IdentificationMap[DOMPathCap.IdentificationName];
                        result.TreeNodes.Add(capturedElement);
                        result.RootElement = DOMPathCap.LastElement;
                        if (_isGetValues == true)
                        {
                            // The call blocks until GetCustomCells has run on the container, so
                            // _customTableCells is filled before the next line reads it.
                            GetCustomTableCells(result.RootElement);
                            // The assignment replaces the whole list, including the element
                            // position added earlier.
                            result.ElementAttributes = _customTableCells;
                        }
                        result.WindowIndex = WindowIndex;
                    }
                    else if (IsCommonTableCaptured(capturedElement))
                    {
                        result.TreeNodes.Add(capturedElement);
                        if (_isGetValues == true)
                        {
                            // For a plain HTML table, the cells go to ElementAttributes, and the
                            // element's relevant attributes replace the whole Result dictionary.
                            // The capture ID is then added to that new dictionary at the end.
                            List<Dictionary<string, string>> cells = DOMPathNode.AppendCells(capturedElement as IHTMLTable);
                            // collect DomAttributes when _isGetValues is true
                            Dictionary<string, string> domAttrs = DOMPathNode.GetRelevantAttributes(capturedElement);
                            result.ElementAttributes = cells;
                            result.Result = domAttrs;
                        }
                        result.WindowIndex = WindowIndex;
                    }
                    else
                    {
                        // In table-test mode, an element that is neither a custom nor a plain
                        // table is reported as a failure with no path.
                        result.DOMPath = null;
                        result.IsSuccess = false;
                    }

                }
                else if (IEManager.IsCapturing || IEManager.IsCapturingObjectTest)
                {
                    _logger.Debug("DOMPathCap.IdentificationName:" + DOMPathCap.IdentificationName);
                    // if the capturedElement is customObject, fill in the identification to ResultBase
                    if (String.IsNullOrEmpty(DOMPathCap.IdentificationName) == false)
                    {
                        // Identification is filled only for a non-empty name found in the map. An
                        // unknown name leaves it unset, but the element is still added below.
                        if (Identifications.IdentificationMap.ContainsKey(DOMPathCap.IdentificationName))
                        {
                            result.Identification = Identifications.IdentificationMap[DOMPathCap.IdentificationName];
                            result.RootElement = DOMPathCap.LastElement;

                            if (DOMPathCap.LastCustomObject != null && DOMPathCap.LastCustomObject.Attributes != null)
                                result.CustomObjectAttributes.Add(DOMPathCap.LastCustomObject.Attributes);
                            result.WindowIndex = WindowIndex;
                        }
                    }

                    // add capturedElement to result, since we need DomPath to generate error reporting message
                    result.TreeNodes.Add(capturedElement);
                }
                else if (IEManager.IsCapturingObjectDetailsView)
                {
                    // ObjectDetailsView need capture values when getValues is true
                    if (_isGetValues == true)
                    {
                        // The comparison is exact and case-sensitive, so any other value,
                        // including the empty default, takes the generic branch below.
                        if (_captureObjecType == "CustomObject")
                        {
                            // The returned pair gives the custom object's type as Name and its
                            // element as Value.
                            NameValuePair nvp = DOMPathSearcher.FindCustomObject(capturedElement);
                            if (nvp != null)
                            {
                                IHTMLElement customObject = nvp.Value as IHTMLElement;
                                string customObjectType = nvp.Name;
                                // The window node's index attribute gives the window index, and
                                // the node after it holds the document index.
                                DOMPathNode windowNode = DOMPathCreator.GetWindowNode(customObject.document as IHTMLDocument2);
                                string elementTreePath = DOMPathSearcher.GetElementTreePathString(capturedElement);
                                result.Result.Add(AttrWindowIndex, windowNode.Attributes[DOM_ATTRIBUTE_INDEX]);
                                result.Result.Add(AttrDocumentIndex, windowNode.Next.Attributes[DOM_ATTRIBUTE_INDEX]);
                                result.Result.Add("CustomeObjectId", customObject.id);
                                // Tag, position among all tags and, for input elements, the input
                                // type are added only when this scripting module is present.
                                if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
                                {
                                    result.Result.Add(DOM_ATTRIBUTE_TAG, customObject.tagName);
                                    int customTagIndex = DOMPathSearcher.GetElementIndexInAllTag(customObject.document as IHTMLDocument2, customObject);
                                    result.Result.Add(DOM_ATTRIBUTE_INDEX, customTagIndex.ToString());
                                    if (customObject is IHTMLInputElement)
                                    {
                                        IHTMLInputElement ihie = customObject as IHTMLInputElement;
                                        result.Result.Add(DOM_ATTRIBUTE_TYPE, ihie.type);
                                    }
                                }                        
                            }
                            else
                            {
                                // No enclosing custom object was found, so only the window and
                                // document indexes are returned, plus a warning entry.
                                DOMPathNode windowNode = DOMPathCreator.GetWindowNode(capturedElement.document as IHTMLDocument2);
                                result.Result.Add(AttrWindowIndex, windowNode.Attributes[DOM_ATTRIBUTE_INDEX]);
                                result.Result.Add(AttrDocumentIndex, windowNode.Next.Attributes[DOM_ATTRIBUTE_INDEX]);
                                result.Result.Add("WarnInfo", "CAPTURED_OBJECT_IS_NOT_CUSTOM_OBJECT");
                            }
                        }
                        else
                        {
                            // For a capture type other than CustomObject, the window and document
                            // indexes and the element's tree path string are returned.
                            DOMPathNode windowNode = DOMPathCreator.GetWindowNode(capturedElement.document as IHTMLDocument2);
                            string elementTreePath = DOMPathSearcher.GetElementTreePathString(capturedElement);
                            result.Result.Add(AttrWindowIndex, windowNode.Attributes[DOM_ATTRIBUTE_INDEX]);
                            result.Result.Add(AttrDocumentIndex, windowNode.Next.Attributes[DOM_ATTRIBUTE_INDEX]);
                            result.Result.Add("OS_WEBDOM_ELEMENT_TREE_PATH", elementTreePath);
                        }
                    }
                }
                else
                {
                    // No capture mode flag is set, so the capture is reported as failed with no
                    // path.
                    result.DOMPath = null;
                    result.IsSuccess = false;
                }
            }

            // the common part of result is added the capture Id
            result.Result.Add(_captureIdAttrName, _captureId);

            return result;
        }

        // the java script only support haveing "Suite" | "Test" | "Step" as sub-tags in root tag
        // there is no xml tag that is named like "Table"
        // so when user create table test and test object, we need to infer whehter the capture Element is a ADFTable or ADFTreeTabel in IETooobar side
        // compare IdentificationName with identification
        private bool IsCustomTableCaptured()
        {
            // True only for the exact names ADFTable or ADFTreeTable. Equals is called on the
            // literal, so a null name gives false.
            bool result = false;
            if ("ADFTable".Equals(DOMPathCap.IdentificationName))
            {
                result = true;
            }
            else if ("ADFTreeTable".Equals(DOMPathCap.IdentificationName))
            {
                result = true;
            }
            return result;
        }

        private bool IsCommonTableCaptured(IHTMLElement capturedElement)
        {
            // A plain table is recognised by whether the COM element implements IHTMLTable.
            bool result = capturedElement is IHTMLTable;
            _logger.Debug("IsCommonTableCaptured: " + result);
            return result;
        }

        /// <summary>
        /// Returns FindCustomObject's pair unchanged, or null when no custom object is found.
        /// </summary>
        private NameValuePair isCustomElementCaptured(IHTMLElement capturedElement)
        {
            NameValuePair result = null;
            NameValuePair nvp = DOMPathSearcher.FindCustomObject(capturedElement);
            if (nvp != null)
            {
                result = nvp;
            }
            return result;
        }
        
        private void GetCustomTableCells(IHTMLElement table)
        {
            // The table is wrapped in an inner object[] inside Invoke's argument array, so the
            // delegate receives that array as its single paras argument. GetCustomCells then
            // unwraps it.
            ContainerControl container = IEManager.UIContainers[WindowIndex];
            container.Invoke(new IEManager.ParametersUIJob(GetCustomCells), new object[] { new object[] { table } });
        }

        private object GetCustomCells(object paras)
        {
            object[] args = paras as object[];
            IHTMLElement table = args[0] as IHTMLElement;
            _customTableCells = null;
            _customTableCells = DOMPathNode.AppendCustomTableCells(table);
            return null;
        }
        

        private void UpateDOMPath()
        {
            // Runs the action capturer's DOM path update synchronously on the UI container of this
            // command's window.
            ContainerControl container = IEManager.UIContainers[WindowIndex];
            container.Invoke(new IEManager.UIJob(IEManager.Instance.ActionCapturer.UpateDOMPath));       
        }
    }
}
