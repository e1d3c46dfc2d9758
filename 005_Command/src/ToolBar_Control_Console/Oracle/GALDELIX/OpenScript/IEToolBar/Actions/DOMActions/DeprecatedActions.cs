/*
 * Declares the DragTo action, a DOMAction subclass named "DragTo" that can hold a DOM path for its
 * drop target. Loading and storing defer entirely to DOMAction, so no target path is read from or
 * written to the dictionary here.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Microsoft.Win32;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class DragTo : DOMAction
    {
        public const string ActionName = "DragTo";
        const string TargetObjectAttr = "TargetObject";
        DOMPathNode _targetObjectPath;

        /// <summary>
        /// Passes a null element to the base, so Src must be assigned before any event helper on it
        /// can succeed.
        /// </summary>
        public DragTo(): base(null)
        {
        }

        public DragTo(IHTMLElement src):base(src)
        {
        }

        public DOMPathNode TargetObjectPath
        {
            get { return _targetObjectPath; }
            set { _targetObjectPath = value; }
        }

        /// <summary>
        /// Returns the constant, so every DragTo instance reports the same name.
        /// </summary>
        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Load from dictionary
        /// </summary>
        /// <param name="attributes"></param>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        /// <summary>
        /// Replay this action
        /// </summary>
        public override void Run()
        {
        }

        /// <summary>
        /// Store data for event OnDragDrop
        /// </summary>
        /// <param name="attributes"></param>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
        }
    }
}
