/*
 * Treats an accessible object with the Table role as a grid by grouping its children into rows by
 * their top screen coordinate. GetCells builds the grid on first use and caches it; row count,
 * column count and cell lookup all read that cache. A non-table role or a missing child list gives
 * null cells, a row count of -1 and empty lookups.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension
{
    public class MSAATable : MSAAObject
    {
        private List<List<MSAAObject>> _cells;
        /// <summary>
        /// -1 means not counted yet. It stays -1 while GetCells returns null, so the count is
        /// retried on the next call.
        /// </summary>
        private int _rowCount = -1;

        /// <summary>
        /// Only the IAccessible and child ID are copied. The source's cached role, handle and HTML
        /// element are not carried over.
        /// </summary>
        public MSAATable(MSAAObject obj)
            : base(obj.IAcc, obj.ChildID)
        {
        }

        public int GetRowCount()
        {
            if (_rowCount == -1)
            {
                List<List<MSAAObject>> cellList = GetCells();
                if (cellList != null)
                {
                    _rowCount = cellList.Count;
                }
            }
            return _rowCount;
        }

        public int GetColCount(int rowIndex)
        {
            List<List<MSAAObject>> cellList = GetCells();
            if (cellList != null && rowIndex >= 0 && rowIndex < cellList.Count)
            {
                return cellList[rowIndex].Count;
            }
            return 0;
        }

        public List<List<MSAAObject>> GetCells()
        {
            // The role is checked on every call, before the cached grid is returned.
            if (GetRole() != AccRole.RoleType.Table)
                return null;

            //-------if not null, return directly-------------------
            if (_cells == null)
            {
                //lazy load
                MSAAObject[] chs = GetChildren();
                if (chs != null)
                {
                    _cells = new List<List<MSAAObject>>();
                    int rowIndex = 0;
                    int lastTop = -1;

                    for (int i = 0; i < chs.Length; ++i)
                    {
                        MSAAObject obj = chs[i];
                        System.Drawing.Rectangle rect = obj.GetRect();
                        int curTop = rect.Top;
                        // A new row starts whenever a child's top is greater than the previous
                        // child's top. Tops 10, 10, 30, 30, 50 give rows [0, 1], [2, 3], [4]. A
                        // child whose top is lower than the previous one stays in the current row.
                        if (i > 0 && curTop > lastTop)
                        {
                            rowIndex++;
                        }
                        lastTop = curTop;
                        if (_cells.Count <= rowIndex)
                        {
                            _cells.Add(new List<MSAAObject>());
                        }
                        _cells[rowIndex].Add(obj);
                    }
                }
            }
            return _cells;
        }

        public MSAAObject GetCell(int rowIndex, int colIndex)
        {
            if (rowIndex >= 0 && colIndex >= 0)
            {
                List<List<MSAAObject>> cellList = GetCells();
                if (cellList != null && rowIndex < cellList.Count)
                {
                    List<MSAAObject> rowList = cellList[rowIndex];
                    if (colIndex < rowList.Count)
                    {
                        return rowList[colIndex];
                    }
                }
            }
            return null;
        }
    }
}
