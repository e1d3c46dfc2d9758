/*
 * Base type for playable actions. It adds a target window index to the attribute-dictionary round
 * trip inherited from MessageBase, and resolves that index to a live browser each time Browser is
 * read. Subclasses put their work in Run, and their load and store methods call the base versions
 * first so shared keys are handled before their own.
 */
using System;
using System.Collections.Generic;

using SHDocVw;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions
{
    /// <summary>
    /// Base class for all Playlight action
    /// </summary>
    public abstract class ActionBase : MessageBase
    {

        protected const string _windowIndexAttribute = "WindowIndex";
        protected int _windowIndex;

        /// <summary>
        /// Each action has to overried then method to run.
        /// </summary>
        public abstract void Run();

        /// <summary>
        /// Window of the instance which the action is to play on. 
        /// </summary>
        public int WindowIndex
        {
            get
            {
                return _windowIndex;
            }
            set
            {
                _windowIndex = value;
            }
        }

        /// <summary>
        /// The browser is looked up through IEManager on every read, so it follows whatever window
        /// currently sits at the index rather than a cached one.
        /// </summary>
        public WebBrowserClass Browser
        {
            get
            {
                return IEManager.GetBrowserByIndex(_windowIndex);
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // A missing key leaves the current index untouched, which is 0 for a new action; a
            // present but non-numeric value such as "abc" becomes -1.
            if (attributes.ContainsKey(_windowIndexAttribute))
            {
                if (!Int32.TryParse(attributes[_windowIndexAttribute].ToString(), out _windowIndex))
                {
                    _windowIndex = -1;
                }
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            // Dictionary.Add throws if the caller's dictionary already holds a WindowIndex entry.
            attributes.Add(ActionBase._windowIndexAttribute, _windowIndex.ToString());
        }

    }
}
