/*
 * Base for commands that act on accessible objects. Loading reads from the attribute dictionary
 * the parent window handle, the parent element type, index and tag, the role and the accessible
 * index. GetSourceObject then resolves the parent object and, when both role and index are known,
 * the target beneath it; subclasses use these in Execute.
 */
using System;
using System.Collections.Generic;

using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;

using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command
{
    public class MSAACommand : DOMCommand
    {
        protected const string AttrParentType = "ElementType";
        protected const string AttrParentID = "ParentID";
        protected const string AttrParentTag = "ParentTag";
        protected const string AttrParentHandle = "ParentHandle";
        protected const string AttrTag = "tag";
        protected const string AttrType = "type";
        protected string _role;
        /// <summary>
        /// -1 means no accessible index was given, which leaves _targetObj unresolved.
        /// </summary>
        protected int _msaaIndex = -1;
        protected IntPtr _handle;
        protected MSAAObject _targetObj;
        protected MSAAObject _parentObj;

        public MSAAObject TargetObject
        {
            get { return this._targetObj; }
        }

        public MSAAObject ParentObject
        {
            get { return this._parentObj; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(AttrParentHandle))
            {
                // The handle text is parsed as a 32-bit integer before it becomes an IntPtr.
                this._handle = (IntPtr)Convert.ToInt32(attributes[AttrParentHandle]);
            }

            if (attributes.ContainsKey(AttrParentType))
            {
                this._type = attributes[AttrParentType].ToString();
            }

            if (attributes.ContainsKey(AttrParentID))
            {
                this._index = int.Parse(attributes[AttrParentID].ToString());
            }

            if (attributes.ContainsKey(AttrParentTag))
            {
                this._tag = attributes[AttrParentTag].ToString();
            }

            // An explicit "role" wins; otherwise "tag" is used with any leading "Acc" removed
            // regardless of case, so "AccPushButton" becomes "PushButton".
            if (attributes.ContainsKey("role"))
            {
                this._role = attributes["role"].ToString();
            }
            else if (attributes.ContainsKey(AttrTag))
            {
                this._role = attributes[AttrTag].ToString();
                if (this._role.StartsWith("Acc", StringComparison.OrdinalIgnoreCase))
                {
                    this._role = this._role.Substring("Acc".Length);
                }
            }

            if (attributes.ContainsKey("Accindex"))
            {
                this._msaaIndex = int.Parse(attributes["Accindex"].ToString());
            }

            // Resolution happens at load time, so the objects reflect the UI as it was when the
            // fields were loaded, not when the command executes.
            GetSourceObject();
        }

        protected void GetSourceObject()
        {
            this._parentObj = ObjectSearcher.GetRootMSAAObject(this._handle, this.Document, this._tag, this._type, this._index);
            if (this._parentObj != null && !string.IsNullOrEmpty(this._role) && this._msaaIndex >= 0)
            {
                // _msaaIndex is passed by ref, so the search may change the stored index.
                this._targetObj = ObjectSearcher.SearchObject(this._parentObj, this._role, ref this._msaaIndex);
            }
        }

        /// <summary>
        /// The base returns null; subclasses supply the real result.
        /// </summary>
        public override Result.ResultBase Execute()
        {
            return null;
        }
    }
}
