/*
 * Finds the rows of a table whose cell in a chosen column has a given text and returns their
 * 1-based row numbers as a comma-terminated string. LoadFieldsFromDictionary converts the 1-based
 * "column" value to a 0-based index and defaults the text and the trim flag to empty strings.
 * Execute locates the table with the Tag, Type and INDEX search, walks table.rows in order, and
 * compares each row's cell text, trimmed if requested. COM objects for cells, rows and the table
 * are released as it goes.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using System.Collections;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetRowIndexByColumnValueCommand : DOMCommand
    {
        public const string ActionName = "GetRowIndexByColumnValue";
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetRowIndexByColumnValueCommand));

        const string ColumnAttr = "column";
        const string TextAttr = "text";
        /// <summary>
        /// Trimming happens only when this key's value is exactly "true"; "True" or "yes" leave the
        /// cell text untrimmed.
        /// </summary>
        const string IsTriimAttr = "isTrim";
        private int _columnAttr;
        private string _textAttr;
        private string _isTrimAttr;

        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(ColumnAttr))
            {
                // Example: "column" = "2" gives index 1, the second cell. A missing key means the
                // first column, and a non-numeric value makes Int32.Parse throw.
                _columnAttr = System.Int32.Parse(attributes[ColumnAttr]) - 1; //-1 because array starts at 0
            }
            else
            {
                _columnAttr = 0;
            }

            if (attributes.ContainsKey(TextAttr))
            {
                _textAttr = attributes[TextAttr];
            }
            else
            {
                _textAttr = "";
            }
            if (attributes.ContainsKey(IsTriimAttr))
            {
                _isTrimAttr = attributes[IsTriimAttr];
            }
            else
            {
                _isTrimAttr = "";
            }
        }

        public override Result.ResultBase Execute()
        {
            Result.ResultBase result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            List<int> rows = new List<int>();
            IHTMLElement srcElement = null;

            // If no element is found, a failure is returned before any scanning.
            srcElement = DOMPath.DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            if (srcElement == null)
            {
                return result;
            }

            // A found element that is not an IHTMLTable skips the scan, yet the method still ends
            // with IsSuccess true and an empty string.
            if (srcElement is IHTMLTable)
            {
                int i = 0;
                IHTMLTable table = srcElement as IHTMLTable;
                foreach (object o in (IEnumerable)table.rows)
                {
                    IHTMLTableRow row = (IHTMLTableRow)o;

                    if (row != null)
                    {
                        // Any row with too few cells for the column aborts the whole call as a
                        // failure and discards matches already found. This includes a column value
                        // of 0 or less, which gives a negative index. Example: column 3 against a
                        // row with two cells.
                        if (_columnAttr < 0 || _columnAttr >= row.cells.length)
                        {
                            ComUtil.SafeReleaseComObject(row);
                            ComUtil.SafeReleaseComObject(table);
                            ComUtil.SafeReleaseComObject(srcElement);
                            return result;
                        }
                        IHTMLElement cell = (IHTMLElement)row.cells.item(_columnAttr,0);

                        string cellValue = DOMPath.DOMPathSearcher.GetTableText(cell);
                        if (_isTrimAttr == "true")
                        {
                            // Only the cell text is trimmed; the wanted text is compared as given,
                            // so a cell " Total " matches "Total" but not " Total".
                            string trimCellValue = cellValue.Trim();
                            if (trimCellValue == _textAttr)
                            {
                                // Row numbers are 1-based: a match in the first examined row adds
                                // 1.
                                rows.Add(i + 1);
                            }
                        }
                        else
                        {
                            if (cellValue == _textAttr)
                            {
                                rows.Add(i + 1);
                            }
                        }

                        // i advances only for non-null rows, so the numbers count rows actually
                        // examined, including any header rows that table.rows contains.
                        i++;
                        ComUtil.SafeReleaseComObject(cell);
                    }
                    ComUtil.SafeReleaseComObject(row);
                }
                ComUtil.SafeReleaseComObject(table);
            }
            ComUtil.SafeReleaseComObject(srcElement);
            string rowIndexes = "";
            foreach (int i in rows.ToArray())
            {

                // Each index is followed by a comma: matches in rows 2 and 5 give "2,5,", and no
                // match gives an empty string that is still reported as success.
                rowIndexes +=i + ",";
            }

            result.IsSuccess = true;
            result.Result.Add(ActionName, rowIndexes);
            return result;


        }
    }
}
