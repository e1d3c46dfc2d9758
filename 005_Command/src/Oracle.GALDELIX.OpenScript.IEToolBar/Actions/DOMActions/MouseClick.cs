/*
 * Replays a click at a recorded point inside the element rather than at its centre. Offsets from
 * the element's top left and screen coordinates are read from and written to the action's
 * attribute dictionary. The offsets adjust the point that Click passes to PerformClick, so Click's
 * position check and event-based fallback still apply.
 */
using System.Collections.Generic;
using mshtml;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    public class MouseClick : Click
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MouseClick));
        public const string ActionName = "MouseClick";
        public const string OffsetXAttr = "offsetX";
        public const string OffsetYAttr = "offsetY";
        public const string ScreenXAttr = "screenX";
        public const string ScreenYAttr = "screenY";

        /// <summary>
        /// Each value stays 1 when its attribute is absent from the loaded dictionary.
        /// </summary>
        double _offsetX = 1;
        double _offsetY = 1;
        double _screenX = 1;
        double _screenY = 1;

        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public double OffsetX
        {
            get { return _offsetX; }
            set { _offsetX = value; }
        }
        public double OffsetY
        {
            get { return _offsetY; }
            set { _offsetY = value; }
        }
        public double ScreenX
        {
            get { return _screenX; }
            set { _screenX = value; }
        }

        public double ScreenY
        {
            get { return _screenY; }
            set { _screenY = value; }
        }

        public MouseClick() : base(null) { }
        public MouseClick(IHTMLElement src) : base(src) { }

        /// <summary>
        /// Reads only the keys that are present. double.Parse uses the current culture and throws
        /// on text it cannot parse.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(OffsetXAttr))
            {
                _offsetX = double.Parse(attributes[OffsetXAttr]);
            }
            if (attributes.ContainsKey(OffsetYAttr))
            {
                _offsetY = double.Parse(attributes[OffsetYAttr]);
            }
            if (attributes.ContainsKey(ScreenXAttr))
            {
                _screenX = double.Parse(attributes[ScreenXAttr]);
            }
            if (attributes.ContainsKey(ScreenYAttr))
            {
                _screenY = double.Parse(attributes[ScreenYAttr]);
            }
        }

        // x, y: the element's centre in its document window; the recorded offsets are from its top left
        protected override bool PerformClick(System.IntPtr handle, int x, int y)
        {
            // Example: an element 100 by 40 with centre (300, 120) and offsets (10, 5) is clicked
            // at 300 - 50 + 10 = 260 and 120 - 20 + 5 = 105. Fractional offsets are truncated
            // toward zero.
            return base.PerformClick(handle, x - Src.offsetWidth / 2 + (int)_offsetX, y - Src.offsetHeight / 2 + (int)_offsetY);
        }

        /// <summary>
        /// Writes the four coordinates after the base fields in the current culture's number
        /// format, which matches the parsing in LoadFieldsFromDictionary.
        /// </summary>
        public override void StoreFieldsToDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);           
            attributes.Add(OffsetXAttr, _offsetX.ToString());
            attributes.Add(OffsetYAttr, _offsetY.ToString());
            attributes.Add(ScreenXAttr, _screenX.ToString());
            attributes.Add(ScreenYAttr, _screenY.ToString());
        }
    }
}
