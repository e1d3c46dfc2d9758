/*
 * Finds a table by tag, type and index, then returns the nth element with a given tag inside one
 * of its cells. Row, column and element index arrive 1-based and are turned into 0-based indexes
 * on load. On success, the element goes into result.TreeNodes with a success message. The COM
 * wrappers for collection, cell, row, table and the found element are released through ComUtil
 * before returning, whether or not a match was found.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class GetElementInCellCommand : DOMCommand
    {
        public const string ActionName = "GetElementInCell";

        private static ILog _logger = LogManager.GetLogger(typeof(GetElementInCellCommand));

        const string RowAttr = "row";
        const string ColumnAttr = "column";
        const string ElementTagAttr = "elementTag";
        const string ElementIndexAttr = "elementIndex";

        /// <summary>
        /// 0-based row index; a missing "row" attribute gives 0, the same as "row" = "1".
        /// </summary>
        int _rowAttr;
        int _columnAttr;
        string _elementTagAttr;
        int _elementIndexAttr;

        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Each number is reduced by 1, so "row" = "3" selects rows item 2. A value of "0" becomes
        /// -1 and is passed to item unchanged. Int32.Parse throws on non-numeric text.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(RowAttr))
            {
                // IHTMLTable.rows collection starts with 0
                _rowAttr = Int32.Parse(attributes[RowAttr]) - 1;
            }
            else
            {
                _rowAttr = 0;
            }

            if (attributes.ContainsKey(ColumnAttr))
            {
                _columnAttr = Int32.Parse(attributes[ColumnAttr]) - 1;
            }
            else
            {
                _columnAttr = 0;
            }

            if (attributes.ContainsKey(ElementTagAttr))
            {
                _elementTagAttr = attributes[ElementTagAttr];
            }
            else
            {
                // With no tag given, "" is passed to getElementsByTagName as is.
                _elementTagAttr = "";
            }

            if (attributes.ContainsKey(ElementIndexAttr))
            {
                // For example, "elementIndex" = "2" selects the second matching element in the
                // cell.
                _elementIndexAttr = Int32.Parse(attributes[ElementIndexAttr]) - 1;
            }
            else
            {
                _elementIndexAttr = 0;
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            IHTMLElement element = null;

            //find current current element
            element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);

            // Tag, Type and INDEX come from the DOMCommand base. A failed lookup returns with
            // IsSuccess false.
            if (element == null)
            {
                return result;
            }

            // An element that is not a table leaves the result failed, and only the element itself
            // is released.
            if (element is IHTMLTable)
            {
                IHTMLTable table = element as IHTMLTable;

                IHTMLTableRow row = (IHTMLTableRow)table.rows.item(_rowAttr, 0);

                if (row != null)
                {
                    IHTMLElement2 cell = (IHTMLElement2)row.cells.item(_columnAttr, 0);

                    if (cell != null)
                    {
                        // Searches all descendants of the cell by tag name, not only its direct
                        // children.
                        IHTMLElementCollection collection = cell.getElementsByTagName(_elementTagAttr);

                        if (collection != null && collection.length > 0)
                        {
                            IHTMLElement resultElement = (IHTMLElement)collection.item(_elementIndexAttr, 0);

                            if (resultElement != null)
                            {
                                // The found element is handed back through TreeNodes and is not
                                // released here, unlike the wrappers around it.
                                result.TreeNodes.Add(resultElement);

                                result.Result.Add(ActionName, SuccessfulMessage);

                                result.IsSuccess = true;
                            }
                        }

                        // Released in reverse order of acquisition: collection, cell, row, table,
                        // then the element.
                        ComUtil.SafeReleaseComObject(collection);
                    }

                    ComUtil.SafeReleaseComObject(cell);
                }

                ComUtil.SafeReleaseComObject(row);

                ComUtil.SafeReleaseComObject(table);
            }

            ComUtil.SafeReleaseComObject(element);

            return result;
        }
    }
}
