// Stands in for Internet Explorer's elements (mshtml): an element over a parsed HTML node, with plain positions and sizes.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using HtmlAgilityPack;
    using mshtml;

    /// <summary>An element of a page. The tag-specific interfaces are on the subclasses (Tags.cs).</summary>
    public class Element : Node, IHTMLElement, IHTMLElement2, IHTMLElement3, IHTMLElement4, IHTMLElement6, IHTMLUniqueName
    {
        // no layout: every element is a box of this size at the top left of the page
        internal const int Width = 100;
        internal const int Height = 20;

        private Style _style;
        private int _scrollTop, _scrollLeft;

        internal string Attr(string name)
        {
            HtmlAttribute a = Html.Attributes[name];
            return a == null ? null : a.DeEntitizeValue;
        }

        internal T Closest<T>() where T : Element
        {
            for (HtmlNode n = Html; n != null && n.NodeType == HtmlNodeType.Element; n = n.ParentNode)
            {
                T found = Doc.Wrap(n) as T;
                if (found != null)
                    return found;
            }
            return null;
        }

        internal IEnumerable<Element> Descendants()
        {
            return Html.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (Element)Doc.Wrap(n));
        }

        // the value that typing changes (text fields)
        internal virtual string TypedValue
        {
            get { return null; }
            set { }
        }

        internal virtual void DefaultClick()
        {
            AnchorElement link = Closest<AnchorElement>();
            if (link != null)
                link.Follow();
        }

        public override string nodeName
        {
            get { return tagName; }
        }

        public override object nodeValue
        {
            get { return null; }
        }

        public override object attributes
        {
            get { return new AttributeCollection(Html.Attributes.Select(a => new Attribute(a.OriginalName, a.DeEntitizeValue)).ToList()); }
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1)
        {
            Html.SetAttributeValue(strAttributeName, Convert.ToString(AttributeValue));
            Fire(new EventObject("DOMAttrModified") { attrName = strAttributeName });
        }

        public object getAttribute(string strAttributeName, int lFlags = 0)
        {
            // before IE8 standards mode an attribute is read through the element's property of that name (a field's current value)
            System.Reflection.PropertyInfo property = Doc.documentMode >= 8 ? null : GetType().GetProperty(strAttributeName,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (property != null && property.GetIndexParameters().Length == 0 && (property.PropertyType == typeof(string) || property.PropertyType.IsValueType))
                return property.GetValue(this, null);
            return Attr(strAttributeName);
        }

        public bool removeAttribute(string strAttributeName, int lFlags = 1)
        {
            bool had = Html.Attributes[strAttributeName] != null;
            Html.Attributes.Remove(strAttributeName);
            if (had)
                Fire(new EventObject("DOMAttrModified") { attrName = strAttributeName });
            return had;
        }

        public string className
        {
            get { return Attr("class") ?? ""; }
        }

        public string id
        {
            get { return Attr("id") ?? ""; }
        }

        public string tagName
        {
            get { return Html.Name.ToUpperInvariant(); }
        }

        public IHTMLElement parentElement
        {
            get { return Html.ParentNode == null ? null : Doc.Wrap(Html.ParentNode) as Element; }
        }

        public IHTMLStyle style
        {
            get { return _style ?? (_style = new Style(this)); }
        }

        public object document
        {
            get { return Doc; }
        }

        public string title
        {
            get { return Attr("title") ?? ""; }
        }

        public void scrollIntoView(object varargStart)
        {
        }

        public int offsetLeft
        {
            get { return 0; }
        }

        public int offsetTop
        {
            get { return 0; }
        }

        public int offsetWidth
        {
            get { return Width; }
        }

        public int offsetHeight
        {
            get { return Height; }
        }

        public IHTMLElement offsetParent
        {
            get { return Html.Name == "body" || Html.Name == "html" ? null : Doc.body; }
        }

        public string innerHTML
        {
            get { return Html.InnerHtml; }
            set { Html.InnerHtml = value; }
        }

        public bool isContentEditable
        {
            get { return Html.GetAttributeValue("contenteditable", "") == "true" || Doc.designMode == "on"; }
        }

        public string innerText
        {
            get { return HtmlEntity.DeEntitize(Html.InnerText); }
        }

        public string outerHTML
        {
            get { return Html.OuterHtml; }
        }

        /// <summary>Fires click and, unless a handler cancels it, does what the element does when clicked.</summary>
        public virtual void click()
        {
            if (Fire("click"))
                DefaultClick();
        }

        public object children
        {
            get { return new ElementCollection(Html.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (Element)Doc.Wrap(n))); }
        }

        public object all
        {
            get { return new ElementCollection(Descendants()); }
        }

        public IHTMLCurrentStyle currentStyle
        {
            get { return new CurrentStyle((Style)style); }
        }

        public IHTMLRectCollection getClientRects()
        {
            return new RectCollection(new Rect());
        }

        public IHTMLRect getBoundingClientRect()
        {
            return new Rect();
        }

        public void focus()
        {
            Doc.Focus(this);
        }

        // a change of the scroll position fires scroll, as IE does
        public int scrollTop
        {
            get { return _scrollTop; }
            set { if (_scrollTop != value) { _scrollTop = value; Fire("scroll"); } }
        }

        public int scrollLeft
        {
            get { return _scrollLeft; }
            set { if (_scrollLeft != value) { _scrollLeft = value; Fire("scroll"); } }
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return new ElementCollection(Descendants().Where(e => v == "*" || e.Html.Name == v.ToLowerInvariant()));
        }

        public bool FireEvent(string bstrEventName, ref object pvarEventObject)
        {
            EventObject e = new EventObject(pvarEventObject as EventObject);
            e.initEvent(Strip(bstrEventName), new EventObject(Strip(bstrEventName)).bubbles, true);
            return Fire(e);
        }

        public IHTMLDOMAttribute getAttributeNode(string bstrName)
        {
            string value = Attr(bstrName);
            return value == null ? null : new Attribute(bstrName, value);
        }

        public IHTMLElementCollection getElementsByClassName(string v)
        {
            return new ElementCollection(Descendants().Where(e => e.className.Split(' ').Contains(v)));
        }

        public int uniqueNumber { get; internal set; }
    }
}
