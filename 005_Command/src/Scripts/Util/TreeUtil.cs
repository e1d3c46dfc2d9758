/*
 * Turns DOM elements into TreeNode objects. Each node's Attributes come from
 * DOMPathNode.GetCustomElementAttributes, with marker attributes added. ConvertFromElement builds
 * one node carrying the element's index from DOMPathSearcher, and ConvertFromElementInUIThread
 * runs it on the UI thread of the container at a window index. BuildTree over a list chains the
 * elements into a single-path tree with the last element as root and the first flagged as source.
 * The single-element BuildTree overloads return one node through AddRoot. Conversion failures are
 * logged at debug level and yield null.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public class TreeUtil
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(TreeUtil));

        /// <summary>
        /// Build up a single node from element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static TreeNode ConvertFromElement(IHTMLElement element)
        {
            try
            {
                TreeNode node = new TreeNode();
                // A one-element list goes to GetElementsIndex, and the element's entry becomes the
                // "index" attribute; if the lookup fails, the catch returns null.
                node.Attributes = DOMPathNode.GetCustomElementAttributes(element);
                List<IHTMLElement> list = new List<IHTMLElement>();
                list.Add(element);
                Dictionary<IHTMLElement, int> dict = DOMPathSearcher.GetElementsIndex(list);
                node.Attributes.Add("index", dict[element].ToString());
                return node;
            }
            catch (Exception e)
            {
                _logger.Debug(e);                
            }
            return null;
        }

        /// <summary>
        /// Build up a single node from element in UI thread
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static TreeNode ConvertFromElementInUIThread(int windowIndex, IHTMLElement element)
        {
            try
            {
                // Invoke runs ConvertFromElement on the thread that owns the container at
                // windowIndex. An invalid index or any exception yields null, and a non-TreeNode
                // return also becomes null through the cast.
                object result = IEManager.UIContainers[windowIndex].Invoke(new IEManager.ParametersUIJob10(ConvertFromElement), new object[] { element });
                return result as TreeNode;
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
            return null;
        }

        /// <summary>
        /// Build up a tree with elements list
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        public static TreeNode BuildTree(List<IHTMLElement> elements)
        {
            // A null or empty list gives null.
            if (elements == null || elements.Count <= 0)
                return null;
            TreeNode parent = null;
            TreeNode root = null;
            // Walks from the last element to the first. For [button, div, body], body becomes the
            // root, div its child, and button the leaf marked GALDELIX_SRC; every node records its
            // position among its DOM parent's children.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                TreeNode node = new TreeNode();
                node.Attributes = DOMPathNode.GetCustomElementAttributes(elements[i]);
                node.Attributes.Add("GALDELIX_TREE_PATH_POSITION", GetIndexFromParentNode(elements[i]).ToString());
                // The element at index 0 is taken as the source element.
                if (i == 0)
                {
                    node.Attributes.Add("GALDELIX_SRC", "true");
                }

                //the most button ,it's the last element 
                if (i == elements.Count - 1)
                {
                    root = node;
                    parent = node;
                }
                else
                {
                    // Each new node is attached under the previous one, so every node has at most
                    // one child.
                    parent.AddChild(node);
                    parent = node;
                }
            }
            return root;
        }

        private static int GetIndexFromParentNode(IHTMLElement element)
        {
            // Finds the position by comparing HTMLUtil unique numbers across the parent's
            // children. For example, a third child gives 2. With no parent the result is 0, and -1
            // if no child matches.
            IHTMLElement parentElement = element.parentElement;
            if (parentElement != null)
            {
                IHTMLElementCollection childrenCollection = parentElement.children as IHTMLElementCollection;
                for (int i = 0; i < childrenCollection.length; i++)
                {
                    IHTMLElement childElement = childrenCollection.item(i, 0) as IHTMLElement;
                    int uniqueNumber = HTMLUtil.GetUniqueNumber(childElement);
                    // This value is the same on every iteration.
                    int refNumber = HTMLUtil.GetUniqueNumber(element);
                    if (uniqueNumber == refNumber)
                        return i;
                }
            }
            else
                return 0; //search in root
            return -1;
        }

        /// <summary>
        /// Builds leaf nodes for the element's direct children whose unique number matches no
        /// element in treeElementList. A child that has children of its own is marked
        /// GALDELIX_HAS_CHILD, and its children are not expanded.
        /// </summary>
        private static List<TreeNode> GetChildrenNode(IHTMLElement element, List<IHTMLElement> treeElementList)
        {
            List<TreeNode> childrenNodes = new List<TreeNode>();
            IHTMLElementCollection collection = element.children as IHTMLElementCollection;
            for (int i = 0; i < collection.length; i++)
            {
                IHTMLElement node = collection.item(i, 0) as IHTMLElement;
                bool hasSameNode = false;
                foreach (IHTMLElement e in treeElementList)
                {
                    int childId = HTMLUtil.GetUniqueNumber(node);
                    int refId = HTMLUtil.GetUniqueNumber(e);
                    if (childId == refId)
                    {
                        hasSameNode = true;
                        break;
                    }
                }
                if (!hasSameNode)
                {
                    TreeNode childNode = new TreeNode();
                    childNode.Attributes = DOMPathNode.GetCustomElementAttributes(node);
                    IHTMLElementCollection childOfChild = node.children as IHTMLElementCollection;
                    if (childOfChild != null && childOfChild.length > 0)
                    {
                        childNode.Attributes.Add("GALDELIX_HAS_CHILD", "true");
                    }
                    childrenNodes.Add(childNode);
                }
            }
            return childrenNodes;
        }

        /// <summary>
        /// Build up tree
        /// </summary>
        /// <param name="srcElement"></param>
        /// <returns></returns>
        public static TreeNode BuildTree(IHTMLElement srcElement)
        {
            if (srcElement == null)
                return null;

            List<IHTMLElement> rootNodeList = new List<IHTMLElement>();
            IHTMLElement root = srcElement;
            // The source element is passed as both the node element and the source, so AddRoot
            // compares the element with itself, and IdentificationName is null.
            TreeNode treeNode = AddRoot(root, rootNodeList, srcElement, null);
            return treeNode;
        }

        /// <summary>
        /// Build up tree when begin testing using found element
        /// </summary>
        /// <param name="srcElement"></param>
        /// <returns></returns>
        public static TreeNode BuildTree(IHTMLElement srcElement, string IdentificationName)
        {
            if (srcElement == null)
                return null;

            List<IHTMLElement> rootNodeList = new List<IHTMLElement>();
            IHTMLElement root = srcElement;
            // Same as the single-argument overload, except that IdentificationName is passed
            // through to GetCustomElementAttributes.
            TreeNode treeNode = AddRoot(root, rootNodeList, srcElement, IdentificationName);
            return treeNode;
        }


        /// <summary>
        /// add tree root, GComponent special description
        /// </summary>
        private static TreeNode AddRoot(IHTMLElement element, List<IHTMLElement> list, IHTMLElement srcElement, string IdentificationName)
        {
            if (element == null)
                return null;
            TreeNode treeNode = new TreeNode();
            treeNode.Attributes = DOMPathNode.GetCustomElementAttributes(element, IdentificationName);
            // The element is already known to be non-null here; only a null srcElement skips the
            // SourceElement marker.
            if (element != null && srcElement != null)
            {
                int elementUniqueNumber = HTMLUtil.GetUniqueNumber(element);
                int srcUniqueNumber = HTMLUtil.GetUniqueNumber(srcElement);
                if (elementUniqueNumber == srcUniqueNumber)
                {
                    treeNode.Attributes.Add("SourceElement", "true");
                }
            }
            return treeNode;
        }
    }
}
