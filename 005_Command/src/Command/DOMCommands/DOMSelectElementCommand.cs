/*
 * Finds one element in the current document, scrolls it into view and highlights it, after
 * removing the highlight from the previous run. The lookup uses one of three strategies: tag, type
 * and index; tree path plus unique id; or the element id. The last highlighted element and its
 * saved style live in static fields shared by every instance. They are passed by ref to
 * DOMPathCap, which can replace them. LoadFieldsFromDictionary must run before Execute because it
 * sets every search field, including TreePath and UniqueId through the base class.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using log4net;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    internal class DOMSelectElementCommand : TreePathCommand
    {
        public const string ActionName = "DOMSelectElement";

        private static ILog _logger = LogManager.GetLogger(typeof(DOMSelectElementCommand));
 
        /// <summary>
        /// Element highlighted by the most recent successful Execute of any instance. It is static
        /// so that a later command can remove that highlight.
        /// </summary>
        private static IHTMLElement _lastChangedElement = null;

        /// <summary>
        /// Style that DOMPathCap saved for _lastChangedElement, handed back to it by UnHighlight.
        /// </summary>
        private static Oracle.GALDELIX.OpenScript.IEToolBar.Record.ElementStyle _lastMouseOverElementStyle = default(Oracle.GALDELIX.OpenScript.IEToolBar.Record.ElementStyle);

        /// <summary>
        /// Color string that Highlight passes to DOMPathCap.
        /// </summary>
        const string _currentObjectColor = "#00FF66";

        /// <summary>
        /// Result of the latest Execute; a new one is created on every call.
        /// </summary>
        ResultBase _result;

        string _domAttributeId;

        string _domAttributeTag;

        /// <summary>
        /// Index passed to DOMPathSearcher.SearchElement; it is -1 when the attribute is absent.
        /// </summary>
        int _domAttributeIndex;

        string _domAttributeType;

        public override string Name
        {
            get { return ActionName; }
        }


        /// <summary>
        /// All four fields are reset before reading, so values from an earlier load never carry
        /// over. A missing key leaves "" or -1, and Int32.Parse throws on non-numeric index text.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            _domAttributeTag = "";
            _domAttributeIndex = -1;
            _domAttributeType = "";
            _domAttributeId = "";

            if (attributes.ContainsKey(DOM_ATTRIBUTE_ID))
            {
                _domAttributeId = attributes[DOM_ATTRIBUTE_ID];
            }

            if (attributes.ContainsKey(DOM_ATTRIBUTE_TAG))
            {
                _domAttributeTag = attributes[DOM_ATTRIBUTE_TAG];
            }

            if (attributes.ContainsKey(DOM_ATTRIBUTE_INDEX))
            {
                _domAttributeIndex = Int32.Parse(attributes[DOM_ATTRIBUTE_INDEX]);
            }

            if (attributes.ContainsKey(DOM_ATTRIBUTE_TYPE))
            {
                _domAttributeType = attributes[DOM_ATTRIBUTE_TYPE];
            }
        }

        /// <summary>
        /// Lookup priority: a non-empty tag wins even when an id is also set. An empty id then
        /// falls back to tree path and unique id, and otherwise the id is used. For example, tag ""
        /// with id "submit" goes to getElementById. IsSuccess depends only on the element being
        /// found, not on scrolling or highlighting.
        /// </summary>
        public override ResultBase Execute()
        {
            _result = new ResultBase();
            _result.Source = this;
            _result.IsSuccess = false;

            IHTMLElement element = null;

            //find current current element
            if (!String.IsNullOrEmpty(_domAttributeTag))
            {
                element = DOMPathSearcher.SearchElement(Document, _domAttributeTag, _domAttributeType, _domAttributeIndex);
            }
            else if (String.IsNullOrEmpty(_domAttributeId))
            {
                element = DOMPathSearcher.SearchElementByDomTreePath(Document, TreePath, UniqueId);
            }
            else
            {
                //find element by id
            //http://msdn.microsoft.com/en-us/library/aa703457%28v=vs.85%29.aspx
               try { 
                // If Document is not an IHTMLDocument3, the cast gives null, the call throws, and
                // the catch treats it as not found.
                IHTMLDocument3 document3 = Document as IHTMLDocument3;
                    element = document3.getElementById(_domAttributeId); 
                }
                catch (Exception)
                 {
                     element = null;
                }
            }

            // When nothing is found, the previous highlight stays in place.
            if (element != null)
            {               
                try
                {
                    // The old highlight is removed before Highlight overwrites
                    // _lastChangedElement. This step has its own try so that a failure here still
                    // lets the new element be highlighted.
                    UnHighlight(_lastChangedElement);
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex);
                }

                try
                {
                    element.scrollIntoView(true);
                    Highlight(element);
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex);
                }

                _result.IsSuccess = true;
            }

            return _result;
        }

        /// <summary>
        /// Passes the shared static fields by ref so DOMPathCap records the new element and its
        /// style for the next UnHighlight.
        /// </summary>
        void Highlight(IHTMLElement element)
        {
            Oracle.GALDELIX.OpenScript.IEToolBar.Record.DOMPathCap.Highlight(this, ref element, ref _lastChangedElement, ref _lastMouseOverElementStyle, _currentObjectColor);
        }

        void UnHighlight(IHTMLElement element)
        {
            Oracle.GALDELIX.OpenScript.IEToolBar.Record.DOMPathCap.UnHighlight(this, ref element, ref _lastChangedElement, ref _lastMouseOverElementStyle);
        }
    }
}
