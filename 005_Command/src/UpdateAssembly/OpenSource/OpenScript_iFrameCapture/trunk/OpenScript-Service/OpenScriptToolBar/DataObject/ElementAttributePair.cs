/*
 * Pairs an arbitrary element object with a name-to-value dictionary of its attributes. The
 * constructor stores both references as given, and either can be replaced through its property.
 */
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public class ElementAttributePair
    {
        private object _element;
        private Dictionary<string, string> _attributes;

        public ElementAttributePair(object element, Dictionary<string, string> attributes)
        {
            _element = element;
            _attributes = attributes;
        }

        public object Element
        {
            get { return _element; }
            set { _element = value; }
        }

        public Dictionary<string, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }
    }
}
