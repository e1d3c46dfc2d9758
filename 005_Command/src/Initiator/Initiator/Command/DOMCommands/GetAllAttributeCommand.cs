/*
 * Looks up one DOM element and returns the attributes that DOMPathNode.GetRelevantAttributes
 * selects for it. The element is found by tree path and unique id when UniqueId is positive, and
 * otherwise by tag, type and index in the current document. IsSuccess becomes true only when an
 * element was found and at least one attribute came back.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using log4net;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetAllAttributeCommand : TreePathCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetAllAttributeCommand));
        public const string ActionName = "GetAllAttribute";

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

            IHTMLElement element = null;

            // A positive UniqueId takes priority. Zero or a negative value falls back to the tag,
            // type and index search, which is skipped when Document is null.
            if (UniqueId > 0)
            {
                element = DOMPathSearcher.SearchElementByDomTreePath(Document, TreePath, UniqueId);
            }
            else
            {
                if (Document != null)
                {
                    element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
                   
                }
            }
            if (element != null)
            {
                Dictionary<string, string> attributes = DOMPathNode.GetRelevantAttributes(element);
                if (attributes.Count > 0)
                {
                    _result.IsSuccess = true;
                    _result.Result = attributes;
                }
            }
            // This runs whether or not an element was found, after the attribute dictionary has
            // been read from it.
            ComInterop.ComUtil.SafeReleaseComObject(element);
            return _result;
        }

    }
}
