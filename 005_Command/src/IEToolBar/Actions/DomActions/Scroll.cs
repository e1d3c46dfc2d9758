/*
 * Replays a recorded scroll by setting an element's scrollLeft and scrollTop to saved positions.
 * The positions are kept as strings, read from and written to the attribute dictionary under the
 * keys of the same names, and parsed to integers only when Run applies them.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class Scroll : DOMAction
    {
        public const string ActionName = "Scroll";

        private const string _scrollLeftAttribute = "scrollLeft";
        private const string _scrollTopAttribute = "scrollTop";
        /// <summary>
        /// Null until loaded or set. Run needs both fields to hold integer text, because
        /// Int32.Parse throws on null or non-numeric values.
        /// </summary>
        private string _scrollLeft = null;
        private string _scrollTop = null;

        public Scroll() : base(null) { }
        public Scroll(IHTMLElement src) : base(src) { }

        public string ScrollLeft
        {
            get { return _scrollLeft; }
            set { _scrollLeft = value; }
        }

        public string ScrollTop
        {
            get { return _scrollTop; }
            set { _scrollTop = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if ((attributes == null) || (attributes.Count == 0))
                return;
            if (attributes.ContainsKey(_scrollLeftAttribute))
                ScrollLeft = attributes[_scrollLeftAttribute];
            if (attributes.ContainsKey(_scrollTopAttribute))
                ScrollTop = attributes[_scrollTopAttribute];
        }

        public override void Run()
        {
            if (Src != null)
            {
                HighLight();
                IHTMLElement2 Element = Src as IHTMLElement2;
                // The horizontal position is applied before the vertical one; if the left value
                // fails to parse, neither position is set.
                Element.scrollLeft = Int32.Parse(ScrollLeft);
                Element.scrollTop = Int32.Parse(ScrollTop);
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<String, String> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            // Add throws on a duplicate key; null positions are stored as null values.
            attributes.Add(_scrollLeftAttribute, ScrollLeft);
            attributes.Add(_scrollTopAttribute, ScrollTop);
        }

        private static ILog _logger = LogManager.GetLogger(typeof(Click));
    }
}
