/*
 * Converts between attribute collections and the XML fragments used in messages. The two
 * AppendAttributesToElement overloads write each pair as an Attribute element with name and value
 * attributes, both passed through MessageXMLSerializer.EscapeUnsafeChar. DOMPath2XML uses them to
 * serialize a linked DOM path. XML2Attributes reads such children back into a dictionary, and
 * ConvertToDictionary turns a NameValuePair list into the same dictionary form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public sealed class MessageUtil
    {
        private static ILog _logger = LogManager.GetLogger(typeof(MessageUtil));

        /// <summary>
        /// Pairs with a null or empty value are dropped, except for the "innerText" key, which is
        /// written even when empty. A null argument makes the call return without writing anything.
        /// </summary>
        public static void AppendAttributesToElement(Dictionary<string, string> attributes, XmlDocument doc, XmlElement parent)
        {
            if (attributes == null || doc == null || parent == null)
                return;

            foreach (string key in attributes.Keys)
            {
                string value = attributes[key];
                if ((value != null && value.Length > 0) || key == "innerText")
                {
                    XmlElement attribute = doc.CreateElement("Attribute");
                    attribute.SetAttribute("name", MessageXMLSerializer.EscapeUnsafeChar(key));
                    attribute.SetAttribute("value", MessageXMLSerializer.EscapeUnsafeChar(value));
                    parent.AppendChild(attribute);
                }
            }
        }

        /// <summary>
        /// Unlike the dictionary overload, empty values are kept: a null Value becomes "" and other
        /// values are written via ToString. Entries are skipped only when their name is null or
        /// empty.
        /// </summary>
        public static void AppendAttributesToElement(List<NameValuePair> attributes, XmlDocument doc, XmlElement parent)
        {

            if (attributes == null || doc == null || parent == null)
                return;

            foreach (NameValuePair attributeValuePair in attributes)
            {
                string key = attributeValuePair.Name == null ? "" : attributeValuePair.Name;
                string value = attributeValuePair.Value == null ? "" : attributeValuePair.Value.ToString();

                if (key != null && key.Length > 0)
                {
                    XmlElement attribute = doc.CreateElement("Attribute");
                    attribute.SetAttribute("name", MessageXMLSerializer.EscapeUnsafeChar(key));
                    attribute.SetAttribute("value", MessageXMLSerializer.EscapeUnsafeChar(value));
                    parent.AppendChild(attribute);
                }
            }
        }

        /// <summary>
        /// Walks the list from head along Next and emits one Node element per path node; a null
        /// head returns null.
        /// </summary>
        public static string DOMPath2XML(DOMPathNode head)
        {
            if (head == null) return null;

            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement("root");

            DOMPathNode p = head;
            while (p != null)
            {
                //process attributes
                XmlElement node = doc.CreateElement("Node");
                // The type attribute normally holds the enum name; for unknown and CustomizedMSAA
                // nodes a non-empty CustomType overwrites it.
                node.SetAttribute("type", p.Type.ToString());

                if (p.Type == DOMPathNode.NodeType.unknown || p.Type == DOMPathNode.NodeType.CustomizedMSAA)
                {
                    if (!string.IsNullOrEmpty(p.CustomType))
                    {
                        node.SetAttribute("type", p.CustomType);
                    }
                }

                if (p.Attributes != null)
                {
                    AppendAttributesToElement(p.Attributes, doc, node);

                }

                // ElementAttributes groups go directly under root, not inside the Node element.
                // They are appended before this node's own Node element, so each node's groups
                // precede it in the output.
                if (p.ElementAttributes != null)
                {
                    //import <ElementAttributes>
                    foreach (Dictionary<string, string> attrs in p.ElementAttributes)
                    {
                        XmlElement attrsElm = doc.CreateElement("ElementAttributes");
                        AppendAttributesToElement(attrs, doc, attrsElm);
                        root.AppendChild(attrsElm);
                    }
                }

                p = p.Next;

                root.AppendChild(node);
            }

            // InnerXml drops the root wrapper: a two-node path with no ElementAttributes yields
            // "<Node .../><Node .../>" with no enclosing element.
            return root.InnerXml;

        }

        /// <summary>
        /// Every Name must be non-null and unique, and every Value non-null; a repeated name makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> ConvertToDictionary(List<NameValuePair> nameValuePairList)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (NameValuePair nvp in nameValuePairList)
            {
                dictionary.Add(nvp.Name, nvp.Value.ToString());
            }
            return dictionary;
        }

        /// <summary>
        /// Reads children shaped like those AppendAttributesToElement writes. Returns null, not an
        /// empty dictionary, for a null node or a node without children.
        /// </summary>
        public static Dictionary<string, string> XML2Attributes(XmlNode node)
        {
            if (node == null || node.ChildNodes.Count == 0)
                return null;

            Dictionary<string, string> attributes = new Dictionary<string, string>();

            for (int i = 0; i < node.ChildNodes.Count; i++)
            {
                XmlNode child = node.ChildNodes[i];

                string name = null, value = null;
                // child.Attributes is null for non-element nodes such as text, so every child must
                // be an element.
                for (int j = 0; j < child.Attributes.Count; j++)
                {
                    XmlAttribute attr = child.Attributes[j];
                    if (attr.Name.Equals("name"))
                    {
                        name = attr.Value;
                    }
                    else if (attr.Name.Equals("value"))
                    {
                        value = attr.Value;
                    }
                }

                // Children missing either attribute are skipped, and a repeated name throws from
                // Add.
                if (name != null && value != null)
                    attributes.Add(name, value);
            }

            return attributes;
        }
    }
}
