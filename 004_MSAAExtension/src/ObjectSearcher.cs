/*
 * Dumps MSAA accessible trees to XML text, finds accessible objects by role and ordinal, and
 * locates the ActiveX element under a screen point. The XML methods write one element per object,
 * named by its role string, with state, rectangle, visibility, name, description and child count
 * as attributes. SearchObject walks a tree depth-first with a shared countdown index.
 * GetActiveXElement scans the documents known to the recorder's browser collectors. It keeps the
 * last hit in static fields, so repeated points inside the same element skip the scan.
 */
using System;
using System.IO;
using Accessibility;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Security.Permissions;
using System.Xml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class ObjectSearcher
    {
        /// <summary>
        /// The last ActiveX element found by GetActiveXElement, and the browser document it was
        /// found through.
        /// </summary>
        private static IHTMLElement _lastActiveX = null;
        private static IHTMLDocument _lastActiveXDoc = null;
        private static ILog _logger = LogManager.GetLogger(typeof(ObjectSearcher));
        /// <summary>
        /// Serialises the whole subtree under root, nested as in the accessible tree, below a
        /// "root" element carrying attrib="value". XmlDocument.CreateElement throws if a role
        /// string is not a valid XML name.
        /// </summary>
        public static string CreateObjectStructure(MSAAObject root)
        {
            XmlDocument templateDoc = new XmlDocument();
            XmlElement templateRoot = templateDoc.CreateElement("root");
            templateRoot.SetAttribute("attrib", "value");
            templateDoc.AppendChild(templateRoot);
            recursiveCreateObjectStructure(root, templateRoot, templateDoc);
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            templateDoc.WriteTo(xw);
            return sw.ToString();
        }
        /// <summary>
        /// Writes obj and each ancestor up to the top as flat siblings under "root", starting with
        /// obj itself rather than nesting them. obj must not be null, because the loop body runs
        /// before the first check.
        /// </summary>
        public static string CreatePathToRoot(MSAAObject obj)
        {
            XmlDocument templateDoc = new XmlDocument();
            XmlElement templateRoot = templateDoc.CreateElement("root");
            templateRoot.SetAttribute("attrib", "value");
            templateDoc.AppendChild(templateRoot);
            XmlElement newParentElement;
            do
            {
                newParentElement = templateDoc.CreateElement(obj.GetRoleString());
                newParentElement.SetAttribute("state", obj.GetState());
                newParentElement.SetAttribute("rect", obj.GetRect().ToString());
                newParentElement.SetAttribute("visible", obj.IsVisible().ToString());
                newParentElement.SetAttribute("name", obj.GetName());
                newParentElement.SetAttribute("description", obj.GetDescription());
                newParentElement.SetAttribute("childCount", obj.GetChildCount().ToString());
                templateRoot.AppendChild(newParentElement);
                obj = obj.GetParent();
            }
            while (obj != null);
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            templateDoc.WriteTo(xw);
            return sw.ToString();
        }
        /// <summary>
        /// Climbs parents to the topmost ancestor and dumps that ancestor's whole tree; returns an
        /// empty string when nonRoot is null.
        /// </summary>
        public static string CreateWholeObjectStructureFromRoot(MSAAObject nonRoot)
        {
            MSAAObject parent = null;
            string structure = "";
            while (nonRoot != null)
            {
                parent = nonRoot.GetParent();
                if (parent == null)
                {
                    structure = CreateObjectStructure(nonRoot);
                }
                nonRoot = parent;
            }
            return structure;
        }
        /// <summary>
        /// Appends parent under parentElement, then recurses into each child under the new element,
        /// so the recursion depth matches the tree depth.
        /// </summary>
        private static void recursiveCreateObjectStructure(MSAAObject parent, XmlElement parentElement, XmlDocument xmlDoc)
        {
            XmlElement newParentElement = xmlDoc.CreateElement(parent.GetRoleString());            
            newParentElement.SetAttribute("state", parent.GetState());
            newParentElement.SetAttribute("rect", parent.GetRect().ToString());
            newParentElement.SetAttribute("visible", parent.IsVisible().ToString());
            newParentElement.SetAttribute("name", parent.GetName());
            newParentElement.SetAttribute("description", parent.GetDescription());
            newParentElement.SetAttribute("childCount", parent.GetChildCount().ToString());
            parentElement.AppendChild(newParentElement);
            MSAAObject[] children = parent.GetChildren();
            if (children != null && children.Length > 0)
            {
                foreach (MSAAObject child in children)
                {
                    recursiveCreateObjectStructure(child, newParentElement, xmlDoc);
                }
            }
        }

        /// <summary>
        /// Searches visible objects only.
        /// </summary>
        public static MSAAObject SearchObject(MSAAObject root, string roleType, ref int index)
        {
            return SearchObject(root, roleType, false, ref index);
        }
        /// <summary>
        /// Pre-order depth-first search for the index-th match, counted from 0. A null or empty
        /// roleType matches every object, and the role comparison ignores case. index is
        /// decremented on each match and shared across the recursion, so index 2 returns the third
        /// match. When nothing is found, index ends reduced by the number of matches seen. Unless
        /// returnInvisibleObject is set, an object not visible by scroll is skipped along with its
        /// subtree.
        /// </summary>
        public static MSAAObject SearchObject(MSAAObject root, string roleType, bool returnInvisibleObject, ref int index)
        {
            if (root != null)
            {
                if (returnInvisibleObject || root.IsVisibleByScroll())
                {
                    string currentRole = root.GetRoleString();
                    if (string.IsNullOrEmpty(roleType) || string.Compare(roleType, currentRole, true) == 0)
                    {
                        index--;
                        if (index < 0)
                        {
                            return root;
                        }
                    }
                    MSAAObject[] children = root.GetChildren();
                    if (children != null && children.Length > 0)
                    {
                        for (int i = 0; i < children.Length; i++)
                        {
                            MSAAObject foundChild = SearchObject(children[i], roleType, returnInvisibleObject, ref index);
                            if (foundChild != null)
                            {
                                return foundChild;
                            }
                        }
                    }
                }
            }
            return null;
        }                        
        /// <summary>
        /// Prefers a DOM element found by tag, type and index when a document and tag are given and
        /// index is not negative; in that case a missing element gives null even if handle is set.
        /// Only otherwise is the window handle wrapped, and with neither the result is null.
        /// </summary>
        public static MSAAObject GetRootMSAAObject(IntPtr handle, IHTMLDocument2 doc, string tag, string type, int index)
        {
            MSAAObject root = null;
            if (doc != null && !string.IsNullOrEmpty(tag) && index >= 0)
            {
                IHTMLElement ele = DOMPathSearcher.SearchElement(doc, tag, type, index);
                if (ele != null)
                {
                    root = new MSAAObject(ele);
                }
            }
            else if (handle != IntPtr.Zero)
            {
                root = new MSAAObject(handle);
            }
            return root;
        }
        /// <summary>
        /// Returns the element under screen point p whose tag is one of
        /// MSAAToolbarExtension.ActiveXTags, or null. Negative coordinates give null. A zero handle
        /// is replaced by the window under p.
        /// </summary>
        public static IHTMLElement GetActiveXElement(IntPtr handle, Point p)
        {            
            if (p.X >= 0 && p.Y >= 0)
            {
                if (handle == IntPtr.Zero)
                {
                    handle = Win32API.WindowFromPoint(p.X, p.Y);
                }
                IHTMLDocument2 doc = ComUtil.GetDocumentFromHandle(handle) as IHTMLDocument2;
                // Reuses the cached element if the same document is under the handle and p is
                // still inside the element's rectangle.
                if (_lastActiveXDoc !=null && _lastActiveXDoc == doc && _lastActiveX != null)
                {
                    Rectangle pos = Position.GetElementPosition(_lastActiveX);
                    if (pos.Contains(p))
                    {
                        return _lastActiveX;
                    }
                }
                // Only browsers whose document container handle equals the IE server window of
                // handle are searched. The first element whose rectangle contains p wins and is
                // cached.
                IntPtr shellDocHandle = BrowserUtil.GetIEServerHandle(handle);
                if (shellDocHandle != IntPtr.Zero)
                {
                    for (int i=0;i< IEManager.Instance.ActionRecorder.BrowserActionCollectors.Count;i++)
                    {
                        BrowserActionCollector browser = IEManager.Instance.ActionRecorder.BrowserActionCollectors[i];
                        IHTMLDocument ieDoc = browser.Browser.Document as IHTMLDocument;
                        IntPtr container = ComUtil.GetDocContainerHandle(ieDoc);
                        if (container == shellDocHandle)
                        {
                            if (browser.DOMActionCollectors.Count > 0)
                            {
                                for (int j=0;j<browser.DOMActionCollectors.Count;j++)
                                {
                                    DOMActionCollector dom = browser.DOMActionCollectors[j];
                                    // A failure inside one DOM collector is logged at debug level,
                                    // and the next collector is tried.
                                    try
                                    {
                                        IHTMLDocument3 doc3 = dom.Document as IHTMLDocument3;
                                        for (int k = 0; k < MSAAToolbarExtension.ActiveXTags.Length; k++)
                                        {
                                            string tag = MSAAToolbarExtension.ActiveXTags[k];
                                            IHTMLElementCollection coll = doc3.getElementsByTagName(tag);
                                            if (coll != null && coll.length > 0)
                                            {
                                                for (int m = 0; m < coll.length; m++)
                                                {
                                                    IHTMLElement ele = coll.item(m, m) as IHTMLElement;
                                                    if (ele != null)
                                                    {
                                                        Rectangle pos = Position.GetElementPosition(ele);
                                                        if (pos.Contains(p))
                                                        {
                                                            _lastActiveXDoc = ieDoc;
                                                            _lastActiveX = ele;
                                                            return ele;
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch(Exception ex)
                                    {                                        
                                        _logger.Debug("GetActiveXElement error:" + ex);
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
