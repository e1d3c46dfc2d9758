/*
 * Reads array-like objects through late-bound property access and converts plain object arrays
 * into typed lists. GetPropertyValue is the one reflection primitive that the rest of the file
 * shares. The IsArray overloads and GetObjectArrayFromCOMObjectArray use it to read a "length"
 * property and then properties named "0", "1" and so on. They differ in whether they keep the
 * values and in how they report a failure. The two Convert methods reshape a plain object array
 * into name/value pairs or into HTML elements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using mshtml;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class ArrayUtil
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ArrayUtil));

        public static List<NameValuePair> ConvertToNameValuePair(object[] nameValuePairArray)
        {
            List<NameValuePair> result = new List<NameValuePair>();

            // Null or odd-length input gives an empty list; for example {"a", 1, "b", 2} becomes
            // (a,1) and (b,2). A null name throws from ToString.
            if (nameValuePairArray != null && nameValuePairArray.Length % 2 == 0)
            {
                for (int i = 0; i < nameValuePairArray.Length - 1; i += 2)
                {
                    string name = nameValuePairArray[i].ToString();
                    object value = nameValuePairArray[i + 1];

                    result.Add(new NameValuePair(name, value));
                }
            }
            return result;
        }

        public static List<IHTMLElement> ConvertToIHTMLElement(object[] htmlElementArray)
        {
            List<IHTMLElement> result = new List<IHTMLElement>();

            if (htmlElementArray != null)
            {
                for (int i = 0; i < htmlElementArray.Length; i++)
                {
                    object tmpElement = htmlElementArray[i];
                    // The as cast yields null for an entry that is not an element, so the list
                    // keeps the input's length and positions.
                    result.Add(tmpElement as IHTMLElement);
                }
            }
            return result;
        }

        public static bool IsArray(object comObj)
        {
            try
            {
                // A null object makes GetPropertyValue throw, and the catch turns that into false,
                // as it does for any index that cannot be read.
                object length = GetPropertyValue(comObj, "length");
                if (length == null)
                    return false;

                // Elements are read only to prove each index exists; a length of 0 returns true.
                int l = Convert.ToInt32(length);
                for (int i = 0; i < l; i++)
                {
                    //check if the element of array have been inited,if not throw excpetion
                    object t = null;
                    t = GetPropertyValue(comObj, i.ToString());
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public static bool IsArray(object comObject, out  object[] objectArray)
        {
            object[] objArray = null;
            try
            {
                //added because of bool type not support length property
                if (comObject != null && comObject.GetType() == typeof(bool))
                {
                    objectArray = null;
                    return false;
                }

                // Probes the same way as the one-argument overload but keeps the values;
                // objectArray is null whenever false is returned.
                object length = GetPropertyValue(comObject, "length");
                if (length == null)
                {
                    objectArray = null;
                    return false;
                }

                int l = Convert.ToInt32(length);
                objArray = new object[l];

                for (int i = 0; i < l; i++)
                {
                    objArray[i] = GetPropertyValue(comObject, i.ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
                objectArray = null;
                return false;
            }
            objectArray = objArray;
            return true;
        }

        public static object[] GetObjectArrayFromCOMObjectArray(object comObject)
        {
            object[] objArray = null;

            try
            {
                // Returns null when length is null or cannot be read; if an element read fails,
                // the partly filled array is returned, for example length 3 with index 2 failing
                // gives two values and a trailing null.
                object length = GetPropertyValue(comObject, "length");
                if (length == null)
                    return null;

                int l = Convert.ToInt32(length);
                objArray = new object[l];

                for (int i = 0; i < l; i++)
                {
                    objArray[i] = GetPropertyValue(comObject, i.ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return objArray;
        }

        public static object GetPropertyValue(object dispObject, string property)
        {
            object obj = null;
            try
            {
                // Looks members up through the object's own IReflect implementation when it has
                // one, and otherwise through its runtime type; a null object throws here.
                IReflect typeObject = dispObject as IReflect ?? dispObject.GetType();
                //throw exception for unattributed property
                obj = typeObject.InvokeMember(property, BindingFlags.GetProperty, null, dispObject, null, null, null, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (obj);
        }
    }
}
