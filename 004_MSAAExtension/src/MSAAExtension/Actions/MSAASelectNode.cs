/*
 * Records and replays a walk down a menu or tree whose path is a list of names joined by "->".
 * Loading splits the stored path into segments. Replay descends from the target one segment per
 * level, matching each name case-insensitively against the current object or its direct children,
 * and invokes the match's default action unless the match is an already expanded popup. At record
 * time, the static GetRootMenu works the other way: from a clicked item it finds the enclosing
 * menu and builds the path string that replay later splits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAASelectNode : MSAAAction
    {
        #region Consts

        public const string ActionName = "SelectNode";
        private const string NodePathAttr = "MenuPath";
        /// <summary>
        /// For example, "File-&gt;Open" splits into "File" and "Open".
        /// </summary>
        public const string Splitter = "->";

        #endregion

        #region Variables

        private string _nodePath;
        /// <summary>
        /// Filled only by LoadFieldsFromDictionary; setting NodePath alone leaves it null, and
        /// RunAction then does nothing.
        /// </summary>
        private string[] _nodePathArr;

        #endregion

        #region Properties

        public override string Name
        {
            get { return MSAASelectNode.ActionName; }
        }

        public string NodePath
        {
            get { return this._nodePath; }
            set { this._nodePath = value; }
        }

        #endregion

        #region Methods

        protected override void RunAction()
        {
            if (this._targetObj != null &&
                this._nodePathArr != null && this._nodePathArr.Length > 0)
            {
                SelectNode(this._targetObj, this._nodePathArr, 0);
            }
        }

        protected void SelectNode(MSAAObject root, string[] nodes, int index)
        {
            if (root == null || nodes == null ||
                index >= nodes.Length)
            {
                return;
            }

            MSAAObject nodeObj = null;
            string name = nodes[index];
            // The object matched one level up is checked against the next segment before its
            // children are, so the first segment may name the target itself.
            if (string.Compare(root.Name, name, true) == 0)
            {
                nodeObj = root;
                ClickNode(root);
            }
            else
            {
                MSAAObject[] children = root.GetChildren();
                if (children == null || children.Length == 0)
                {
                    return;
                }

                // Only direct children are searched. If none matches, nodeObj stays null and the
                // next recursive call returns at once, so an unmatched segment ends the walk with
                // no error.
                for (int i = 0; i < children.Length; i++)
                {
                    MSAAObject obj = children[i];
                    if (string.Compare(obj.Name, name, true) == 0)
                    {
                        nodeObj = obj;
                        ClickNode(obj);
                        break;
                    }
                }
            }

            SelectNode(nodeObj, nodes, index + 1);
        }

        /// <summary>
        /// A node whose state text contains both HasPopup and Expanded is already open and is left
        /// alone, so an open submenu is not acted on a second time.
        /// </summary>
        private void ClickNode(MSAAObject obj)
        {
            if (obj != null)
            {
                string state = obj.GetState();
                if (state.IndexOf("HasPopup") >= 0 &&
                    state.IndexOf("Expanded") >= 0)
                {
                    return;
                }

                obj.DoDefaultAction();
            }
        }
        #endregion

        /// <summary>
        /// Climbs from obj through MenuItem parents, prepending each name, until a menu bar or
        /// popup is reached or a non-MenuItem stops the climb. For example, if "Open" has the
        /// MenuItem parent "File", whose parent is a menu bar, the path is "File-&gt;Open" and the
        /// menu bar is returned.
        /// </summary>
        public static MSAAObject GetRootMenu(MSAAObject obj, out string nodePath)
        {
            nodePath = null;
            StringBuilder sb = new StringBuilder();
            MSAAObject currObj=obj;
            MSAAObject result = obj;
            while (obj != null)
            {
                if (IsMenu(obj))
                {
                    result = obj;
                    break;
                }
                else if (obj.GetRole() != AccRole.RoleType.MenuItem)
                {
                    break;
                }

                result = obj;
                if (sb.Length > 0)
                {
                    sb.Insert(0, Splitter);
                }
                sb.Insert(0, obj.GetName());

                obj = obj.GetParent();
            }

            // result is still the start object when no menu was found above a menu item, or when
            // the start object is itself a menu or is not a menu item. In that case result moves
            // to where the climb stopped, and GetNodePath searches downward from there for the
            // clicked object.
            if ((object)result == (object)currObj)
            {
                result = obj;
                nodePath = GetNodePath(ref result, currObj);
            }
            else
            {
                nodePath = sb.ToString();
            }

            return result;
        }

        /// <summary>
        /// Searches depth-first under parentItem for the object that matches clickedMenu and
        /// returns the MenuItem names along the way joined by "-&gt;", or "" when no match is
        /// found. When a child on the matching branch is a menu popup or bar, parentItem is
        /// replaced by it through ref, so the caller ends up with the innermost menu on the path.
        /// </summary>
        private static string GetNodePath(ref MSAAObject parentItem, MSAAObject clickedMenu)
        {
            StringBuilder sb = new StringBuilder();
            if (parentItem != null && clickedMenu != null)
            {
                if (IsNodeMatch(parentItem, clickedMenu))
                {
                    if (parentItem.GetRole() == AccRole.RoleType.MenuItem)
                    {
                        sb.Append(parentItem.Name);
                    }
                }
                else
                {
                    MSAAObject[] children = parentItem.GetChildren();
                    if (children != null && children.Length > 0)
                    {
                        for (int i = 0; i < children.Length; i++)
                        {
                            MSAAObject child = children[i];
                            string childPath = GetNodePath(
                                ref child, clickedMenu);
                            if (!string.IsNullOrEmpty(childPath))
                            {
                                if (IsMenu(child))
                                {
                                    parentItem = child;
                                }
                                else if (parentItem.GetRole() ==
                                    AccRole.RoleType.MenuItem)
                                {
                                    sb.Append(parentItem.Name);
                                    sb.Append(Splitter);
                                }

                                sb.Append(childPath);
                                break;
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        private static bool IsMenu(MSAAObject obj)
        {
            return (obj != null && obj.GetRole() == AccRole.RoleType.MenuPopup ||
                    obj.GetRole() == AccRole.RoleType.MenuBar);
        }

        private static bool IsNodeMatch(MSAAObject obj1, MSAAObject obj2)
        {
            if (obj1 != null && obj1 != null)
            {
                if (string.Compare(obj1.Name, obj2.Name, true) == 0 &&
                    obj1.Equals(obj2))
                {
                    return true;
                }
            }

            return false;
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(NodePathAttr))
            {
                this._nodePath = attributes[NodePathAttr];
                // Empty entries are dropped, so "File->->Open" or a trailing "->" still gives two
                // segments.
                this._nodePathArr = this._nodePath.Split(new string[] { Splitter },
                    StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            attributes.Add(NodePathAttr, this._nodePath);
        }
    }
}
