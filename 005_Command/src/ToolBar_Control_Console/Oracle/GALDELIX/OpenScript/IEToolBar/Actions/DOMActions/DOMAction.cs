/*
 * Represents one browser action on an Internet Explorer DOM element and supplies the helpers its
 * subclasses share. An action is loaded from a MessageData or a string dictionary. The base class
 * reads its own fields first, then the document index, element index, tag and type are filled in.
 * The target element in Src is the default for the event helpers. These build IE event objects or
 * W3C DOM events, fire them on the element and hand the COM objects they obtained to ComUtil for
 * release. Static helpers also colour an element to highlight it and scroll it into view when
 * accessibility state or position checks say it is not visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Timers;
using log4net;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
	/// <summary>
	/// DOM action for browser
	/// </summary>
	public class DOMAction : ActionBase
	{
		/// <summary>
		/// Shared by the static and instance helpers, which log failures at Debug level instead of
		/// throwing.
		/// </summary>
		private static ILog _logger = LogManager.GetLogger(typeof(DOMAction));
		/// <summary>
		/// Keys looked up in the parameter dictionary by LoadFieldsFromDictionary to fill
		/// _documentIndex, _index, _tag and _type.
		/// </summary>
		private const string _documentIndexAttribute = "DocumentIndex";
		private const string _indexAttribute = "index";
		private const string _tagAttribute = "tag";
		private const string _typeAttribute = "type";
		
		string _absoluteLocator;
        private List<string> _attributes = new List<string>();
        private List<List<NameValuePair>> _customActionAttributes = new List<List<NameValuePair>>();
        private List<List<NameValuePair>> _customObjectAttributes = new List<List<NameValuePair>>();
        /// <summary>
        /// Starts true and is exposed read-only, so only this class or a subclass can mark the
        /// action as failed.
        /// </summary>
        protected bool _isActionSuccess = true;
        private IHTMLElement _src;
        private IHTMLElement _originalSrc;
        private DOMActionPlayer _player;
        private DOMPathNode _domPath;
        /// <summary>
        /// Stays 0 when the DocumentIndex key is absent and becomes -1 when its value is not an
        /// integer.
        /// </summary>
        private int _documentIndex;
        private int _index;
        private string _tag;
        private string _type;
        string _identificationName;
        /// <summary>
        /// When set, AppendDataTree adds it to the outgoing message's tree roots.
        /// </summary>
        private TreeNode _rootNode;

        public DOMAction()
        {
        }

        public DOMAction(IHTMLElement src)
        {
            _src = src;
        }

        public TreeNode RootNode
        {
            get { return _rootNode; }
            set { _rootNode = value; }
        }

        public IHTMLElement Src
        {
            get { return _src; }
            set { _src = value; }
        }

        public IHTMLElement OriginalSrc
        {
            get { return _originalSrc; }
            set { _originalSrc = value; }
        }

        public DOMPathNode Path
        {
            get { return _domPath; }
            set { _domPath = value; }
        }

        public DOMActionPlayer Player
        {
            get { return _player; }
            set { _player = value; }
        }

        /// <summary>
        /// There is no setter; this value and Index, Tag and Type come only from
        /// LoadFieldsFromDictionary.
        /// </summary>
        public int DocumentIndex
        {
            get { return _documentIndex; }
        }

        public int Index
        {
            get { return _index; }
        }

        public string Tag
        {
            get { return _tag; }
        }

        public string Type
        {
            get { return _type; }
        }

        public string IdentificationName
        {
            get { return _identificationName; }
            set { _identificationName = value; }
        }

        public List<string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public List<List<NameValuePair>> CustomObjectAttributes
        {
            get { return _customObjectAttributes; }
            set { _customObjectAttributes = value; }
        }
        public List<List<NameValuePair>> CustomActionAttributes
        {
            get { return _customActionAttributes; }
            set { _customActionAttributes = value; }
        }

        public bool IsActionSuccess
        {
            get { return _isActionSuccess; }
        }

        public string AbsoluteLocator{
        	get{
        		return _absoluteLocator;
        	}
        	set{
        		_absoluteLocator = value;
        	}
        }

        /// <summary>
        /// Passes no property name, so the onpropertychange branch of the three-argument overload
        /// never sets propertyName.
        /// </summary>
        public static void FireEvent(IHTMLElement element, string eventName)
        {
            FireEvent(element, eventName, null);

        }

        /// <summary>
        /// Fires a legacy IE event on the element, using an event object whose client coordinates
        /// point at the centre of the element's bounding rectangle. Any exception is caught and
        /// logged at Debug, so callers get no sign of failure. This includes a document that does
        /// not cast or an element that lacks the needed interfaces. The finally block passes the
        /// rectangle, event object and document to ComUtil.SafeReleaseComObject whether or not they
        /// were obtained.
        /// </summary>
        public static void FireEvent(IHTMLElement element, string eventName, string propertyName)
        {
            IHTMLDocument4 ihtmldocument4 = null;
            object pvarEventObject = null;
            IHTMLEventObj2 ihtmleventobj2 = null;
            IHTMLRect ihtmlrect = null;
            try
            {
                ihtmldocument4 = element.document as IHTMLDocument4;
                ihtmleventobj2 = ihtmldocument4.CreateEventObject(ref pvarEventObject) as IHTMLEventObj2;
                // IndexOf must return more than 0, so "mouse" has to follow a prefix:
                // "onmousedown" gives 2 and sets button 1. "onclick" matches through a
                // case-insensitive compare.
                if (eventName.IndexOf("mouse") > 0 || string.Compare(eventName, "onclick", true) == 0)
                {
                    ihtmleventobj2.button = 1;
                }
                // The property name is applied only to onpropertychange, compared
                // case-insensitively, and only when one was given.
                if (string.Compare(eventName, "onpropertychange", true) == 0 && propertyName != null)
                {
                    ihtmleventobj2.propertyName = propertyName;
                }
                ihtmlrect = (element as IHTMLElement2).getBoundingClientRect();
                // Integer midpoint, e.g. left 10 and right 111 give (111 + 10) / 2 = 60.
                ihtmleventobj2.clientX = (ihtmlrect.right + ihtmlrect.left) / 2;
                ihtmleventobj2.clientY = (ihtmlrect.bottom + ihtmlrect.top) / 2;
                // FireEvent takes the event object by ref as an object, so it is put in a local
                // first.
                object objEvent = ihtmleventobj2;
                IHTMLElement3 ihtmlelement3 = element as IHTMLElement3;
                ihtmlelement3.FireEvent(eventName, ref objEvent);
            }
            catch (Exception ex)
            {
                _logger.Debug("Fire event(" + eventName + ") failed: " + ex.ToString());
            }
            finally
            {
            	_logger.Debug("Release FireEvent " + eventName);
            	ComUtil.SafeReleaseComObject(ihtmlrect);
                ComUtil.SafeReleaseComObject(ihtmleventobj2);
                ComUtil.SafeReleaseComObject(ihtmldocument4);
            }
        }

		/// <summary>
		/// The instance overloads target Src; if Src is null, the static helper fails inside its
		/// try block and only logs.
		/// </summary>
		protected void FireEvent(string onEvent)
		{
			FireEvent(Src, onEvent, null);
		}

        protected void FireEvent(string onEvent, string propertyName)
        {
            FireEvent(Src, onEvent, propertyName);
        }

        protected void DispatchEvent(string eventName)
        {
            DispatchEvent(Src, eventName);
        }

        /// <summary>
        /// Takes the W3C DOM path instead of IE's FireEvent: it creates a generic "Event" on the
        /// element's document that bubbles and can be cancelled, then dispatches it to the element.
        /// Failures are logged at Debug and swallowed, and the event and document are released in
        /// finally.
        /// </summary>
        protected void DispatchEvent(IHTMLElement element, string eventName)
        {
            IDocumentEvent doc = null;
            IDOMEvent evt = null;
            try
            {
                doc = element.document as IDocumentEvent;
                evt = doc.createEvent("Event");
                evt.initEvent(eventName, true, true);
                IEventTarget eventTarget = element as IEventTarget;
                eventTarget.dispatchEvent(evt);
            }
            catch (Exception ex)
            {
                _logger.Debug("DispatchEvent(" + eventName + ") failed: " + ex.ToString());
            }
            finally
            {
                ComUtil.SafeReleaseComObject(evt);
                ComUtil.SafeReleaseComObject(doc);
            }
        }

        /// <summary>
        /// Builds a DOM MouseEvents "contextmenu" event and dispatches it to the element, as a
        /// right click would. Screen coordinates come from MouseUtil.GetElementRect. Client
        /// coordinates come from the top-left corner of the element's first client rectangle, and
        /// an element with no client rectangles gets client position 0,0.
        /// </summary>
        protected void DispatchContextMenuEvent(IHTMLElement element)
        {
            IHTMLDocument2 doc = null;
            IHTMLWindow2 window = null;
            IDOMMouseEvent evt = null;
            IHTMLRectCollection clientRects = null;
            IHTMLRect rect = null;
            try
            {
                _logger.Debug("DispatchContextMenuEvent(contextmenu) : ");
                doc = element.document as IHTMLDocument2;
                window = doc.parentWindow;
                evt = ( (IDocumentEvent) doc).createEvent("MouseEvents") as IDOMMouseEvent;
                Rectangle r = MouseUtil.GetElementRect(element);
                clientRects = ((IHTMLElement2)element).getClientRects();
                int clickX = 0, clickY = 0;
                if (clientRects.length > 0)
                {
                	// item takes its index by ref as an object, so 0 is stored in an object local
                	// first.
                	object index = 0;
                	rect = clientRects.item(ref index) as IHTMLRect;
                	
                	clickX = rect.left;
                	clickY = rect.top;
                }

                // After the view come detail 1, screen X and Y, client X and Y, four modifier
                // flags that are all false, button 2 (the secondary button in the DOM mouse event
                // model) and no related target.
                evt.initMouseEvent("contextmenu", true, true, window, 1, r.X, r.Y, clickX, clickY, false, false, false, false, 2, null);
                IEventTarget eventTarget = element as IEventTarget;
                eventTarget.dispatchEvent(evt as IDOMEvent);
            }
            catch (Exception ex)
            {
                _logger.Debug("DispatchEvent(contextmenu) failed: " + ex.ToString());
            }
            finally
            {
            	ComUtil.SafeReleaseComObject(rect);
                ComUtil.SafeReleaseComObject(clientRects);
                ComUtil.SafeReleaseComObject(evt);
                ComUtil.SafeReleaseComObject(window);
                ComUtil.SafeReleaseComObject(doc);
            }
        }

        /// <summary>
        /// Load Action from MessageData
        /// </summary>
        /// <param name="message"></param>
        public override void Load(MessageData message)
        {
            // Checked before base.Load, so a nameless message is rejected before any field
            // changes.
            if (message.Name == null)
                throw new Exception("Property Name can't be null");

            base.Load(message);

            LoadFieldsFromDictionary(message.Parameters);
        }

        /// <summary>
        /// Reads only keys that are present, so absent keys leave earlier values in place; base
        /// fields load before the DOM-specific ones.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if(attributes.ContainsKey(_documentIndexAttribute))
            {
                // An unparsable DocumentIndex such as "abc" yields -1 rather than an exception.
                if (!int.TryParse(attributes[_documentIndexAttribute].ToString(), out _documentIndex))
                {
                    _documentIndex = -1;
                }
            }

            if(attributes.ContainsKey(_indexAttribute))
            {
                // Unlike DocumentIndex, int.Parse throws FormatException on a non-numeric index,
                // and the exception reaches the caller.
                _index = int.Parse(attributes[_indexAttribute].ToString());
            }

            if (attributes.ContainsKey(_tagAttribute))
            {
                _tag = attributes[_tagAttribute].ToString();
            }

            if (attributes.ContainsKey(_typeAttribute))
            {
                _type = attributes[_typeAttribute].ToString();
            }
        }

        /// <summary>
        /// Writes only what the base class stores; document index, index, tag and type are not
        /// written back.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
        }

        /// <summary>
        /// Adds identification data to an outgoing message, but only when both the message and the
        /// identification name are set. The existing RootNode, if any, is appended to TreeRoots. A
        /// new node built from Src's custom attributes plus AbsoluteLocator becomes RootSrc.
        /// </summary>
        public virtual void AppendDataTree(MessageData data)
        {
            if (data != null && _identificationName != null)
            {
            	if (RootNode != null) 
            		data.TreeRoots.Add(RootNode);
            	
               TreeNode root = new TreeNode();
               root.Attributes = DOMPathNode.GetCustomElementAttributes(Src);
               root.Attributes.Add("AbsoluteLocator", AbsoluteLocator);
               data.RootSrc = root;
               data.IdentificationName = _identificationName;
            }
        }

        /// <summary>
        /// Does nothing at this level, so any replay behaviour comes from overrides.
        /// </summary>
        public override void Run()
        {
        }

        public virtual void HighLight()
        {
            HighLight(Src);
        }

        /// <summary>
        /// Marks an element by setting its inline background colour and ignores a null element.
        /// BODY elements are skipped, as is any element whose document body
        /// SetText.IsContentEditable reports as editable. The colour is not restored here.
        /// </summary>
        public static void HighLight(IHTMLElement element)
        {
            if (element != null)
            {
                bool highLight = true;

                string tag = element.tagName;

                if (string.Compare(tag, "BODY", true) == 0)
                {
                    highLight = false;
                }
                else
                {
                    // doc and body are released after the check, whether or not highlighting goes
                    // ahead.
                    IHTMLDocument2 doc = element.document as IHTMLDocument2;
                    IHTMLElement body = doc.body;

                    if (doc != null && body != null)
                    {
                        if (SetText.IsContentEditable(body))
                        {
                            highLight = false;
                        }
                    }
                    ComUtil.SafeReleaseComObject(body);
                    ComUtil.SafeReleaseComObject(doc);
                }

                if (highLight)
                {
                    IHTMLStyle style = element.style;
                    style.backgroundColor = "#FF0066";

                    ComUtil.SafeReleaseComObject(style);
                }
            }
        }

        public virtual void ScrollIntoView()
        {
            ScrollIntoView(Src);
        }

        /// <summary>
        /// Scrolls the element to the top of the view only when a check says it is not visible.
        /// First comes the MSAA state: if it contains "offscreen" but not "None", the element is
        /// scrolled and the method returns at once. Otherwise the element rectangle is compared
        /// with the document rectangle. Last, the element's centre point is tested with
        /// Click.VerifyElementPosition, and either failure scrolls it.
        /// </summary>
        public static void ScrollIntoView(IHTMLElement element)
        {
            if (element != null)
            {
                // The MSAAObject is disposed both on the early return and on the fall-through
                // path.
                MSAAObject ieAcc = new MSAAObject(element);
                if (ieAcc.GetIAccInterface() != null)
                {
                    string state = ieAcc.GetState();

                    if (state.IndexOf("None", StringComparison.OrdinalIgnoreCase) < 0
                      && state.IndexOf("offscreen", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        //invisible because it is out of viewport. scroll to it.
                        element.scrollIntoView(true);

                        ieAcc.Dispose();
                        return;

                    }

                }
                ieAcc.Dispose();

                IHTMLDocument doc = element.document as IHTMLDocument;
                Rectangle elmenetPosition = MouseUtil.GetElementRect(element);

                Rectangle docPosition = MouseUtil.GetIHTMLDocumentPosition(doc);

                ComUtil.SafeReleaseComObject(doc);

                // Contains needs the whole element rectangle inside the document rectangle, so an
                // element that is only partly clipped is scrolled too.
                if (!docPosition.Contains(elmenetPosition))
                {
                    element.scrollIntoView(true);
                }

                // Verfiy the click position is avaliable?
                int clickX = (elmenetPosition.Left + elmenetPosition.Right) / 2;
                // Centre point, e.g. left 100 and right 200 give 150. The values are passed by
                // ref, so the verifier may change them, but they are not read afterwards.
                int clickY = (elmenetPosition.Top + elmenetPosition.Bottom) / 2;

                // Runs even after the previous scroll, so an element can be scrolled twice.
                if (!Click.VerifyElementPosition(element, ref clickX, ref clickY))
                {
                    // scroll to it.
                    element.scrollIntoView(true);
                }
            }
        }

    }
}
