using System;
using System.Collections.Generic;
using System.Linq;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    /// <summary>
    /// A JavaScript value read from a page: a Type string and a raw Value. The getters cast Value
    /// directly, so asking for the wrong shape throws InvalidCastException.
    /// </summary>
    public class JsObject
    {
        private String _type;
        private Object _value;

        public String Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public Object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Judge whether this JsObject is Array
        /// </summary>
        /// <returns></returns>
        public bool isArray()
        {
            // The type tests are case-insensitive substring matches, so a Type of "StringArray"
            // passes both isArray and isString.
            return _type != null && _type.ToLower().Contains("array");
        }

         /// <summary>
        /// Judge whether this JsObject is String
        /// </summary>
        /// <returns></returns>
        public bool isString()
        {
            return _type != null && _type.ToLower().Contains("string");
        }

        /// <summary>
        /// Judge whether this JsObject is Object
        /// </summary>
        /// <returns></returns>
        public bool isObject()
        {
            return _type != null && _type.ToLower().Contains("object");
        }

        /// <summary>
        /// Judge whether this JsObject is HTML element
        /// </summary>
        /// <returns></returns>
        public bool isHTMLElement()
        {
            // Decided by the runtime value, not by Type.
            return _value is IHTMLElement;
        }

        /// <summary>
        /// Get the properties of the JsObject.The map structure's key is property's name,the map structure's value is property's value(JsObject).
        /// </summary>
        /// <returns></returns>
        public Dictionary<string,JsObject> getProperties()
        {
            // A null Value gives null here, and then getProperty and hasProperty throw
            // NullReferenceException.
            return (Dictionary<string, JsObject>)_value;
        }

        /// <summary>
        /// Get the property by name,The return value type is JsObject.
        /// </summary>
        /// <param name="name">property name</param>
        /// <returns>jsobject</returns>
        public JsObject getProperty(String name)
        {
            // A missing name throws KeyNotFoundException; check with hasProperty first.
            return getProperties()[name];
        }

        /// <summary>
        /// Judge whether JsObject has specified property.
        /// </summary>
        /// <param name="name">property name</param>
        /// <returns></returns>
        public bool hasProperty(String name)
        {
            return getProperties().ContainsKey(name);
        }

        /// <summary>
        /// Get the array of the JsObject.Each value in the list is JsObject.
        /// </summary>
        /// <returns></returns>
        public List<JsObject> getArray()
        {
            return (List<JsObject>)_value;
        }

        /// <summary>
        /// Get the string value of the JsObject
        /// </summary>
        /// <returns>String Value</returns>
        public string getString()
        {
            return (string)_value;
        }

         /// <summary>
        /// Get the integer value of the JsObject
        /// </summary>
        /// <returns>integer Value</returns>
        public int getInteger()
        {
            // Unboxing needs exactly an int; a boxed long or double throws.
            return (int)_value;
        }

        /// <summary>
        /// Get the HTML Element of the JsObject
        /// </summary>
        /// <returns>HTML Element</returns>
        public IHTMLElement getHTMLElement()
        {
            return (IHTMLElement)_value;
        }

    }
}
