/*
 * Describes a page capture for a browser window: the page's URL and title, and where its
 * screenshot, HTML and object tree were written. Run does nothing, so the step carries data only.
 * Load reads Url and Title; store writes Url and the three paths, while Title is written by
 * BrowserAction.
 */
using System.Collections.Generic;

using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    class CapturePage : BrowserAction
    {
        /// <summary>
        /// This key has the same text as BrowserAction's TitleAttr, so the Title written on store
        /// is the one read back on load. For example, storing with an empty title records the
        /// window's title, and loading that dictionary restores it.
        /// </summary>
        private const string _titleAttribute = "Title";
        private const string _screenShotPathAttribute = "ScreenShotPath";
        private const string _objectTreePathAttribute = "ObjectTreePath";
        private const string _htmlAttribute = "HtmlPath";
        private const string _urlAttribute = "Url";
        public const string ActionName = "CapturePage";

        private string _url;
        private string _screenShotPath;
        private string _htmlPath;
        private string _objectTreePath;

        public CapturePage() { }

        /// <summary>
        /// Sets the inherited title directly, so a later store keeps it instead of asking the
        /// window.
        /// </summary>
        public CapturePage(string url, string title)
        {
            _url = url;
            _title = title;
        }
        public string URL 
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }
        public string ScreenShotPath
        {
            get
            {
                return _screenShotPath;
            }
            set
            {
                _screenShotPath = value;
            }
        }

        public string HtmlPath
        {
            get
            {
                return _htmlPath;
            }
            set
            {
                _htmlPath = value;
            }
        }

        public string ObjectTreePath
        {
            get
            {
                return _objectTreePath;
            }
            set
            {
                _objectTreePath = value;
            }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_urlAttribute))
            {
                this._url = attributes[_urlAttribute];
            }
            if (attributes.ContainsKey(_titleAttribute))
            {
                this._title = attributes[_titleAttribute];
            }
        }

        /// <summary>
        /// The base writes AppType, WindowIndex and Title before these keys; a duplicate key makes
        /// Add throw, and unset paths are stored as null.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_urlAttribute, this._url);
            attributes.Add(_screenShotPathAttribute, this._screenShotPath);
            attributes.Add(_htmlAttribute, this._htmlPath);
            attributes.Add(_objectTreePathAttribute, this._objectTreePath);
        }

        public override void Run()
        {
            return;
        }
    }
}
