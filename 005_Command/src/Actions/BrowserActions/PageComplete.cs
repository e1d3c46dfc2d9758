/*
 * Describes a page-completion step for a browser window: the expected URL with its match option, a
 * flag to pass when the page is already complete, and paths to captured HTML, XML, screenshot and
 * object-tree output. Its state moves only through properties and the attribute dictionary, and
 * Run does nothing, so the step carries data only. Load reads Url, MatchOption and
 * PassIfPageAlreadyComplete. Store writes Url, the capture paths and the XML flag.
 */
using System;
using System.Collections.Generic;


using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    public sealed class PageComplete : BrowserAction
    {
        private const string _matchOptionAttribute = "MatchOption";
        private const string _urlAttribute = "Url";
        private const string _htmlAttribute = "HtmlPath";
        private const string _xmlAttribute = "XmlPath";
        private const string _screenShotPathAttribute = "ScreenShotPath";
        private const string _objectTreePathAttribute = "ObjectTreePath";
        private const string _isXmlDocumentAttribute = "IsXmlDocument";
        private const string _passIfPageAlreadyCompleteAttribute = "PassIfPageAlreadyComplete";
        public const string ActionName = "PageComplete";

        private string _url;
        private URLUtil.MatchOption _matchOption;
        private string _htmlPath;
        private string _xmlPath;
        private string _docTree;
        private string _screenShotPath;
        private string _objectTreePath;
        private bool _isXmlDocument;
        /// <summary>
        /// Stays false unless a load supplies the key, since the property has no setter.
        /// </summary>
        private bool _passIfPageAlreadyComplete = false;

        public PageComplete() { }

        /// <summary>
        /// Sets the title field inherited from BrowserAction; if it is left empty, storing fills it
        /// from the window title for WindowIndex.
        /// </summary>
        public PageComplete(string url, string title)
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

        public URLUtil.MatchOption MatchType 
        { 
            get 
            { 
                return _matchOption; 
            }
            set 
            { 
                _matchOption = value;
            } 
        }

        public override string Name
        {
            get { return ActionName; }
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

        public string XmlPath
        {
            get
            {
                return _xmlPath;
            }
            set
            {
                _xmlPath = value;
            }
        }

        /// <summary>
        /// Check is the src is an XML file
        /// </summary>
        public bool IsXmlDocument
        {
            get
            {
                return _isXmlDocument;
            }
            set
            {
                _isXmlDocument = value;
            }
        }

        public string DocumentTree
        {
            get
            {
                return _docTree;
            }
            set
            {
                _docTree = value;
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

        public bool PassIfPageAlreadyComplete
        {
            get
            {
                return _passIfPageAlreadyComplete;
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_urlAttribute))
            {
                _url = attributes[_urlAttribute];
            }
            if (attributes.ContainsKey(_matchOptionAttribute))
            {
                // Enum.Parse needs a member name in exact case or a number; any other text, such
                // as a misspelt option, throws ArgumentException and stops the load.
                _matchOption = (URLUtil.MatchOption) Enum.Parse(typeof(URLUtil.MatchOption), attributes[_matchOptionAttribute]);
            }
            if (attributes.ContainsKey(_passIfPageAlreadyCompleteAttribute))
            {
                // Convert.ToBoolean accepts "True" or "false" in any case and throws
                // FormatException on other text such as "yes".
                _passIfPageAlreadyComplete = Convert.ToBoolean(attributes[_passIfPageAlreadyCompleteAttribute]);
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            // The base call writes AppType, WindowIndex and Title first. The Add calls below throw
            // if any of their keys already exist, and unset paths are stored as null values.
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_urlAttribute, _url);
            attributes.Add(_htmlAttribute, this._htmlPath);
            attributes.Add(_isXmlDocumentAttribute, _isXmlDocument.ToString());
            attributes.Add(_xmlAttribute, this._xmlPath);
            attributes.Add(_screenShotPathAttribute, this._screenShotPath);
            attributes.Add(_objectTreePathAttribute, this._objectTreePath);
        }

        public override void Run()
        {
            return;
        }
    }
}
