/*
 * Reads one named value from an element located by the inherited Tag, Type and INDEX search and
 * returns it as a string under the action name. Execute runs GetAttribute through Invoke on the UI
 * container of the command's window, passing the attribute name as the argument. GetAttribute
 * first checks three pseudo-attribute names, matched ignoring case, before falling back to a plain
 * DOM attribute read. A null or empty value leaves the result's map with no entries.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using BrowserUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.BrowserUtil;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetAttributeCommand : DOMCommand
    {

        public const string ActionName = "GetAttribute";
        /// <summary>
        /// This is the dictionary key that names the attribute to read.
        /// </summary>
        public const string AttrName = "AttrName";
        /// <summary>
        /// These three names are compared ignoring case. For example, "style" or "STYLE" selects
        /// the style branch rather than a DOM attribute of that name.
        /// </summary>
        public const string StyleAttr = "Style";
        public const string HTMLAttr = "HTML";
        public const string ClassAttr = "ElementClass";

        private string _attrName;
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        
        /// <summary>
        /// _attrName is not reset when the key is missing, so a reused instance keeps the name from
        /// its previous message.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(AttrName))
            {
                _attrName = attributes[AttrName];
            }
            
        }

        public override Oracle.GALDELIX.OpenScript.IEToolBar.Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            object _result = null;

            // An empty name or a missing document skips the call and returns a result with no
            // entries, without setting IsSuccess.
            if (!string.IsNullOrEmpty(_attrName) && Document != null)
            {
                _logger.Debug("getAttribute:" + this.WindowIndex + " _attrNAme:" + _attrName);
                // Invoke runs GetAttribute synchronously on the container for WindowIndex; the
                // object it returns is the string GetAttribute produced, or null.
                _result = IEManager.UIContainers[WindowIndex].Invoke(new IEManager.ParametersUIJob11(GetAttribute), _attrName);

            }
            // Null and empty-string values both produce no entry, so a caller cannot tell an empty
            // attribute from an element that was not found.
            if (_result != null && !string.IsNullOrEmpty(_result.ToString()))
           
            {
                result.Result.Add(ActionName, _result.ToString());
            }

            return result;

        }

       

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetAttributeCommand));

        public string GetAttribute(string attributeName)
        {

            _logger.Debug("getAttribute:" + attributeName);
            string value = null;
            try
            {
                if (!String.IsNullOrEmpty(attributeName))
                {
                    if (Document != null)
                    {


                        // The element is searched for again on each call rather than cached, using
                        // the Tag, Type and INDEX values loaded by the base class.
                        IHTMLElement element = DOMPathSearcher.SearchElement(Document, this.Tag, this.Type, this.INDEX);

                        if (element != null)
                        {
                            if (String.Compare(attributeName, StyleAttr, true) == 0)
                            {
							
                                IHTMLStyle style = element.style;
                                // For "Style", GetStyleAttrs turns the style object into one
                                // string, and the style object is released right afterwards.
                                value = DOMPathNode.GetStyleAttrs(style);
                                ComInterop.ComUtil.SafeReleaseComObject(style);
                            }
                            else if (String.Compare(attributeName, HTMLAttr, true) == 0)
                            {

								value = DOMPathNode.GetHTML(element);
                            }
                            else if (String.Compare(attributeName, ClassAttr, true) == 0)
                            {
                                value = element.className;
                            }
                            else
                            {
                                // Any other name is read through DOMPathNode.GetAttribute, for
                                // example "href" on a link.
                                value = DOMPathNode.GetAttribute(element, attributeName);
                            }
						
                        }

                        ComInterop.ComUtil.SafeReleaseComObject(element);
                    }
                }



            }
            catch (Exception e)
            {
                // Any failure is logged at debug level and null is returned, which Execute turns
                // into a result with no entries.
                _logger.Debug(ActionName, e);
            }

            _logger.Debug("getAttribute:return:" + value);
            return value;

        }

        
    }
}
