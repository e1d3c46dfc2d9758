using System;
using System.Collections.Generic;
using System.Text;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using System.Text.RegularExpressions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class StringUtil
    {
        static readonly Regex normalizeSpace = new Regex(@"\s+", RegexOptions.Compiled);

        public static bool CompareIgnoreSpacesAndCase(string str1, string str2)
        {
            // Every run of whitespace becomes one space and the ends are trimmed, so "a \t b "
            // equals "A B"; a null argument makes Regex.Replace throw.
            string ss1 = normalizeSpace.Replace(str1, " ").Trim(), ss2 = normalizeSpace.Replace(str2, " ").Trim();
            return string.Compare(ss1, ss2, true) == 0;
        }


        public static List<NameValuePair> Unescape(List<NameValuePair> list)
        {
            List<NameValuePair> newList = new List<NameValuePair>();
            foreach (NameValuePair pair in list)
            {
                string name = Unescape(pair.Name);
                // Names are always decoded, but values are decoded only when they are strings;
                // other values are copied into the new list as they are.
                object value = (pair.Value is string) ? Unescape(pair.Value.ToString()) : pair.Value;
                newList.Add(new NameValuePair(name, value));
            }
            return newList;
        }

        /// <summary>
        /// Unescapes a string by converting URL escape
        /// sequences to the corresponding data characters.
        /// </summary>
        /// <param name="s">string to be unescaped</param>
        public static string Unescape(string s)
        {
            return System.Web.HttpUtility.UrlDecode(s);
        }
        public static List<string> Unescape(object[] parameterArray)
        {
            List<string> list = new List<string>();
            foreach (object obj in parameterArray)
            {
                // Null entries become empty strings, so the result always has as many items as the
                // input array.
                string value = (obj == null) ? "" : Unescape(obj.ToString());
                list.Add(value);
            }
            return(list);
        }


        public static string GetUnicodeString(string s)
        {

            StringBuilder outStr = new StringBuilder();
            foreach (char c in s)
            {
                outStr.Append("\\u");
                outStr.Append(string.Format("{0:x4}", (int)c));
            }
            return outStr.ToString();
        }

    }
}
