/*
 * Holds a custom object's id, type and attribute list, together with the HTML element it maps to
 * and the index of the window containing that element. Every member is a plain get/set accessor.
 */
using System.Collections.Generic;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public class CustomObject
    {
        private string _customObjectId;
        private string _customObjectType;
        private IHTMLElement _customElement;
        private int _customElementWindowIndex;
        private List<NameValuePair> _attributes;
        public List<NameValuePair> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public string CustomObjectId
        {
            get { return _customObjectId; }
            set { _customObjectId = value; }
        }

        public string CustomObjectType
        {
            get { return _customObjectType; }
            set { _customObjectType = value; }
        }

        public IHTMLElement CustomObjectElement
        {
            get { return _customElement; }
            set { _customElement = value; }
        }

        public int CustomObjectElementWindowIndex
        {
            get { return _customElementWindowIndex; }
            set { _customElementWindowIndex = value; }
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later changes to that list show through
        /// Attributes.
        /// </summary>
        public CustomObject(List<NameValuePair> attributes)
        {
            _attributes = attributes;
        }

        /// <summary>
        /// The parameterless form starts with an empty, non-null attribute list.
        /// </summary>
        public CustomObject()
        {
            _attributes = new List<NameValuePair>();
        }
    }
}
