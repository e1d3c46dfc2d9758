/*
 * Finds a table element by DOM path in the command's document and returns one of its cells as a
 * tree node. Row and column come from the "row" and "column" attributes as 1-based numbers, are
 * stored 0-based, and default to the first row or column when absent. Execute succeeds only when
 * the element is a table and both the row and the cell are found. It then releases the COM objects
 * it obtained, apart from the cell that it returns.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetCellElementCommand:DOMCommand
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GetCellElementCommand));

        #region Fields and Properties
        public const string ActionName = "GetCellElement"; //Command Name

        //Xml Attributes
        private const string RowAttr = "row";
        private const string ColumnAttr = "column";

        private int _rowAttr;
        private int _columnAttr;

        public override string Name
        {
            get { return ActionName; }
        }
        #endregion

        #region LoadFieldsFromDictionary
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(RowAttr))
            {
                // The attribute is 1-based, so row="3" is stored as 2, the third row; a
                // non-numeric value makes int.Parse throw out of LoadFieldsFromDictionary.
                _rowAttr = int.Parse(attributes[RowAttr]) - 1; // DOM Start == 0
            }
            else
            {
                _rowAttr = 0;
            }

            if (attributes.ContainsKey(ColumnAttr))
            {
                // Same conversion as for rows: column="1" becomes 0, the first cell of the row.
                _columnAttr = int.Parse(attributes[ColumnAttr]) - 1; // DOM Start == 0
            }
            else
            {
                _columnAttr = 0;
            }
        }
        #endregion

        #region Execute
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();

            result.Source = this;
            result.IsSuccess = false;

            IHTMLElement element = null;
          
            // The element is located by tag, type and index along the DOM path; when nothing
            // matches, the failed result is returned with no entry.
            element = DOMPathSearcher.SearchElement(Document,Tag,Type,INDEX);
            

            if (element == null)
            {
                return result;
            }

            // A matched element that is not a table leaves the result failed, though the element
            // is still released below.
            if (element is IHTMLTable)
            {
                IHTMLTable tableElement = element as IHTMLTable;

                // The second argument of item is the sub-index within a matching name, and 0 takes
                // the first; the row is cast to IHTMLTableRow to reach its cells.
                IHTMLTableRow row = (IHTMLTableRow)tableElement.rows.item(_rowAttr, 0);

                if (row != null)
                {
                    IHTMLElement cell = (IHTMLElement)row.cells.item(_columnAttr, 0);

                    if (cell != null)
                    {
                        // The cell goes back to the caller through TreeNodes, so it is
                        // deliberately not released here.
                        result.TreeNodes.Add(cell);

                        result.Result.Add(ActionName, SuccessfulMessage);
                        result.IsSuccess = true;
                    }
                }

                // Release happens whether or not a cell was found.
                ComUtil.SafeReleaseComObject(row);
                ComUtil.SafeReleaseComObject(tableElement);
            }

            ComUtil.SafeReleaseComObject(element);

            return result;
        }


        #endregion
    }
}
