/*
 * Keeps a process-wide table of URL rewrite rules read from XML. Each URL element under a URLs
 * root supplies a regular expression pattern and its replacement text. MatchUrl returns the
 * replacement of the first pattern that matches a given URL. IsURLFilter returns false for
 * malformed XML, while Load lets the parse exception escape.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using log4net;
using System.Text.RegularExpressions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    class URLModifier
    {
        public static string ROOT_TAG = "URLs";
        public static string URL_TAG = "URL";
        public static string ID_ATTR = "id";
        public static string PATTERN_ATTR = "pattern";
        public static string REPLACEMENT_ATTR = "replacement";
        /// <summary>
        /// Shared by all callers. Load only adds to it and never clears it, so for a repeated
        /// pattern the first replacement loaded is kept.
        /// </summary>
        public static Dictionary<string, string> Filters = new Dictionary<string, string>();

        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(URLModifier));

        /// <summary>
        /// Returns true only when the text parses and the root element is named exactly "URLs",
        /// with case mattering. Parse errors are logged and give false. With XmlResolver null,
        /// external resources are not fetched.
        /// </summary>
        public static bool IsURLFilter(string xml) {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // Encoding.UTF8 is reached through the ASCIIEncoding type, so the text is encoded as
            // UTF-8, not ASCII.
            byte[] data = System.Text.ASCIIEncoding.UTF8.GetBytes(xml);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
            try
            {
                document.Load(ms);
            }
            catch (Exception e)
            {
                _logger.Debug("URLModifier format error.", e);
                return false;
            }
            XmlNode root = document.DocumentElement;
            if (root.Name.Equals(ROOT_TAG)) {
                return true;  
            }
            return false;
        }
        public static void Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            byte[] data = System.Text.ASCIIEncoding.UTF8.GetBytes(xml);
            System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
            document.Load(ms);
            XmlNode root = document.DocumentElement;
            if (root.Name.Equals(ROOT_TAG))
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.Name.Equals(URL_TAG))
                    {
                        string pattern = null; ;
                        string replacement = null;
                        // Attribute names are lowercased before comparison, so "Pattern" also
                        // counts, while element names must match exactly. A URL element missing
                        // either attribute adds nothing.
                        foreach (XmlAttribute attribute in node.Attributes)
                        {
                            if (PATTERN_ATTR.Equals(attribute.Name.ToLower())) 
                                pattern = attribute.Value;
                            else if (REPLACEMENT_ATTR.Equals(attribute.Name.ToLower())) 
                                replacement = attribute.Value;
                        }
                        if (pattern != null && replacement != null && !Filters.ContainsKey(pattern))
                            Filters.Add(pattern, replacement);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the stored replacement text itself, not a rewritten URL. A null URL or no match
        /// gives null. Regex.Match searches anywhere in the string, so the pattern "login" mapped
        /// to "L" returns "L" for "/app/login.jsp". Patterns are tried in the dictionary's
        /// enumeration order.
        /// </summary>
        public static string MatchUrl(string URL)
        {
            if (URL == null) return null;
            foreach (string key in Filters.Keys)
            {
                Regex rg = new Regex(key);
                Match m = rg.Match(URL);
                if (m.Success)
                    return Filters[key];
            }
            return null;
        }
    }
}
