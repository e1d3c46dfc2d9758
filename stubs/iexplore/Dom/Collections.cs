// Stands in for Internet Explorer's DOM collections and small objects (mshtml): collections, attributes, style, rectangles, location.
namespace IEStandIn
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using mshtml;

    public class ElementCollection : IHTMLElementCollection
    {
        private readonly List<Element> _items;

        internal ElementCollection(IEnumerable<Element> items)
        {
            _items = items.ToList();
        }

        public int length
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// A number gives the element at that position; a name gives the elements of that id or name: the one at index
        /// when an index is given, else the only one, or a collection of them.
        /// </summary>
        public object item(object name, object index)
        {
            int position;
            if (name is int || name is short || name is long || name is double || (name is string && int.TryParse((string)name, out position)))
            {
                position = Convert.ToInt32(name);
                return position >= 0 && position < _items.Count ? _items[position] : null;
            }
            string key = name as string;
            if (key == null)
                return null;
            List<Element> named = _items.Where(e => e.id == key || e.Attr("name") == key).ToList();
            if (index is int)
                return (int)index >= 0 && (int)index < named.Count ? named[(int)index] : null;
            return named.Count == 0 ? null : named.Count == 1 ? (object)named[0] : new ElementCollection(named);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    /// <summary>document.frames: the windows of the document's frames and iframes.</summary>
    public class FramesList : FramesCollection
    {
        private readonly List<Window> _windows;

        internal FramesList(IEnumerable<Window> windows)
        {
            _windows = windows.Where(w => w != null).ToList();
        }

        public object item(ref object pvarIndex)
        {
            string name = pvarIndex as string;
            if (name != null)
                return _windows.FirstOrDefault(w => w.name == name);
            int i = Convert.ToInt32(pvarIndex);
            return i >= 0 && i < _windows.Count ? _windows[i] : null;
        }

        public int length
        {
            get { return _windows.Count; }
        }
    }

    public class ChildrenCollection : IHTMLDOMChildrenCollection
    {
        private readonly List<IHTMLDOMNode> _nodes;

        internal ChildrenCollection(List<IHTMLDOMNode> nodes)
        {
            _nodes = nodes;
        }

        public int length
        {
            get { return _nodes.Count; }
        }

        public object item(int index)
        {
            return index >= 0 && index < _nodes.Count ? _nodes[index] : null;
        }
    }

    public class Attribute : IHTMLDOMAttribute, IHTMLDOMAttribute2
    {
        internal Attribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public bool specified
        {
            get { return true; }
        }

        public string name { get; private set; }

        public string value { get; private set; }
    }

    /// <summary>The attributes an element has (only the specified ones).</summary>
    public class AttributeCollection : IHTMLAttributeCollection
    {
        private readonly List<Attribute> _attributes;

        internal AttributeCollection(List<Attribute> attributes)
        {
            _attributes = attributes;
        }

        public object item(ref object name)
        {
            string key = name as string;
            if (key == null)
                return null;
            if (key != null)
                return _attributes.FirstOrDefault(a => string.Equals(a.name, key, StringComparison.OrdinalIgnoreCase));
            int i = Convert.ToInt32(name);
            return i >= 0 && i < _attributes.Count ? _attributes[i] : null;
        }

        public int length
        {
            get { return _attributes.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _attributes.GetEnumerator();
        }
    }

    /// <summary>An element's inline style, kept in its style attribute; names as in script (backgroundColor).</summary>
    public class Style : IHTMLStyle
    {
        private readonly Element _element;

        internal Style(Element element)
        {
            _element = element;
        }

        private static string Css(string name)
        {
            return string.Concat(name.Select(c => char.IsUpper(c) ? "-" + char.ToLowerInvariant(c) : c.ToString()));
        }

        private List<KeyValuePair<string, string>> Read()
        {
            return (_element.Attr("style") ?? "").Split(';').Select(d => d.Split(new[] { ':' }, 2)).Where(d => d.Length == 2)
                .Select(d => new KeyValuePair<string, string>(d[0].Trim().ToLowerInvariant(), d[1].Trim())).ToList();
        }

        internal string Get(string name)
        {
            return Read().Where(d => d.Key == Css(name)).Select(d => d.Value).LastOrDefault();
        }

        internal void Set(string name, object value)
        {
            List<KeyValuePair<string, string>> declarations = Read().Where(d => d.Key != Css(name)).ToList();
            if (value != null && value.ToString().Length > 0)
                declarations.Add(new KeyValuePair<string, string>(Css(name), value.ToString()));
            if (declarations.Count == 0)
                _element.removeAttribute("style");
            else
                _element.setAttribute("style", string.Join("; ", declarations.Select(d => d.Key + ": " + d.Value)));
        }

        public object backgroundColor
        {
            get { return Get("backgroundColor") ?? ""; }
            set { Set("backgroundColor", value); }
        }

        public string backgroundImage
        {
            get { return Get("backgroundImage") ?? ""; }
            set { Set("backgroundImage", value); }
        }

        public string borderLeftWidth
        {
            get { return Get("borderLeftWidth") ?? ""; }
        }

        public object getAttribute(string strAttributeName, int lFlags = 0)
        {
            return Get(strAttributeName) ?? "";
        }

        public bool removeAttribute(string strAttributeName, int lFlags = 1)
        {
            bool had = Get(strAttributeName) != null;
            Set(strAttributeName, null);
            return had;
        }
    }

    /// <summary>The computed style: the inline style over the defaults (no style sheets).</summary>
    public class CurrentStyle : IHTMLCurrentStyle
    {
        private readonly Style _style;

        internal CurrentStyle(Style style)
        {
            _style = style;
        }

        public object backgroundColor
        {
            get { return _style.Get("backgroundColor") ?? "transparent"; }
        }

        public string backgroundImage
        {
            get { return _style.Get("backgroundImage") ?? "none"; }
        }

        public string borderColor
        {
            get { return _style.Get("borderColor") ?? "#000000"; }
        }

        public string borderWidth
        {
            get { return _style.Get("borderWidth") ?? "medium"; }
        }
    }

    /// <summary>An element's box: every element is Element.Width x Element.Height at the top left.</summary>
    public class Rect : IHTMLRect
    {
        public int left
        {
            get { return 0; }
        }

        public int top
        {
            get { return 0; }
        }

        public int right
        {
            get { return Element.Width; }
        }

        public int bottom
        {
            get { return Element.Height; }
        }
    }

    public class RectCollection : IHTMLRectCollection
    {
        private readonly Rect _rect;

        internal RectCollection(Rect rect)
        {
            _rect = rect;
        }

        public int length
        {
            get { return 1; }
        }

        public object item(ref object pvarIndex)
        {
            return Convert.ToInt32(pvarIndex) == 0 ? _rect : null;
        }
    }

    public class Location : IHTMLLocation
    {
        private readonly Uri _uri;

        internal Location(string url)
        {
            href = url;
            Uri.TryCreate(url, UriKind.Absolute, out _uri);
        }

        public string href { get; private set; }

        public string protocol
        {
            get { return _uri == null ? "" : _uri.Scheme + ":"; }
        }

        public string hostname
        {
            get { return _uri == null ? "" : _uri.Host; }
        }

        public string port
        {
            get { return _uri == null || _uri.IsDefaultPort || _uri.Port < 0 ? "" : _uri.Port.ToString(); }
        }

        public string pathname
        {
            get { return _uri == null ? "" : _uri.AbsolutePath; }
        }

        public override string ToString()
        {
            return href;
        }
    }
}
