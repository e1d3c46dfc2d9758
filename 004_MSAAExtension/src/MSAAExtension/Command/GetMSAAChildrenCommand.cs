/*
 * Lists the accessible descendants of the parent object that the base class resolved, optionally
 * filtered by role. Execute fails only when there is no parent. Otherwise GetChildrenByRole walks
 * the tree depth-first and returns one attribute dictionary per matching object, each tagged with
 * this command's window, document and parent indexes and its parent tag and type.
 */
using System;
using System.Collections.Generic;

using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command
{
    public class GetMSAAChildrenCommand : MSAACommand
    {
        #region Const String

        public const string ActionName = "GetChildren";

        #endregion

        #region Variables
        /// <summary>
        /// Counter used as "index" for objects whose attributes lack one; it is never reset, so
        /// numbering carries on across calls on the same instance.
        /// </summary>
        private int _childIndex;

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return GetMSAAChildrenCommand.ActionName;
            }
        }

        #endregion

        #region Methods

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            if (this._parentObj == null)
            {
                return result;
            }

            List<Dictionary<string, string>> childrenAttrs = null;

            // _role comes from the request; a null or empty role lists every object that passes
            // the visibility check.
            childrenAttrs = GetChildrenByRole(this._parentObj, this._role);

            if (childrenAttrs == null)
            {
                return result;
            }

            result.IsSuccess = true;
            result.ElementAttributes = childrenAttrs;
            return result;
        }

        protected virtual List<Dictionary<string, string>> GetChildrenByRole(MSAAObject iacc, string roleType)
        {
            List<Dictionary<string, string>> childList = new List<Dictionary<string, string>>();

            if (iacc != null)
            {
                // An object that is not visible by scroll is skipped together with its whole
                // subtree.
                if (iacc.IsVisibleByScroll())
                {
                    string role;
                    // Any failure while reading the role or building the attributes drops only
                    // this object; its children are still visited below.
                    try
                    {
                        role = iacc.GetRoleString();
                        if (string.IsNullOrEmpty(roleType) ||
                            string.Compare(roleType, role, true) == 0)
                        {
                            Dictionary<string, string> attributes = ObjectPath.GetAttributes(iacc);
                            // Numbers are handed out in visit order: a parent before its children,
                            // and children in order.
                            if (!attributes.ContainsKey("index"))
                            {
                                attributes.Add("index", this._childIndex.ToString());
                                this._childIndex++;
                            }
                            // Add throws if GetAttributes already returned one of these keys; the
                            // catch then drops the object, after the counter may already have
                            // moved on.
                            attributes.Add("WindowIndex", this.WindowIndex.ToString());
                            attributes.Add("DocumentIndex", this.DocumentIndex.ToString());
                            attributes.Add("ParentIndex", this.INDEX.ToString());
                            if (!string.IsNullOrEmpty(this.Tag))
                            {
                                attributes.Add("ParentTag", this.Tag.ToString());
                            }

                            if (!string.IsNullOrEmpty(this.Type))
                            {
                                attributes.Add("ParentType", this.Type.ToString());
                            }

                            childList.Add(attributes);
                        }
                    }
                    catch { }

                    MSAAObject[] children = iacc.GetChildren();
                    if (children != null && children.Length > 0)
                    {
                        for (int i = 0; i < children.Length; i++)
                        {
                            // The recursion has no depth limit, and results are appended parent
                            // first.
                            List<Dictionary<string, string>> tempList = GetChildrenByRole(children[i], roleType);
                            if (tempList != null && tempList.Count > 0)
                            {
                                foreach (Dictionary<string, string> temp in tempList)
                                {
                                    childList.Add(temp);
                                }
                            }
                        }
                    }
                }
            }

            return childList;
        }
        #endregion
    }
}
