/*
 * Turns a browser navigation into a recorded Navigate action by deciding whether it came from a
 * link, a form submission, or a plain window or frame navigation. An instance is built around the
 * source element. setLocation or DocLocation supplies the document location that link and form
 * matching resolve relative addresses against. CreateNavigateAction then classifies the navigation
 * and switches Src to the matching form when it finds one. Link and form navigations get a DOM
 * path generated on the browser's UI thread, while all others go to the static
 * CreateWindowNavigation. Built actions are normally also stored in the static LastSentAction,
 * which all instances share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    public class HTTPWebAction : DOMAction
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(HTTPWebAction));
        
        /// <summary>
        /// Shared by all instances with no locking. It is replaced whenever CreateNavigateAction
        /// finishes classifying a link or form, and on every CreateWindowNavigation call.
        /// </summary>
        public static Navigate LastSentAction = new Navigate();
        public enum HTTPWebActionType
        {
            /// <summary>
            /// Not clear regarding what the event is.
            /// </summary>
            UnKnown = 0,
            /// <summary>
            /// A form submit.
            /// </summary>
            FormSubmit = 1,
            /// <summary>
            /// A hyper link navigation.
            /// </summary>
            LinkNavigate = 2,
            /// <summary>
            /// A window navigation, e.g. url navigation using ie address bar.
            /// </summary>
            WindowNavigate = 3,
            /// <summary>
            /// Navigate inside a frame/iframe with request path. 
            /// </summary>
            FrameNavigate = 4,
        }
        /// <summary>
        /// Initializes a new instance of the HTTPWebAction class.
        /// </summary>
        public HTTPWebAction() : base(null) { }
        /// <summary>
        /// Initializes a new instance of the HTTPWebAction class.
        /// </summary>
        /// <param name="src">The src.</param>
        public HTTPWebAction(IHTMLElement src) : base(src) { }

        public const string WebHTTPEventType = "EventType";
        public const string WebHTTPFormAction = "FormAction";
        public const string ActionName = "WebHTTPAction";
        /// <summary>Stores the TIMESTAMP attribute name. </summary>
        public const string WebHTTPTimeStamp = "TimeStamp";
        /// <summary>Stores the ELEMENTTAG attribute name. </summary>
        public const string WebHTTPElementTag = "ElementTag";
        /// <summary>Stores the WebHTTP Method attribute name. </summary>
        public const string WebHTTPMethod = "Method";
        /// <summary>Stores the URL attribute name. </summary>
        public const string Url = "Url";
        /// <summary>
        /// Defaults to Get. CreateNavigateAction sets Post on the Navigate it builds, not on this
        /// field.
        /// </summary>
        String _method = "Get";
        /// <summary>
        /// Name is writable here, so the stored action name can differ from ActionName.
        /// </summary>
        private String _actionName = "WebHTTPAction";
        HTTPWebActionType _actionType = HTTPWebActionType.UnKnown;
        string _eventType = null;
        string _formAction = null;
        string _elementTag;
        long _actionTime;

        /// <summary>
        /// Location of Src's document as captured by setLocation. Link and form matching resolve
        /// relative href and action values against it.
        /// </summary>
        IHTMLLocation _location;

        string _url;

        /// <summary>
        /// Get or set the http web action type.
        /// </summary>
        public HTTPWebActionType ActionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                _actionType = value;
            }
        }

        /// <summary>
        /// Get or set the event type occur for this action
        /// </summary>
        public String EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                _eventType = value;
            }
        }

        /// <summary>
        /// Get or set the form action. It is the url that is not the same as Url from the document location.href, but the absolute url based on the location.href, sometime equals to the Url
        /// </summary>
        public String FormAction
        {
            get
            {
                return _formAction;
            }
            set
            {
                _formAction = value;
            }
        }

        /// <summary>
        /// Get or set the document location retrieved from the document. it is for matching the actionType as FormSubmit, LinkNavigate
        /// </summary>
        public IHTMLLocation DocLocation
        {
            get
            {
                return _location;                
            }
            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Get or set the method, eg. Post
        /// </summary>
        public String Method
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

        /// <summary>
        /// Get or set the action time
        /// </summary>
        public long ActionTime
        {
            get
            {
                return _actionTime;
            }
            set
            {
                _actionTime = value;
            }
        }

        /// <summary>
        /// Get or set for the tag name of the element upon which action is to be performed
        /// </summary>
        public string ElementTag
        {
            get
            {
                return _elementTag;
            }
            set
            {
                _elementTag = value;
            }
        }
        /// <summary>
        /// Returns name of the action
        /// </summary>
        public override string Name
        {
            get
            {
                return _actionName;
            }
            set
            {
                _actionName = value;
            }
        }

        /// <summary>
        /// Get or set the Url
        /// </summary>
        public String NavUrl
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

        /// <summary>
        /// Writes this action's fields after the base fields. Dictionary.Add throws on a key that
        /// is already present, so none of these keys may be in the dictionary yet. FormAction is
        /// skipped when null or empty, while ElementTag, EventType and the Url can be added with
        /// null values.
        /// </summary>
        public override void StoreFieldsToDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_windowIndexAttribute, WindowIndex.ToString());
            if (!string.IsNullOrEmpty(FormAction))
            {
                attributes.Add(WebHTTPFormAction, FormAction);
            }
            attributes.Add(WebHTTPMethod, Method);
            attributes.Add(WebHTTPTimeStamp, ActionTime.ToString());
            attributes.Add(WebHTTPElementTag, ElementTag);
            attributes.Add(WebHTTPEventType, EventType);
            attributes.Add(Url, NavUrl);
        }

        /// <summary>
        /// Captures the location of Src's document, or clears it when there is no Src. Any error is
        /// logged and leaves the earlier location in place.
        /// </summary>
        public void setLocation()
        {
            try
            {
                if (Src != null)
                {
                    IHTMLDocument2 doc = Src.document as IHTMLDocument2;
                    _location = doc.location;
                }
                else
                {
                    _location = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("setLocation error: " + ex);
            }
        }

        /// <summary>
        /// Classifies a navigation and builds its Navigate. The link test runs first, and the form
        /// test runs only when it fails. If either passes, the result is a link or form navigation
        /// with a path built from Src; otherwise the work goes to CreateWindowNavigation. A
        /// non-root navigation also records the frame's COM pointer and the target frame name.
        /// Errors are logged and the Navigate built so far is returned.
        /// </summary>
        public Navigate CreateNavigateAction(String url, object postData, object pDisp, bool isCausedByRootDocument, int browserIndex, IHTMLDocument2 rootDoc2, String targetFrame, bool isUserTyped)
        {
            Navigate navAction = null;
            try
            {
                navAction = new Navigate();
                _logger.Debug("start CreateNavigateAction: " + (Src != null ? Src.tagName : "src=null") + ", eventType: " + EventType + ", actionType: " + ActionType);
                bool isLink = isLinkNavigate(url, postData);
                bool isFormSubmt = false;
                if (!isLink)
                    isFormSubmt = isFormSubmit(url, postData);
                if (isLink || isFormSubmt)
                {
                    IntPtr ifcPtr = ComUtil.GetWrappedObjectPtr(pDisp);
                    if (!isCausedByRootDocument)
                    {
                        navAction.FrameIUnknown = ifcPtr;
                        navAction.FrameName = targetFrame;
                    }

                    // isFormSubmit may have replaced Src with the matched form, so this check sees
                    // the form rather than the clicked control.
                    if (isFormSubmt && Src != null && Src is IHTMLFormElement)
                    {
                        IHTMLFormElement srcForm = Src as IHTMLFormElement;
                        navAction.FormAction = srcForm.action;
                        navAction.FormTarget = srcForm.target;
                    }
                    else if (isLink && Src != null && Src is IHTMLAnchorElement)
                    {
                        IHTMLAnchorElement srcLink = Src as IHTMLAnchorElement;
                        navAction.LinkTarget = srcLink.target;
                        navAction.LinkHref = srcLink.href;

                        string id = Src.id;
                        string name = srcLink.name;
                        // An anchor whose id and name are both exactly overridelink produces no
                        // new action. The stored LastSentAction is returned unchanged and is not
                        // replaced.
                        if(string.Equals(id, "overridelink") && string.Equals(name, "overridelink"))
                        {
                            navAction = HTTPWebAction.LastSentAction;
                            return navAction;
                        }
                    }
                    navAction.URL = URLUtil.EncodeQueryString(url);
                    ContainerControl ctl = IEManager.UIContainers[browserIndex];
                    // Path is generated on the UI container for browserIndex with Invoke, which
                    // waits for it to finish, so Path is set when the next line reads it.
                    ctl.Invoke(new IEManager.UIJob(GenerateHTTPWebPath));
                    navAction.Path = Path;

                    navAction.TargetPath = GenerateTargetPath(browserIndex, isCausedByRootDocument, targetFrame);
                    navAction.ElementTag = Src.tagName;
                    // Post is chosen only by the presence of post data; otherwise the Navigate
                    // keeps its own default method.
                    if (postData != null)
                    {
                        navAction.Method = "Post";

                    }
                    LastSentAction = navAction;
                }
                else
                {
                    return CreateWindowNavigation(pDisp, isCausedByRootDocument, browserIndex, rootDoc2, url, targetFrame, isUserTyped);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("CreateNavigateAction error: " + ex);
            }
            return navAction;
        }
		  
		   /// <summary>
		   /// Builds the DOM path of Src. For a form, it replaces the action attribute of the last
		   /// path node with the action resolved against the document location, so the path holds
		   /// an absolute address. Failures are logged with only the tag name.
		   /// </summary>
		   public void GenerateHTTPWebPath()
		   {
				if (Src != null)
				{
					 try
					 {
						  Path = DOMPathCreator.GenerateHTTPWebPath(Src);
				   
						  if (Src is IHTMLFormElement)
						  {
								IHTMLFormElement form = Src as IHTMLFormElement;
								
								DOMPathNode node = Path.getLastNode();

								IHTMLDocument2 doc = Src.document as IHTMLDocument2;
								string url = URLUtil.GetAbsoluteUrl(doc.location, form.action);
								node.Attributes.Remove("action");
								node.Attributes.Add("action", url);
						  }
					 }
					 catch
					 {
						  _logger.Error("GenerateHTTPWebPath Error: " +  Src.tagName);
					 }
				}
			 }

        

        /// <summary>
        /// Describes where the navigation lands: a window node carrying the browser index, plus a
        /// frame child when the navigation is not in the root document. The frame child gets a name
        /// only when a target frame name is known. Example: browserIndex 0 with target frame main
        /// gives window(index=0) followed by frame(name=main, tag=frame).
        /// </summary>
        private DOMPathNode GenerateTargetPath(int browserIndex, bool isRoot, String targetFrameName)
        {
            DOMPathNode node = new DOMPathNode();
            node.Type = DOMPathNode.NodeType.window;
            node.Attributes.Add("index", browserIndex.ToString());

            if (!isRoot)
            {
                DOMPathNode childNode = new DOMPathNode();
                childNode.Type = DOMPathNode.NodeType.frame;
                if (!string.IsNullOrEmpty(targetFrameName))
                {
                    childNode.Attributes.Add("name", targetFrameName);
                }
                childNode.Attributes.Add("tag", "frame");
                node.Next = childNode;
            }
            return node;
        }

        /// <summary>
        /// Builds a Navigate for a navigation not tied to a link or form. For a frame, it looks up
        /// the frame or iframe element in the root document whose content is the navigated
        /// browser's document and passes it to the frame path builder; a failed lookup is only
        /// logged and leaves the element null. For the root document, it records whether the
        /// address was typed by the user. The result is stored in LastSentAction even when building
        /// the path failed.
        /// </summary>
        public static Navigate CreateWindowNavigation(object pDisp, bool isCausedByRootDocument, int browserIndex, IHTMLDocument2 rootDoc2, String url, String targetFrame, bool isUserTyped)
        {
            Navigate navAction = new Navigate();
            IntPtr ifcPtr = ComUtil.GetWrappedObjectPtr(pDisp);
            navAction.URL = URLUtil.EncodeQueryString(url);
            try
            {
                bool isFrame = !isCausedByRootDocument;
                if (isFrame)
                {
                    IHTMLFrameBase frameEle = null;
                    try
                    {
                        IHTMLDocument2 frameDoc2 = (pDisp as SHDocVw.IWebBrowser2).Document as IHTMLDocument2;
                        frameEle = getFrameElementInDoc(rootDoc2, frameDoc2);
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                    navAction.FrameName = targetFrame;
                    navAction.FrameIUnknown = ifcPtr;

                    navAction.Path = DOMPathCreator.GenerateHTTPWebFramePath(browserIndex, url, targetFrame, frameEle);
                    navAction.ElementTag = "frame";
                }
                else
                {
                    navAction.IsUserTyped = isUserTyped;
                    navAction.Path = DOMPathCreator.GenerateHTTPWebWindowPath(browserIndex);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("pure navigate error: " + ex);
            }
            LastSentAction = navAction;
            return navAction;
        }        

        /// <summary>
        /// Only a navigation without post data from an anchor Src can count as a link. It matches
        /// when the anchor's href equals the url, or resolves against the stored location to an
        /// address that URLUtil.CompareUrl accepts. A match also sets ActionType to LinkNavigate.
        /// </summary>
        private bool isLinkNavigate(String url, Object postData)
        {
            bool isLink = false;
            if (postData == null)
            {
                if (Src is IHTMLAnchorElement)
                {
                    IHTMLAnchorElement link = Src as IHTMLAnchorElement;
                    string href = link.href;
                    _logger.Debug("link.href = " + href + ", url = " + url);
                    if (compareLinkHref(link, _location, url))
                    {
                        isLink = true;
                        ActionType = HTTPWebActionType.LinkNavigate;
                    }
                }
                else
                {
                }
            }
            return isLink;
        }
        /// <summary>
        /// An ActionType already set to FormSubmit is accepted without looking for a form.
        /// Otherwise, post data marks the type as FormSubmit, but a matching form is still needed
        /// to return true, and a found form replaces Src. With post data and no form, the type
        /// stays FormSubmit even though false is returned.
        /// </summary>
        private bool isFormSubmit(String url, Object postData)
        {
            bool isForm = false;
            if (ActionType == HTTPWebActionType.FormSubmit)
            {
                isForm = true;
            }
            else if (postData != null)
            {
                ActionType = HTTPWebActionType.FormSubmit;
            }
            if (!isForm)
            {
                IHTMLElement form = matchForm(Src, _location, url);
                if (form == null && postData != null)
                {
                    _logger.Debug("PostData != null, but cannot find correct form in the current document. Maybe in other documents?");
                }
                if (form != null)
                {
                    Src = form;
                    isForm = true;
                    ActionType = HTTPWebActionType.FormSubmit;
                }
            }
            return isForm;
        }
        /// <summary>
        /// Prefers the form that owns element when its action matches the url. Otherwise it scans
        /// the forms of element's document and returns the first match, or null.
        /// </summary>
        private static IHTMLElement matchForm(IHTMLElement element, IHTMLLocation location, String url)
        {
            IHTMLElement form = getForm(element);
            if (form == null)
            {
                if (element == null)
                {
                    return null;
                }
                IHTMLDocument2 doc = element.document as IHTMLDocument2;
                form = findFormInDocument(doc, location, url);
            }
            else
            {
                IHTMLFormElement formele = form as IHTMLFormElement;
                if (!compareFormAction(formele, location, url))
                {
                    IHTMLDocument2 doc = element.document as IHTMLDocument2;
                    form = findFormInDocument(doc, location, url);
                }
            }
            return form;
        }
        private static bool compareFormAction(IHTMLFormElement form, IHTMLLocation location, String url)
        {
            if (form == null) return false;
            string action = form.action;
            if (String.Compare(form.action, url) == 0)
                return true;
            String absoluteUrl = URLUtil.GetAbsoluteUrl(location, action);
            if (String.Compare(form.method, "get") == 0)
            {
                return (url.StartsWith(absoluteUrl));
            }
            return URLUtil.CompareUrl(absoluteUrl, url);
        }
        /// <summary>
        /// Same two-step match as compareFormAction, but always through URLUtil.CompareUrl after
        /// the exact test.
        /// </summary>
        private static bool compareLinkHref(IHTMLAnchorElement link, IHTMLLocation docLocation, String url)
        {
            if (link == null) return false;
            String href = link.href;
            if (String.Compare(href, url) == 0)
                return true;

            String absoluteUrl = URLUtil.GetAbsoluteUrl(docLocation, href);
            return URLUtil.CompareUrl(absoluteUrl, url);
        }
        /// <summary>
        /// Returns the first form in document order whose action matches; entries that are not
        /// forms are skipped.
        /// </summary>
        private static IHTMLElement findFormInDocument(IHTMLDocument2 doc2, IHTMLLocation location, String url)
        {
            IHTMLElementCollection formcoll = doc2.forms;
            foreach (Object ele in formcoll)
            {
                if (ele is IHTMLFormElement)
                {
                    IHTMLFormElement form = ele as IHTMLFormElement;
                    if (compareFormAction(form, location, url))
                        return form as IHTMLElement;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the element itself when it is a form, or the form that owns a button or input
        /// element. Any other element gives null.
        /// </summary>
        public static IHTMLElement getForm(IHTMLElement element)
        {
            if (element == null || element is IHTMLFormElement)
            {
                return element;
            }
            bool isButton = element is IHTMLButtonElement || element is IHTMLInputElement || element is IHTMLButtonElement;
            if (isButton)
            {
                if (element is IHTMLButtonElement)
                {
                    IHTMLButtonElement btn = element as IHTMLButtonElement;
                    return btn.form as IHTMLElement;
                }
                if (element is IHTMLInputElement)
                {
                    IHTMLInputElement input = element as IHTMLInputElement;
                    return input.form as IHTMLElement;
                }
                if (element is IHTMLInputButtonElement)
                {
                    IHTMLInputButtonElement btn = element as IHTMLInputButtonElement;
                    return btn.form as IHTMLElement;
                }
            }
            return null;
        }
        /// <summary>
        /// Walks up from element and returns the nearest enclosing anchor, or element itself if it
        /// is one. It stops at the first form, so an element in a form that sits inside an anchor
        /// gives null.
        /// </summary>
        public static IHTMLElement getLink(IHTMLElement element)
        {
            IHTMLElement ele = element;
            while (ele != null)
            {
                if (ele is IHTMLAnchorElement || ele is IHTMLFormElement)
                    break;
                ele = ele.parentElement;
            }
            if (ele is IHTMLAnchorElement)
            {
                return ele;
            }
            return null;
        }

        /// <summary>
        /// Looks up the frame element whose document is the one shown by pDisp; any error is logged
        /// and gives null.
        /// </summary>
        private static IHTMLFrameBase getFrameElement(Object pDisp, String targetFrameName, IHTMLDocument2 rootDoc2)
        {
            try
            {
                IHTMLDocument2 frameDoc2 = (pDisp as SHDocVw.IWebBrowser2).Document as IHTMLDocument2;
                IHTMLFrameBase frameEle = getFrameElementInDoc(rootDoc2, frameDoc2);
                return frameEle;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of doc2 for the frame or iframe element whose content document equals
        /// targetDoc. Every frame element, together with the frames nested inside it, is searched
        /// before any iframe. A frame whose document cannot be read throws, and is logged and
        /// skipped. Returns null when either document is null or nothing matches.
        /// </summary>
        private static IHTMLFrameBase getFrameElementInDoc(IHTMLDocument2 doc2, IHTMLDocument2 targetDoc)
        {
            if (doc2 == null || targetDoc == null)
                return null;
            IHTMLDocument3 doc3 = doc2 as IHTMLDocument3;

            IHTMLElementCollection frames = doc3.getElementsByTagName("frame");
            IHTMLElementCollection iframes = doc3.getElementsByTagName("iframe");

            IEnumerator frameenum = frames.GetEnumerator();
            IEnumerator iframeenum = iframes.GetEnumerator();
            frameenum.MoveNext();
            while (frameenum.Current != null)
            {
                try
                {
                    IHTMLFrameBase2 frame = frameenum.Current as IHTMLFrameBase2;
                    IHTMLDocument2 childDoc = frame.contentWindow.document;
                    if (FrameUtil.IsDocumentEqual(childDoc, targetDoc))
                    {
                        return frame as IHTMLFrameBase;
                    }
                    IHTMLFrameBase frameEle = getFrameElementInDoc(childDoc, targetDoc);
                    if (frameEle != null)
                    {
                        return frameEle;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Info("error occur as expected: " + ex);
                }
                frameenum.MoveNext();
            }
            iframeenum.MoveNext();
            while (iframeenum.Current != null)
            {
                try
                {
                    IHTMLFrameBase2 frame = iframeenum.Current as IHTMLFrameBase2;
                    IHTMLDocument2 childDoc = frame.contentWindow.document;
                    if (FrameUtil.IsDocumentEqual(childDoc, targetDoc))
                    {
                        return frame as IHTMLFrameBase;
                    }
                    IHTMLFrameBase frameEle = getFrameElementInDoc(childDoc, targetDoc);
                    if (frameEle != null)
                    {
                        return frameEle;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Info("error occur as expected: " + ex);
                }
                iframeenum.MoveNext();
            }
            return null;
        }
    }

}
