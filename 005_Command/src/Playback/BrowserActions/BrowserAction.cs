using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    /// <summary>
    /// Base class for all browser action(open, close, forward, refresh etc.).
    /// All browser actions are on the instance of browser. Such action does not
    /// require AFM.
    /// </summary>
    public abstract class BrowserAction : ActionBase
    {
        protected string _title;
        protected const string TitleAttr = "Title";
        protected List<String> _attributes = new List<string>();

        public BrowserAction() { }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public List<string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            // The title is filled in lazily at store time and stays cached in _title, so storing
            // changes the object. A later title change in the window is not picked up.
            if (string.IsNullOrEmpty(_title))
            {
                _title = BrowserUtil.GetWindowTitle(_windowIndex);
            }
            // This writes the "Title" key for every browser action, so derived classes must not
            // add "Title" again or Add throws.
            attributes.Add(TitleAttr, Title);
        }
    }
}
