/*
 * Holds the start and end points of a recorded drag and writes them into the attribute dictionary
 * as four integer strings, after the base fields.
 */
using System.Collections.Generic;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAADragDrop : MSAAAction
    {
        #region Consts

        public const string ActionName = "DragDrop";
        private const string FromXAttr = "dragFromX";
        private const string FromYAttr = "dragFromY";
        private const string ToXAttr = "dragToX";
        private const string ToYAttr = "dragToY";

        #endregion

        #region Variables

        /// <summary>
        /// The coordinates are plain ints with no range check, and all four stay 0 until they are
        /// set through the properties.
        /// </summary>
        private int _fromX;
        private int _fromY;
        private int _toX;
        private int _toY;

        #endregion

        #region Properties

        public override string Name
        {
            get { return MSAADragDrop.ActionName; }
        }

        public int FromX
        {
            get { return this._fromX; }
            set { this._fromX = value; }
        }

        public int FromY
        {
            get { return this._fromY; }
            set { this._fromY = value; }
        }

        public int ToX
        {
            get { return this._toX; }
            set { this._toX = value; }
        }

        public int ToY
        {
            get { return this._toY; }
            set { this._toY = value; }
        }

        #endregion

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            // Dictionary.Add throws ArgumentException if the dictionary already holds any of these
            // keys, so each store needs a dictionary that lacks them.
            attributes.Add(FromXAttr, this._fromX.ToString());
            attributes.Add(FromYAttr, this._fromY.ToString());
            attributes.Add(ToXAttr, this._toX.ToString());
            attributes.Add(ToYAttr, this._toY.ToString());
        }
    }
}
