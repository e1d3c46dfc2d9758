// Stands in for Internet Explorer's document (mshtml): a page parsed by HtmlAgilityPack, its elements made on first use.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using HtmlAgilityPack;
    using mshtml;

    public class Document : Node, IHTMLDocument2, IHTMLDocument3, IHTMLDocument4, IHTMLDocument7, IDocumentEvent, IMarkupContainer2
    {
        private readonly Dictionary<HtmlNode, Node> _nodes = new Dictionary<HtmlNode, Node>();
        private readonly Dictionary<uint, IHTMLChangeSink> _sinks = new Dictionary<uint, IHTMLChangeSink>();
        private readonly string _url;
        private readonly string _referrer;
        private readonly string _xml;
        private uint _lastCookie;
        private int _lastUnique;
        private Element _active;

        internal readonly Browser Browser;
        internal readonly Window Window;
        // the element the mouse is over (the last one a user action pointed at)
        internal Element Hovered;

        internal Document(Browser browser, Window window, string url, string html, string referrer)
        {
            Browser = browser;
            Window = window;
            _url = url;
            _referrer = referrer ?? "";
            // an XML file shows as its source in a page, as IE's default style sheet shows it; XMLDocument holds the XML
            if (html.TrimStart().StartsWith("<?xml", StringComparison.Ordinal))
            {
                _xml = html;
                html = "<html><head><title></title></head><body><pre>" + System.Net.WebUtility.HtmlEncode(html) + "</pre></body></html>";
            }
            // attribute names as written or set (setAttribute("Oracle_OS_WebDOM_ElementID")), as IE keeps them
            HtmlDocument page = new HtmlDocument { OptionOutputOriginalCase = true };
            page.LoadHtml(html);
            Html = page.DocumentNode;
            Doc = this;
            readyState = "loading";
        }

        /// <summary>The node object of a parsed node, the same object each time.</summary>
        internal Node Wrap(HtmlNode n)
        {
            if (n == Html)
                return this;
            Node node;
            if (!_nodes.TryGetValue(n, out node))
            {
                Element element = n.NodeType != HtmlNodeType.Element ? null : n.Name == "object" ? Controls.Create(n.GetAttributeValue("classid", null))
                    : Tags.Create(n.Name, n.GetAttributeValue("type", null));
                if (element != null)
                    element.uniqueNumber = ++_lastUnique;
                node = (Node)element ?? new TextNode();
                node.Html = n;
                node.Doc = this;
                _nodes[n] = node;
            }
            return node;
        }

        internal IEnumerable<Element> AllElements
        {
            get { return Html.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).Select(n => (Element)Wrap(n)); }
        }

        internal IEnumerable<Element> ByTag(string tag)
        {
            return AllElements.Where(e => e.Html.Name == tag);
        }

        internal string Resolve(string link)
        {
            Uri baseUri, resolved;
            return Uri.TryCreate(_url, UriKind.Absolute, out baseUri) && Uri.TryCreate(baseUri, link, out resolved) ? resolved.AbsoluteUri : link;
        }

        internal void Focus(Element element)
        {
            if (_active == element)
                return;
            Element old = _active;
            _active = element;
            if (old != null)
            {
                old.Fire("blur");
                old.Fire("focusout");
            }
            element.Fire("focus");
            element.Fire("focusin");
        }

        // the dirty-range sinks hear of each change of the markup
        internal void NotifyChange()
        {
            foreach (IHTMLChangeSink sink in _sinks.Values.ToList())
            {
                try
                {
                    sink.Notify();
                }
                catch (Exception e)
                {
                    Report("change sink " + sink.GetType() + " threw " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        internal override EventTarget EventParent
        {
            get { return Window; }
        }

        public override int nodeType
        {
            get { return 9; }
        }

        public override string nodeName
        {
            get { return "#document"; }
        }

        public override object nodeValue
        {
            get { return null; }
        }

        // read late-bound by the toolbar (HTMLUtil.GetDocumentMode): as IE11 picks it, from X-UA-Compatible, else
        // standards mode (11) with a doctype and quirks mode (5) without
        public int documentMode
        {
            get
            {
                Element meta = ByTag("meta").FirstOrDefault(m => string.Equals(m.Attr("http-equiv"), "X-UA-Compatible", StringComparison.OrdinalIgnoreCase));
                Match mode = Regex.Match(meta == null ? "" : meta.Attr("content") ?? "", @"IE=(?:EmulateIE)?(\d+|edge)", RegexOptions.IgnoreCase);
                if (mode.Success)
                    return mode.Groups[1].Value.ToLowerInvariant() == "edge" ? 11 : int.Parse(mode.Groups[1].Value);
                return Html.ChildNodes.Any(n => n.NodeType == HtmlNodeType.Comment && n.OuterHtml.StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase)) ? 11 : 5;
            }
        }

        public object Script
        {
            get { return Window.Script; }
        }

        // read late-bound by the toolbar (HTMLUtil.SaveXmlDocument): the XML of an XML page, else null
        public object XMLDocument
        {
            get { return _xml == null ? null : new XmlSource(_xml); }
        }

        public IHTMLElementCollection all
        {
            get { return new ElementCollection(AllElements); }
        }

        public IHTMLElement body
        {
            get { return ByTag("body").FirstOrDefault() ?? ByTag("frameset").FirstOrDefault(); }
        }

        public IHTMLElement activeElement
        {
            get { return _active ?? body; }
        }

        public IHTMLElementCollection forms
        {
            get { return new ElementCollection(ByTag("form")); }
        }

        public string title
        {
            get { return ByTag("title").Select(t => t.innerText.Trim()).FirstOrDefault() ?? ""; }
        }

        public string readyState { get; internal set; }

        public FramesCollection frames
        {
            get { return new FramesList(AllElements.OfType<FrameBaseElement>().Select(f => (Window)f.contentWindow)); }
        }

        public IHTMLLocation location
        {
            get { return new Location(_url); }
        }

        public string referrer
        {
            get { return _referrer; }
        }

        public string url
        {
            get { return _url; }
        }

        public string designMode
        {
            get { return "Inherit"; }
        }

        public string cookie
        {
            get { return Cookies.Get(_url); }
            set { Cookies.Set(_url, value); }
        }

        public IHTMLWindow2 parentWindow
        {
            get { return Window; }
        }

        public IHTMLElement elementFromPoint(int x, int y)
        {
            return Hovered ?? body;
        }

        public IHTMLElement documentElement
        {
            get { return ByTag("html").FirstOrDefault(); }
        }

        public IHTMLElementCollection getElementsByName(string v)
        {
            return new ElementCollection(AllElements.Where(e => e.Attr("name") == v));
        }

        public IHTMLElement getElementById(string v)
        {
            return AllElements.FirstOrDefault(e => e.Attr("id") == v);
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return new ElementCollection(AllElements.Where(e => v == "*" || e.Html.Name == v.ToLowerInvariant()));
        }

        public void focus()
        {
        }

        public IHTMLEventObj CreateEventObject(ref object pvarEventObject)
        {
            return new EventObject(pvarEventObject as EventObject);
        }

        public IHTMLElementCollection getElementsByClassName(string v)
        {
            return new ElementCollection(AllElements.Where(e => e.className.Split(' ').Contains(v)));
        }

        public IDOMEvent createEvent(string eventType)
        {
            return new EventObject((EventObject)null);
        }

        public void OwningDoc(out IHTMLDocument2 ppDoc)
        {
            ppDoc = this;
        }

        /// <summary>The stand-in keeps no change log; nothing asks for one.</summary>
        public void CreateChangeLog(IHTMLChangeSink pChangeSink, out IHTMLChangeLog ppChangeLog, int fForward, int fBackward)
        {
            throw new NotImplementedException();
        }

        public void RegisterForDirtyRange(IHTMLChangeSink pChangeSink, out uint pdwCookie)
        {
            pdwCookie = ++_lastCookie;
            _sinks[pdwCookie] = pChangeSink;
        }

        public void UnRegisterForDirtyRange(uint dwCookie)
        {
            _sinks.Remove(dwCookie);
        }
    }

    /// <summary>The XML document of an XML page (MSXML's IXMLDOMDocument2): its source.</summary>
    internal class XmlSource : MSXML2.IXMLDOMDocument2
    {
        internal XmlSource(string xml)
        {
            this.xml = xml;
        }

        public string xml { get; private set; }
    }

    /// <summary>document.cookie: name=value pairs kept per host for the life of the process.</summary>
    internal static class Cookies
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _jar = new Dictionary<string, Dictionary<string, string>>();

        private static Dictionary<string, string> Of(string url)
        {
            Uri uri;
            string host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : "";
            lock (_jar)
            {
                if (!_jar.ContainsKey(host))
                    _jar[host] = new Dictionary<string, string>();
                return _jar[host];
            }
        }

        internal static string Get(string url)
        {
            return string.Join("; ", Of(url).Select(c => c.Key + "=" + c.Value));
        }

        // "name=value; expires=...; path=/": an expiry in the past removes the cookie
        internal static void Set(string url, string cookie)
        {
            string[] parts = (cookie ?? "").Split(';');
            string[] pair = parts[0].Split(new[] { '=' }, 2);
            DateTime expires;
            bool expired = parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)).Any(p => p.Length == 2 && p[0].Trim().ToLowerInvariant() == "expires"
                && DateTime.TryParse(p[1].Trim(), out expires) && expires < DateTime.Now);
            if (expired)
                Of(url).Remove(pair[0].Trim());
            else
                Of(url)[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : "";
        }
    }
}
