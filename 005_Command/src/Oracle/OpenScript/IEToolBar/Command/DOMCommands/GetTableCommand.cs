/*
 * Finds a table element and returns its cells together with the table's own attributes. A
 * non-empty TreePath takes precedence and is resolved with UniqueId; otherwise the tag, type and
 * index search is used. Only an element that implements IHTMLTable yields success: the cell
 * attribute dictionaries go to ElementAttributes and the table's attributes go to Result.
 */
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    class GetTableCommand : TreePathCommand
    {
        public const string ActionName = "GetTable";
        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            if (Document != null)
            {
                IHTMLElement element = null;
                if (this.TreePath.Count > 0)
                {
                    element = DOMPathSearcher.SearchElementByDomTreePath(Document, TreePath, UniqueId);
                }
                else
                {
                    element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
                }
                // A null element or any match that is not a table fails this check, so the result
                // stays unsuccessful with no data.
                if (element is IHTMLTable)
                {

                    List<Dictionary<string, string>> tableCellAttributes = DOMPathNode.AppendCells(element as IHTMLTable);
                    Dictionary<string, string> tableAttributes = DOMPathNode.GetRelevantAttributes(element);
                    result.ElementAttributes = tableCellAttributes;
                    result.Result = tableAttributes;
                    result.IsSuccess = true;
                }
            }
            return result;
        }
    }
}
