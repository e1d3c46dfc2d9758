/*
 * SCRIPT: JavaScriptExecutionUtil
 *
 * NOTES: This file contains a useful utilities for execute java script function 
 * return some specific data type. 
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mshtml;
using Microsoft.JScript;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Runtime.InteropServices;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    /// <summary>
    /// Calls named JavaScript functions on an MSHTML document's script object by late binding. The
    /// results are converted into .NET values: raw objects, booleans, strings, element lists,
    /// name/value pairs, JsObject trees, or an encoded string.
    /// </summary>
    class JavaScriptExecutionUtil
    {
        /// <summary>
        /// Sentinel returned by ExecJavaScriptFunction when the call throws, so callers can tell a
        /// failed call from an empty result by comparing against it.
        /// </summary>
        public static string EXECUTE_JS_FUNCTION_FAILED = "Execute JS Function Failed.";
        private static readonly ILog _logger = LogManager.GetLogger(typeof(JavaScriptExecutionUtil));

        /// <summary>
        /// Works like ExecJavaScriptFunctionForObject, but passes the function's result through the
        /// page's webdom_convertJsObjectToBHOAcceptableObject function and parses that into a
        /// JsObject tree with ParseRawJsObject. The page must define that converter, or the second
        /// invoke throws. Returns null for a null document or function name; call failures are
        /// logged and rethrown.
        /// </summary>
        public static JsObject ExecJavaScriptFunctionReturnJsObject(IHTMLDocument2 document, string functionName, Object parameters)
        {
            if (document == null || functionName == null)
                return null;

            // The script object is a COM reference, released in the finally block on both success
            // and failure.
            Object script = document.Script;
            List<Object> paramList = new List<object>();
            // Argument rules: an ArrayObject becomes one argument, and an object[] supplies one
            // argument per element. Any other non-null value adds no arguments.
            if (parameters != null)
            {
                if (parameters is ArrayObject)
                {
                    paramList.Add(parameters);
                }
                else if (parameters is Array)
                {
                    object[] parameterList = parameters as object[];

                    for (int i = 0; i < parameterList.Length; i++)
                    {
                        if (parameterList[i] is string)
                        {
                            string item = parameterList[i] as string;

                            // A string in brackets is an encoded array, the format
                            // ExecJavaScriptFunction produces. The brackets are stripped, the text
                            // is split on commas, each piece is URL-unescaped, and the pieces
                            // become a JScript array. For example, "[a%2Cb,c]" splits into "a%2Cb"
                            // and "c", which unescape to ["a,b", "c"]; escaped commas let elements
                            // contain commas.
                            if (item != null && item.StartsWith("[") && item.EndsWith("]"))
                            {
                                item = item.Substring(1);
                                item = item.Substring(0, item.Length - 1);

                                // "[]" leaves an empty string, which splits into one empty-string
                                // element rather than an empty array.
                                string[] arrayElements = item.Split(",".ToCharArray());
                                for (int j = 0; j < arrayElements.Length; j++)
                                {
                                    arrayElements[j] = System.Uri.UnescapeDataString(arrayElements[j]);
                                }
                                ArrayObject paramArray = GlobalObject.Array.ConstructArray(arrayElements);

                                try
                                {
                                    paramList.Add(paramArray);
                                }
                                catch (System.Exception e)
                                {
                                    _logger.Debug(e.Message, e);
                                }
                            }
                            else
                                paramList.Add(parameterList[i]);
                        }
                        else
                            paramList.Add(parameterList[i]);
                    }
                }
            }

            JsObject retJsObj = null;
            try
            {
                // Uses IReflect when the COM object exposes it, so the script engine resolves the
                // member, and falls back to the runtime type otherwise.
                Object ret =
                    (script as IReflect ?? script.GetType()).InvokeMember(
                    functionName,
                    BindingFlags.InvokeMethod,
                    null,
                    script,
                    paramList.ToArray(), null, null, null);
                // Page script converts the raw return into the type/value shape that
                // ParseRawJsObject reads.
                Object ret2 = (script as IReflect ?? script.GetType()).InvokeMember(
                    "webdom_convertJsObjectToBHOAcceptableObject",
                    BindingFlags.InvokeMethod,
                    null,
                    script,
                    new object[] { ret }, null, null, null);
                retJsObj = ParseRawJsObject(ret2);
                
            }
            catch (System.Exception e)
            {
                
                _logger.Error("Call JavaScript Function " + functionName + " failed.", e);
                throw e;
            }
            finally
            {
                ComInterop.ComUtil.SafeReleaseComObject(script); 
            }

            return retJsObj;
        }

        /// <summary>
        /// Turns a script object with type and value properties into a JsObject, recursing through
        /// arrays and objects; null or DBNull input gives null. For arrays, each element of value
        /// is parsed into a List&lt;JsObject&gt;, which stays empty if value cannot be read as an
        /// array.
        /// </summary>
        public static JsObject ParseRawJsObject(Object rawObj)
        {
            JsObject jsObj = null;

            if (rawObj != null && !(rawObj is DBNull))
            {
                jsObj = new JsObject();
                jsObj.Type = ArrayUtil.GetPropertyValue(rawObj, "type").ToString();
                if (jsObj.isArray())
                {
                    List<JsObject> retlist = new List<JsObject>();
                    object innerEle = ArrayUtil.GetPropertyValue(rawObj, "value");
                    object[] innerEleArr = ArrayUtil.GetObjectArrayFromCOMObjectArray(innerEle);

                    if (innerEleArr != null)
                    {

                        foreach (object obj in innerEleArr)
                        {
                            retlist.Add(ParseRawJsObject(obj));
                        }
                    }
                    jsObj.Value = retlist;
                }
                else if (jsObj.isObject())
                {
                    // An object value is either a DOM element, kept as it is, or a flat array of
                    // alternating keys and raw values.
                    object obj = ArrayUtil.GetPropertyValue(rawObj, "value");
                    if (obj is IHTMLElement)
                    {
                        jsObj.Value = obj as IHTMLElement;
                    }
                    else
                    {
                        Dictionary<string, JsObject> innerRetlist = new Dictionary<string, JsObject>();
                        
                        object[] elemArr = ArrayUtil.GetObjectArrayFromCOMObjectArray(obj);
                        // Pairs are read two at a time. An odd-length array yields an empty
                        // dictionary, and a repeated key makes Dictionary.Add throw. Example:
                        // ["id", r1, "name", r2] gives {"id": Parse(r1), "name": Parse(r2)}.
                        if (elemArr != null && elemArr.Length % 2 == 0)
                        {
                            for (int i = 0; i < elemArr.Length - 1; i = i + 2)
                            {
                                innerRetlist.Add(elemArr[i].ToString(), ParseRawJsObject(elemArr[i + 1]));
                            }
                        }
                        jsObj.Value = innerRetlist;
                    }                    
                }
                else
                {
                    jsObj.Value = ArrayUtil.GetPropertyValue(rawObj, "value");
                    // A string-typed value that comes back null is normalized to "".
                    if (jsObj.isString() && jsObj.Value == null)
                    {
                        jsObj.Value = "";
                    }
                }
            }

            return jsObj;
        }

        /// <summary>
        /// Calls functionName on the document's script object with the same argument conversion as
        /// ExecJavaScriptFunctionReturnJsObject and returns the raw COM result, or null for a null
        /// document or function name. The typed helpers below build on it.
        /// </summary>
        public static Object ExecJavaScriptFunctionForObject(IHTMLDocument2 document, string functionName, Object parameters)
        {
            if (document == null || functionName == null)
                return null;

            Object script = document.Script;

            List<Object> paramList = new List<object>();

            if (parameters != null)
            {
                if (parameters is ArrayObject)
                {
                    paramList.Add(parameters);
                }
                else if (parameters is Array)
                {
                    object[] parameterList = parameters as object[];

                    for (int i = 0; i < parameterList.Length; i++)
                    {
                        if (parameterList[i] is string)
                        {
                            string item = parameterList[i] as string;

                            if (item != null && item.StartsWith("[") && item.EndsWith("]"))
                            {
                                item = item.Substring(1);
                                item = item.Substring(0, item.Length - 1);

                                string[] arrayElements = item.Split(",".ToCharArray());
                                for (int j = 0; j < arrayElements.Length; j++)
                                {
                                    arrayElements[j] = System.Uri.UnescapeDataString(arrayElements[j]);
                                }
                                ArrayObject paramArray = GlobalObject.Array.ConstructArray(arrayElements);

                                try
                                {
                                    paramList.Add(paramArray);
                                }
                                catch (System.Exception e)
                                {
                                    _logger.Debug(e.Message, e);
                                }
                            }
                            else
                                paramList.Add(parameterList[i]);
                        }
                        else
                            paramList.Add(parameterList[i]);
                    }
                }
            }

            Object obj = null;
            
            try
            {
                
                obj =
                    (script as IReflect ?? script.GetType()).InvokeMember(
                    functionName,
                    BindingFlags.InvokeMethod,
                    null,
                    script,
                    paramList.ToArray(), null, null, null);
            }
            catch (System.Exception e)
            {
                _logger.Error("Call JavaScript Function " + functionName + " failed.", e);
                throw e;
            }
            finally
            {
                ComInterop.ComUtil.SafeReleaseComObject(script);
            }

            return obj;
        }

        /// <summary>
        /// Returns true only when the result's text parses as a Boolean true, such as "True" or
        /// "true". Null, DBNull, unparsable text and any exception from the call all give false.
        /// </summary>
        public static bool ExecJavaScriptFunctionReturnBool(IHTMLDocument2 document, string functionName, Object parameters)
        {
            try
            {
                Object obj = ExecJavaScriptFunctionForObject(document, functionName, parameters);
                return obj == null || obj is DBNull ? false : bool.Parse(obj.ToString());
            }
            catch (System.Exception e)
            {
                _logger.Debug(DebugUtil.GetStack(), e);
            }
            return false;
        }

        /// <summary>
        /// Null or DBNull results give null; otherwise the array is converted with
        /// ArrayUtil.ConvertToNameValuePair. Exceptions from the call propagate.
        /// </summary>
        public static List<NameValuePair> ExecJavaScriptFunctionReturnNameValuePairList(IHTMLDocument2 document, string functionName, Object parameters)
        {
            Object obj = ExecJavaScriptFunctionForObject(document, functionName, parameters);
            object[] arr = obj == null || obj is DBNull ? null : ArrayUtil.GetObjectArrayFromCOMObjectArray(obj);

            if (arr != null)
            {
                List<NameValuePair> nameValueList = ArrayUtil.ConvertToNameValuePair(arr);                
                return nameValueList;
            }

            return null;
        }

        /// <summary>
        /// Wraps the name/value list in a CustomObject, returning null when the list is null;
        /// exceptions propagate as in the list method.
        /// </summary>
        public static CustomObject ExecJavaScriptFunctionReturnCustomObject(IHTMLDocument2 document, string functionName, Object parameters)
        {
            List<NameValuePair> nameValues = ExecJavaScriptFunctionReturnNameValuePairList(document, functionName, parameters);
            if (nameValues != null)
            {
                return new CustomObject(nameValues);
            }

            return null;
        }

        /// <summary>
        /// Null or DBNull gives null, any other result its ToString text; exceptions from the call
        /// propagate.
        /// </summary>
        public static string ExecJavaScriptFunctionReturnString(IHTMLDocument2 document, string functionName, Object parameters)
        {
            Object obj = ExecJavaScriptFunctionForObject(document, functionName, parameters);
            if (obj != null && !(obj is DBNull))
            {
                return obj.ToString();
            }

            return null;
        }

        /// <summary>
        /// Only array results produce a list. Each element is cast with as, so entries that are not
        /// elements become null items. Non-array, null or DBNull results and any exception give
        /// null.
        /// </summary>
        public static List<IHTMLElement> ExecJavaScriptFunctionReturnElements(IHTMLDocument2 document, string functionName, Object parameters)
        {
            try
            {
                Object obj = ExecJavaScriptFunctionForObject(document, functionName, parameters);
                if (obj != null && !(obj is DBNull))
                {
                    if (ArrayUtil.IsArray(obj))
                    {
                        List<IHTMLElement> ret = new List<IHTMLElement>();
                        object[] objs = ArrayUtil.GetObjectArrayFromCOMObjectArray(obj);
                        foreach (object o in objs)
                        {

                            ret.Add(o as IHTMLElement);
                        }

                        return ret;
                    }
                }
            }
            catch (System.Exception e)
            {
                _logger.Debug(e);
            }
            return null;
        }


        /// <summary>
        /// Returns the result as text: "" for a null document, function name or result, and the
        /// failure sentinel when the call throws. Otherwise the text is returned after
        /// RemoveOpenScriptAttributes is applied.
        /// </summary>
        public static string ExecJavaScriptFunction(IHTMLDocument2 document, string functionName, Object parameters)
        {
            _logger.Debug("execute function:" + functionName);
            String ret = "";
            if (document == null || functionName == null)
                return ret;

            try
            {
                Object obj = ExecJavaScriptFunctionForObject(document, functionName, parameters);
                if (obj != null)
                {

                    object[] objArr = null;
                    // Arrays are encoded as "[e1,e2,...]" with each element URL-escaped and null
                    // elements written empty, the same format the bracket parsing in the argument
                    // conversion reads back. Example: ["a,b", null, "c"] becomes "[a%2Cb,,c]".
                    if (ArrayUtil.IsArray(obj, out objArr))
                    {
                        int counter = 0;
                        foreach (Object o in objArr)
                        {
                            ret += System.Uri.EscapeDataString(o == null ? "" : o.ToString());
                            if ((++counter) < objArr.Length) ret += ",";
                            // The brackets are added inside the loop, on the last element, so an
                            // empty array leaves ret as "" with no brackets.
                            if (counter == objArr.Length) ret = "[" + ret + "]";
                        }
                    }
                    else
                    {
                        ret = obj.ToString();
                    }
                }

            }
            catch (System.Exception e)
            {

                _logger.Debug("ExecJavaScriptFunction", e);
                // The sentinel is returned directly and does not pass through
                // RemoveOpenScriptAttributes.
                return EXECUTE_JS_FUNCTION_FAILED;
            }

            return DOMPathNode.RemoveOpenScriptAttributes(ret);           
        }

    }
}
