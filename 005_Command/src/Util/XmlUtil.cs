/*
 * Builds XML text by string concatenation and reads typed values out of parsed XmlElement trees,
 * falling back to a caller-supplied default when a value is missing, empty or unparseable. Reading
 * goes through getChild to find an element, getText to take its text, then parseBool or parseInt
 * to convert. All members are static and share no state.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    using System;
    using System.Text;
    using System.Xml;

    public class XmlUtil
    {
        public const string AND = "&";
        public const string Return = "\r";
        public const string Newline = "\n";
        public const string Space = "&nbsp;";
        public const string ANDXML = "&amp;";
        public const string ReturnXML = "&#xD;";
        public const string NewlineXML = "&#xA;";
        public const string SpaceXML = "&#160;";
        public const string Greater = ">";
        public const string Less = "<";
        public const string GreaterXML = "&gt;";
        public const string LessXML = "&lt;";

        public static string CData(String contents)
        {
            StringBuilder sb = new StringBuilder();
            // Contents go in unescaped, so CData("a<b") gives "<![CDATA[a<b]]>".
            sb.Append("<![CDATA[").Append(contents).Append("]]>");
            return sb.ToString();
        }
        public static string XMLTag(string tag, string contents, string p)
        {
            const char leftBracket = '<';
            const char rightBracket = '>';
            StringBuilder buf = new StringBuilder();
            buf.Append(leftBracket).Append(tag);
            // p is raw attribute text placed after one space, so XMLTag("x", "1", "id=\"2\"")
            // gives <x id="2">1</x>; neither p nor contents is escaped.
            if (p != null)
            {
                buf.Append(' ').Append(p);
            }
            buf.Append(rightBracket);
            buf.Append(contents);
            buf.Append("</").Append(tag).Append(rightBracket);
            return buf.ToString();
        }
        public static string XMLTag(string tag, string contents)
        {
            // The cast picks the three-argument overload, and the null p leaves the tag without
            // attributes.
            return XMLTag(tag, contents, (String)null);
        }

        // routines for parsing XML
        public static XmlElement getChild(XmlElement parent, System.String sChild)
        {
            // GetElementsByTagName searches all descendants in document order, not just direct
            // children, so a deeper match that comes first is the one returned.
            XmlNodeList children = parent.GetElementsByTagName(sChild);
            if (children.Count >= 1)
            {
                return (XmlElement)children.Item(0);
            }
            return null;
        }

        public static string getChildText(XmlElement parent, String sChild, String sDefault)
        {
            XmlElement nele = getChild(parent, sChild);
            return getText(nele, sDefault);
        }

        public static string getText(XmlElement XmlElement, String sDefault)
        {
            if (XmlElement != null)
            {
                string text = null;
                XmlNode child = XmlElement.FirstChild;

                // Only the first child is checked, so an element whose first child is a comment or
                // another element falls to the else branch.
                if ((child != null) && (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA))
                {
                    text = child.Value;
                }
                else
                {
                    // XmlElement.Value is null, so this branch leads to sDefault.
                    text = XmlElement.Value;
                }

                // Empty text also yields sDefault, so <a></a> and a missing element read the same.
                if (text != null && text.Length > 0)
                {
                    return text;
                }
            }
            return sDefault;
        }

        public static bool parseBool(string s, bool bDefault)
        {
            if (s != null)
            {
                // Matching is by prefix: "True" and "10" give true, "0x" gives false, and "yes" or
                // "" give bDefault.
                s = s.ToLower();
                if (s.StartsWith("true") || s.StartsWith("1"))
                {
                    return true;
                }
                else if (s.StartsWith("false") || s.StartsWith("0"))
                {
                    return false;
                }
            }
            return bDefault;
        }

        public static int parseInt(string s, int iDefault)
        {
            int rc = iDefault;
            if (s != null)
            {
                try
                {
                    // Int32.Parse throws on "", "4.2" or values past Int32 range; the catch leaves
                    // iDefault in rc.
                    rc = System.Int32.Parse(s);
                }
                catch (System.Exception)
                {
                }
            }
            return rc;
        }

        public static bool getChildBool(XmlElement ele, System.String sChild, bool bDefault)
        {
            // Passing null as the default routes both a missing child and empty text into
            // parseBool's fallback.
            string stext = getChildText(ele, sChild, null);
            bool b = parseBool(stext, bDefault);
            return b;
        }

        public static int getChildInt(XmlElement ele, System.String sChild, int iDefault)
        {
            string stext = getChildText(ele, sChild, null);
            return parseInt(stext, iDefault);
        }

        public static bool getBool(XmlElement ele, bool bDefault)
        {
            string stext = getText(ele, null);
            return parseBool(stext, bDefault);
        }

        public static int getInt(XmlElement ele, int iDefault)
        {
            string stext = getText(ele, null);
            return parseInt(stext, iDefault);
        }

        public static string getAttr(XmlElement ele, System.String attr, System.String sDefault)
        {
            // Whatever string GetAttribute returns is passed through as is; sDefault is returned
            // only when it is null.
            string att = ele.GetAttribute(attr);
            if (att != null)
            {
                return att;
            }
            return sDefault;
        }

        public static int getAttrInt(XmlElement ele, String attr, int iDefault)
        {
            String sat = ele.GetAttribute(attr);
            // For an absent attribute GetAttribute returns an empty string, which Parse rejects,
            // so iDefault is returned.
            return parseInt(sat, iDefault);
        }
        public static bool getAttrBool(XmlElement ele, System.String attr, bool bDefault)
        {
            String sat = ele.GetAttribute(attr);
            // An empty string from a missing attribute matches no prefix, giving bDefault.
            return parseBool(sat, bDefault);
        }
    }
}
