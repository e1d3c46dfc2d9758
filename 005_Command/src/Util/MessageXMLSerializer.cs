/*
 * Converts message objects to and from XML strings. Load parses a "Message" document into a
 * MessageData, reading its parameters, script, path, required attributes and identifications. Save
 * builds the reverse document from a MessageData, adding only the sections whose data is present,
 * in a fixed order. Element trees and script-object trees are written recursively through LoadTree
 * and ConvertJsObjectToXmlTree. ParseString and EscapeString translate the four entity references
 * the class defines, and EscapeUnsafeChar strips characters that XML cannot hold.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class MessageXMLSerializer
    {        

        /// <summary>
        /// These four entity references are the only ones ParseString decodes and EscapeString
        /// encodes.
        /// </summary>
        public const string GREATER_CHARACTER = "&gt;";

        public const string LESS_CHARACTER = "&lt;";
        
        public const string QUOT_CHARACTER = "&quot;";

        public const string AND_CHARACTER = "&amp;";

        /// <summary>
        /// Encodes the string as UTF-8 bytes and loads it from a stream, so malformed XML throws
        /// XmlException here. If the root element is not named Message, an empty MessageData is
        /// returned. A Message root must carry a name attribute, or the Value access throws
        /// NullReferenceException.
        /// </summary>
        public static MessageData Load(string xml)
        {
            MessageData data = new MessageData();
            XmlDocument doc = new XmlDocument();
            byte[] b = System.Text.Encoding.UTF8.GetBytes(xml);
            MemoryStream ms = new MemoryStream(b);
            doc.Load(ms);
            XmlNode root = doc.DocumentElement;
            if (root.Name.Equals("Message"))
            {
                data.Name = root.Attributes["name"].Value;
                LoadNodes(root, data);
            }
            return data;
        }

        /// <summary>
        /// Only direct children of the Message element are read, and children with any other name
        /// are ignored.
        /// </summary>
        private static void LoadNodes(XmlNode parent, MessageData data)
        {
            if (parent == null || data == null) return;

            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.Name.Equals("Parameter"))
                {
                    // Every attribute of a Parameter element becomes one parameter, each value
                    // passed through ParseString. For example, <Parameter a="1" b="2"/> adds both
                    // a and b.
                    for (int i = 0; i < child.Attributes.Count; i++)
                    {
                        XmlAttribute xmlAttr = child.Attributes[i];
                        data.Parameters.Add(xmlAttr.Name, ParseString(xmlAttr.Value));
                    }
                }else if (child.Name.Equals("JavaScriptToExecute"))
                {
                    data.JavaScript = GlobalJS.Escape(child.InnerText);
                }else if (child.Name.Equals("Path"))
                {
                    data.Path = DomPath.DOMPathCreator.XML2DOMPath(child);                    
                }
                else if (child.Name.Equals("Identification"))
                {
                    // The Identification element is handed as raw XML to
                    // Identifications.LoadIdentification and is not stored on data.
                    Identifications.LoadIdentification(child.OuterXml);
                } else if (child.Name.Equals("RequiredAttribute"))
                {

                    // Attribute names are matched case-insensitively and unknown attributes are
                    // ignored. The logic value is mapped to an operator through
                    // PathAttribute.GetOperator.
                    DataObject.PathAttribute attr = new Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.PathAttribute();
                    for (int i = 0; i < child.Attributes.Count; i++)
                    {
                        XmlAttribute xmlAttr = child.Attributes[i];
                        if (string.Compare(xmlAttr.Name, "name", true) == 0)
                        {
                            attr.Name = ParseString(xmlAttr.Value);
                        }
                        else if (string.Compare(xmlAttr.Name, "value", true) == 0)
                        {
                            attr.Value = ParseString(xmlAttr.Value);
                        }
                        else if (string.Compare(xmlAttr.Name, "operator", true) == 0)
                        {
                            attr.Op = ParseString(xmlAttr.Value);
                        }
                        else if (string.Compare(xmlAttr.Name, "logic", true) == 0)
                        {
                            attr.LogicOperator = PathAttribute.GetOperator(ParseString(xmlAttr.Value));
                        }
                    }

                    // An attribute without a name is dropped, and one that Contains already finds
                    // in the list is not added again.
                    if (!string.IsNullOrEmpty(attr.Name) && !data.RequiredAttrs.Contains(attr))
                    {
                        data.RequiredAttrs.Add(attr);
                    }
                }
            }
        }

        /// <summary>
        /// Writes data as a Message root whose children come in this order: Identification
        /// reference, RootElement tree, Parameters, DataTree and SrcTree parameters,
        /// ElementAttributes, CustomObjectAttributes, CustomActionAttributes, JsObject, custom
        /// objects, CustomAttriubte entries, Path, TargetPath, DragToTargetPath and DocumentTree.
        /// Null or empty collections produce no element. Returns the document's markup without an
        /// XML declaration.
        /// </summary>
        public static string Save(MessageData data)
        {
            XmlDocument doc = new XmlDocument();

            XmlElement message = doc.CreateElement("Message");
            message.SetAttribute("name", data.Name);
            doc.AppendChild(message);

            //create reference to Identification object
            if (data.IdentificationName != null)
            {
                XmlElement identification = doc.CreateElement("Identification");
                identification.SetAttribute("name", data.IdentificationName);
                message.AppendChild(identification);
            }

            // create a xml node for the element node if the root is not null
            if (data.RootSrc != null)
            {
                XmlElement rootElement = doc.CreateElement("RootElement");
                message.AppendChild(rootElement);
                LoadTree(data.RootSrc, rootElement, doc);
            }

            // add parameters
            if (data.Parameters != null && data.Parameters.Count > 0)
            {
                foreach (string key in data.Parameters.Keys)
                {
                    // Both key and value are stripped of characters that are invalid in XML. Each
                    // pair becomes its own Parameter element with the key as its attribute name,
                    // such as <Parameter url="..."/>. A key that is not a valid XML name makes
                    // SetAttribute throw, and that parameter is logged and skipped.
                    string name = EscapeUnsafeChar(key);
                    string value = EscapeUnsafeChar(data.Parameters[name]);
                    try
                    {
                        XmlElement param = doc.CreateElement("Parameter");
                        param.SetAttribute(name, value);
                        message.AppendChild(param);
                    }
                    catch (Exception e)
                    {
                        _logger.DebugFormat("Could not setAttribute {0}={1}  Cause: \r\n{2}", name, value, e.ToString());
                    }
                }
            }

            // add data tree
            if (data.TreeRoots != null)
            {
                // Each tree root gets its own Parameter element named DataTree, with the tree
                // nested below it as Element nodes. SrcTree roots are written the same way under
                // the name SrcTree.
                foreach (DataObject.TreeNode node in data.TreeRoots)
                {
                    XmlElement param = doc.CreateElement("Parameter");
                    param.SetAttribute("name", "DataTree");
                    message.AppendChild(param);
                    LoadTree(node, param, doc);
                }
            }

            // add source tree
            if (data.SrcTree != null)
            {
                foreach (DataObject.TreeNode node in data.SrcTree)
                {
                    XmlElement param = doc.CreateElement("Parameter");
                    param.SetAttribute("name", "SrcTree");
                    message.AppendChild(param);
                    LoadTree(node, param, doc);
                }
            }

            // add element attributes (list of NAME/VALUE dictionaries)
            if (data.ElementAttributes != null && data.ElementAttributes.Count > 0)
            {
                foreach (System.Collections.Generic.Dictionary<string, string> table in data.ElementAttributes)
                {
                    XmlElement attrs = doc.CreateElement("ElementAttributes");
                    MessageUtil.AppendAttributesToElement(table, doc, attrs);
                    message.AppendChild(attrs);
                }
            }

            // add custom object attributes (list of lists of NameValuePair objects)
            if (data.CustomObjectAttributes != null && data.CustomObjectAttributes.Count > 0)
            {
                // All custom-object attribute lists share one CustomObjectAttributes wrapper, with
                // one CustomObject child per list. The action lists below follow the same shape,
                // using CustomAction children.
                XmlElement customAttrs = doc.CreateElement("CustomObjectAttributes");
                foreach (System.Collections.Generic.List<NameValuePair> customAttr in data.CustomObjectAttributes)
                {
                    {
                        System.Collections.Generic.List<NameValuePair> pairs = (System.Collections.Generic.List<NameValuePair>)customAttr;
                        XmlElement customObj = doc.CreateElement("CustomObject");
                        MessageUtil.AppendAttributesToElement(pairs, doc, customObj);
                        customAttrs.AppendChild(customObj);
                    }
                }
                message.AppendChild(customAttrs);
            }

            // add custom action attributes (list of lists of NameValuePair objects)
            if (data.CustomActionAttributes != null && data.CustomActionAttributes.Count > 0)
            {
                XmlElement customAttrs = doc.CreateElement("CustomActionAttributes");
                foreach (System.Collections.Generic.List<NameValuePair> customAttr in data.CustomActionAttributes)
                {
                    {
                        System.Collections.Generic.List<NameValuePair> pairs = (System.Collections.Generic.List<NameValuePair>)customAttr;
                        XmlElement customObj = doc.CreateElement("CustomAction");
                        MessageUtil.AppendAttributesToElement(pairs, doc, customObj);
                        customAttrs.AppendChild(customObj);
                    }
                }
                message.AppendChild(customAttrs);
            }

            // add jsObject
            if (data.JsObject != null)
            {
                XmlElement elem = ConvertJsObjectToXmlTree(data.WindowIndex, doc, data.JsObject);
                message.AppendChild(elem);
            }

            // add custom objects
            if (data.CustomObjects != null && data.CustomObjects.Count > 0)
            {
                XmlElement elem = ConvertCustomObjectsToXmlTree(doc, data.CustomObjects);
                message.AppendChild(elem);
            }

            // add custom attributes
            if (data.Attributes != null && data.Attributes.Count > 0)
            {
                foreach (string attr in data.Attributes)
                {
                    XmlElement elem = doc.CreateElement("CustomAttriubte");
                    elem.SetAttribute("value", attr);
                    message.AppendChild(elem);
                }
            }

            // add Path
            if (data.Path != null)
            {
                XmlElement inner = doc.CreateElement("Path");
                // InnerXml parses the string from DOMPath2XML as markup, so it must be a
                // well-formed fragment or an XmlException is thrown.
                inner.InnerXml = MessageUtil.DOMPath2XML(data.Path);
                message.AppendChild(inner);
            }

            // add target Path
            if (data.TargetPath != null)
            {
                XmlElement inner = doc.CreateElement("TargetPath");
                inner.InnerXml = MessageUtil.DOMPath2XML(data.TargetPath);
                message.AppendChild(inner);
            }

            // add Drag to Target Path
            if (data.DragToTargetPath != null)
            {
                XmlElement inner = doc.CreateElement("DragToTargetPath");
                inner.InnerXml = MessageUtil.DOMPath2XML(data.DragToTargetPath);
                message.AppendChild(inner);
            }            

            // add DocumentTree
            if (!String.IsNullOrEmpty(data.DocumentTree))
            {
                XmlElement inner = doc.CreateElement("DocumentTree");
                // DocumentTree is inserted as raw markup in the same way, so it must also parse as
                // XML.
                inner.InnerXml = data.DocumentTree;
                message.AppendChild(inner);
            }

            return doc.InnerXml;
        }

        /// <summary>
        /// Produces a CustomObjectAttributes element with one CustomObject per entry, holding that
        /// entry's attributes. When the entry has a page element, that element is converted to a
        /// TreeNode via TreeUtil and written as a nested Element tree. This element has the same
        /// name as the section Save builds from data.CustomObjectAttributes.
        /// </summary>
        private static XmlElement ConvertCustomObjectsToXmlTree(XmlDocument doc, System.Collections.Generic.List<CustomObject> customObjects)
        {
            XmlElement root = doc.CreateElement("CustomObjectAttributes");
            foreach (CustomObject obj in customObjects)
            {
                XmlElement elem = doc.CreateElement("CustomObject");
                MessageUtil.AppendAttributesToElement(obj.Attributes, doc, elem);
                if (obj.CustomObjectElement != null)
                {
                    DataObject.TreeNode node = DataObject.TreeUtil.ConvertFromElementInUIThread(obj.CustomObjectElementWindowIndex, obj.CustomObjectElement);
                    LoadTree(node, elem, doc);
                }
                root.AppendChild(elem);
            }
            return root;
        }

        /// <summary>
        /// Writes a JsObject element tagged with its type and recurses by kind. Arrays nest one
        /// JsObject per item, and HTML elements nest a DataTree Parameter holding the converted
        /// element tree. Objects nest one JsProperty per key, each wrapping that value's JsObject,
        /// and anything else becomes a JsValue holding the value's ToString text. For example, an
        /// object whose key a holds 1 becomes JsObject &gt; JsProperty name="a" &gt; JsObject &gt;
        /// JsValue value="1".
        /// </summary>
        private static XmlElement ConvertJsObjectToXmlTree(int windowIndex, XmlDocument doc, JsObject jsObject)
        {
            XmlElement root = doc.CreateElement("JsObject");
            root.SetAttribute("type",jsObject.Type);

            if (jsObject.isArray())
            {
                System.Collections.Generic.List<JsObject> jsObjectList = jsObject.Value as System.Collections.Generic.List<JsObject>;
                foreach (JsObject p in jsObjectList)
                {
                    root.AppendChild(ConvertJsObjectToXmlTree(windowIndex, doc, p));
                }
            }
            else if (jsObject.isHTMLElement())
            {
                DataObject.TreeNode node = Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.TreeUtil.ConvertFromElementInUIThread(windowIndex, jsObject.Value as mshtml.IHTMLElement);
                XmlElement param = doc.CreateElement("Parameter");
                param.SetAttribute("name", "DataTree");
                root.AppendChild(param);
                LoadTree(node, param, doc);                
            }
            else if (jsObject.isObject())
            {
				System.Collections.Generic.Dictionary<string, JsObject> map = jsObject.Value as System.Collections.Generic.Dictionary<string, JsObject>;
                foreach (string key in map.Keys)
                {
                    XmlElement e = doc.CreateElement("JsProperty");
                    e.SetAttribute("name", key);                    
                    e.AppendChild(ConvertJsObjectToXmlTree(windowIndex, doc, map[key]));
                    root.AppendChild(e);
                }
            }
            else
            {
                XmlElement e = doc.CreateElement("JsValue");
                e.SetAttribute("value", jsObject.Value.ToString());
                root.AppendChild(e);
            }
            return root;
        }      

        // Removes unsafe characters which cannot exist in XML, like [\u0000] to [\u0008], [\u000B], [\u001F], etc.
        public static string EscapeUnsafeChar(string str)
        {
            if (str == null)
                return null;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in str)
            {
                if (IsValidXMLChar(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tests one UTF-16 code unit against the XML character ranges. Tab, line feed, carriage
        /// return and 0x20 to 0xD7FF pass, and 0xE000 to 0xFFFD pass. 0xD800 to 0xDFFF fails, so
        /// both halves of a surrogate pair are removed, and 0xFFFE and 0xFFFF fail.
        /// </summary>
        private static bool IsValidXMLChar(char c)
        {
            if (c <= 0xD7FF)
            {
                if (c >= 0x20 || c == '\n' || c == '\r' || c == '\t')
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (c < 0xE000)
            {
                return false;
            }
            else if (c <= 0xFFFD)
            {
                return true;
            }
            else if (c < 0x10000)
            {
                return false;
            }
            else if (c <= 0x10FFFF)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decodes &amp;gt;, &amp;lt; and &amp;quot; before &amp;amp;, so each reference is decoded
        /// only once: "&amp;amp;lt;" becomes "&amp;lt;" rather than "&lt;".
        /// </summary>
        public static string ParseString(string str)
        {
            if (str == null) return null;
            return str.Replace(GREATER_CHARACTER, ">").Replace(LESS_CHARACTER, "<").Replace(QUOT_CHARACTER, "\"").Replace(AND_CHARACTER, "&");
        }

        /// <summary>
        /// Encodes &amp; first so the ampersands added by the later replacements are not encoded
        /// again: "a&lt;b" becomes "a&amp;lt;b", not "a&amp;amp;lt;b". Single quotes are left as
        /// they are.
        /// </summary>
        public static string EscapeString(string str)
        {
            if (str == null) return null;
            return str.Replace("&", AND_CHARACTER).Replace(">", GREATER_CHARACTER).Replace("<", LESS_CHARACTER).Replace("\"", QUOT_CHARACTER);
        }

        /// <summary>
        /// Mirrors one TreeNode as an Element carrying its attributes and recurses into its
        /// children, so they nest in the same order. The finished element is then appended to
        /// parent, and a null node adds nothing.
        /// </summary>
        private static void LoadTree(DataObject.TreeNode node, XmlElement parent, XmlDocument doc)
        {
            if (node == null || parent == null || doc == null) return;

            XmlElement child = doc.CreateElement("Element");

            if (node.Attributes != null)
            {
                MessageUtil.AppendAttributesToElement(node.Attributes, doc, child);
            }

            if (node.Children != null)
            {
                foreach (DataObject.TreeNode n in node.Children)
                {
                    LoadTree(n, child, doc);
                }
            }
            parent.AppendChild(child);
        }

        #region Private Static var

        /// <summary>
        /// Used by Save to log parameters that could not be written as attributes.
        /// </summary>
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MessageXMLSerializer));

        #endregion
    }
}
