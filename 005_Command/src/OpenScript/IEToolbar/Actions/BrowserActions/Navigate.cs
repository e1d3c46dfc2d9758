/*
 * Browser action that loads a URL into the window at WindowIndex. It also carries details of how a
 * navigation came about: frame, time stamp, originating element, form or link target, HTTP method,
 * and whether the user typed the address. Only the URL is read back from an attribute dictionary.
 * Storing writes the URL together with those details, skipping empty form and link fields. Unlike
 * the other browser actions, its Name can be changed.
 */
using System;
using System.Collections.Generic;

using SHDocVw;
using log4net;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    public class Navigate : BrowserAction
    {
        /// <summary>
        /// Public dictionary keys for navigation details, so readers of a stored dictionary can
        /// look entries up by the same names.
        /// </summary>
        public const string NavigateFrameIUnknown = "FrameUniqueID";
        public const string NavigateFrameName = "FrameName";
        public const string NavigateTimeStamp = "TimeStamp";

        public const string NavigateElementTag = "ElementTag";
        public const string NavigateFormTarget = "FormTarget";
        public const string NavigateFormAction = "FormAction";
        public const string NavigateLinkTarget = "LinkTarget";
        public const string NavigateLinkHref = "LinkHref";


        public const string NavigateMethod = "Method";
        public const string NavigateUserTyped = "IsUserTyped";
        
        private static ILog _logger = LogManager.GetLogger(typeof(Navigate));
        private const string _urlAttribute = "Url";
        public const string ActionName = "Navigate";

        /// <summary>
        /// Tick count of midnight on 1 January 1970, with an unspecified DateTime kind.
        /// </summary>
        public static long Start1970 = new DateTime(1970, 1, 1, 0, 0, 0).Ticks;
        private string _elementTag;
        private DOMPathNode _targetPath;
        private DOMPathNode _path;
        private string _postData;
        private string _formTarget;
        private string _formAction;
        private string _linkTarget;
        private string _linkHref;
        private bool _isUserTyped;
        private IntPtr _frameIUnknown;
        private string _frameName;
        private long _navigationTime;
        /// <summary>
        /// Backs the settable Name and starts equal to ActionName; MessageBase.Load throws if it
        /// has been set to null.
        /// </summary>
        private string _navigateActionName = "Navigate";
        private string _url;
        /// <summary>
        /// Defaults to "Get" and is always written on store, even when no method was recorded.
        /// </summary>
        private string _method = "Get";

        /// <summary>
        /// Chains to the URL constructor with null; a URL can be supplied later through the
        /// property or LoadFieldsFromDictionary.
        /// </summary>
        public Navigate() : this(null)
        {
        }

        public Navigate(string url)
        {
            _url = url;
        }

        public string URL
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Name of the action
        /// </summary>
        public override string Name
        {
            get { return _navigateActionName; }
            set { _navigateActionName = value; }
        }

        public DOMPathNode Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }

        public DOMPathNode TargetPath
        {
            get
            {
                return _targetPath;
            }
            set
            {
                _targetPath = value;
            }
        }

        public string Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        public IntPtr FrameIUnknown
        {
            get { return _frameIUnknown; }
            set { _frameIUnknown = value; }
        }

        public string FrameName
        {
            get { return _frameName; }
            set { _frameName = value; }
        }
        public long NavigationTime
        {
            get { return _navigationTime; }
            set { _navigationTime = value; }
        }

        public string ElementTag
        {
            get { return _elementTag; }
            set { _elementTag = value; }
        }
        public string FormTarget
        {
            get { return _formTarget; }
            set { _formTarget = value; }
        }
        public string FormAction
        {
            get { return _formAction; }
            set { _formAction = value; }
        }

        public string LinkTarget
        {
            get { return _linkTarget; }
            set { _linkTarget = value; }
        }
        public string LinkHref
        {
            get { return _linkHref; }
            set { _linkHref = value; }
        }

        public bool IsUserTyped
        {
            get { return _isUserTyped; }
            set { _isUserTyped = value; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // By this point the base load has already consumed AppType and WindowIndex; an empty
            // dictionary leaves the URL as it was.
            if (attributes == null || attributes.Count == 0)
                return;

            if (attributes.ContainsKey(_urlAttribute))
            {
                this.URL = attributes[_urlAttribute];
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_urlAttribute, this.URL);
            // IntPtr.ToString writes the frame pointer as a decimal number, and the time stamp is
            // written as its raw long value, for example "0" when never set.
            attributes.Add(NavigateFrameIUnknown, _frameIUnknown.ToString());
            attributes.Add(NavigateTimeStamp, _navigationTime.ToString());
            attributes.Add(NavigateElementTag, _elementTag);
            // Form and link values are written only when non-empty, so a reader must check
            // ContainsKey; an empty FormTarget, for example, leaves that key absent. ElementTag,
            // by contrast, is added even when null.
            if (!string.IsNullOrEmpty(this.FormTarget))
            {
                attributes.Add(NavigateFormTarget, this.FormTarget);
            }
            if (!string.IsNullOrEmpty(this.FormAction))
            {
                attributes.Add(NavigateFormAction, this.FormAction);
            }
            attributes.Add(NavigateMethod, this.Method);
            if (!string.IsNullOrEmpty(this.LinkTarget))
            {
                attributes.Add(NavigateLinkTarget, this.LinkTarget);
            }
            if (!string.IsNullOrEmpty(this.LinkHref))
            {
                attributes.Add(NavigateLinkHref, this.LinkHref);
            }
            // bool.ToString gives "True" or "False".
            attributes.Add(NavigateUserTyped, this.IsUserTyped.ToString());
        }

        public override void Run()
        {
            // The COM Navigate signature takes flags, target frame, post data and headers by
            // reference. Passing the same null object for all four leaves each unspecified, so
            // only the URL steers the navigation.
            object empty = null;
            if (this.Browser != null)
            {
                this.Browser.Navigate(_url, ref empty, ref empty, ref empty, ref empty);
            }
        }
    }
}
