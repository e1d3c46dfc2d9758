// Stands in for Internet Explorer's elements of particular tags (mshtml): each tag's element with its own interface.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using mshtml;

    public class AnchorElement : Element, IHTMLAnchorElement
    {
        public string href
        {
            get { return Attr("href") == null ? "" : Doc.Resolve(Attr("href")); }
        }

        public string target
        {
            get { return Attr("target") ?? ""; }
        }

        public string name
        {
            get { return Attr("name") ?? ""; }
        }

        // following a link: a script URL runs, a fragment stays, anything else navigates the target
        internal void Follow()
        {
            string link = Attr("href");
            if (link == null || link.StartsWith("#"))
                return;
            if (link.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                Doc.Window.execScript(link.Substring(11));
            else
                Doc.Browser.NavigateTarget(href, target, Browser.NavHyperlink, null, null);
        }
    }

    public class FormElement : Element, IHTMLFormElement
    {
        private static readonly string[] _controls = { "input", "select", "textarea", "button", "object", "fieldset" };

        internal List<Element> Controls
        {
            get { return Descendants().Where(e => _controls.Contains(e.Html.Name)).ToList(); }
        }

        public string action
        {
            get { return Attr("action") ?? ""; }
        }

        public string method
        {
            get { return (Attr("method") ?? "get").ToLowerInvariant(); }
        }

        public string target
        {
            get { return Attr("target") ?? ""; }
        }

        public string name
        {
            get { return Attr("name") ?? ""; }
        }

        public int length
        {
            get { return Controls.Count; }
        }

        public object item(object name, object index)
        {
            return new ElementCollection(Controls).item(name, index);
        }

        // form.submit(): navigates with the form's data, without the submit event
        public void submit()
        {
            Send(null);
        }

        // a submit button's click: the submit event, then the navigation unless a handler cancels it
        internal void Submit(Element submitter)
        {
            if (Fire("submit"))
                Send(submitter);
        }

        private void Send(Element submitter)
        {
            StringBuilder data = new StringBuilder();
            foreach (Element c in Controls)
            {
                string field = c.Attr("name");
                InputElement input = c as InputElement;
                if (!(input != null || c is SelectElement || c is TextAreaElement || c is ButtonElement) || string.IsNullOrEmpty(field) || (input != null && !input.Sent(submitter)) || (c is ButtonElement && c != submitter))
                    continue;
                IEnumerable<string> values = c is SelectElement
                    ? ((SelectElement)c).Options.Where(o => o.selected).Select(o => o.value)
                    : new[] { c is TextAreaElement ? ((TextAreaElement)c).value : c is ButtonElement ? ((ButtonElement)c).value : input != null ? input.value : "" };
                foreach (string value in values)
                    data.Append(data.Length == 0 ? "" : "&").Append(WebUtility.UrlEncode(field)).Append('=').Append(WebUtility.UrlEncode(value));
            }
            string url = Doc.Resolve(action.Length == 0 ? Doc.url : action);
            if (method == "post")
                Doc.Browser.NavigateTarget(url, target, Browser.NavHyperlink, Encoding.UTF8.GetBytes(data.ToString()),
                    "Content-Type: application/x-www-form-urlencoded\r\n");
            else
                Doc.Browser.NavigateTarget(url.Split('?')[0] + "?" + data, target, Browser.NavHyperlink, null, null);
        }
    }

    public class InputElement : Element, IHTMLInputElement
    {
        private string _value;
        private bool? _checked;

        public string type
        {
            get { return string.IsNullOrEmpty(Attr("type")) ? "text" : Attr("type").ToLowerInvariant(); }
        }

        public string value
        {
            get { return _value ?? Attr("value") ?? (type == "checkbox" || type == "radio" ? "on" : ""); }
            set { _value = value; }
        }

        public IHTMLFormElement form
        {
            get { return Closest<FormElement>(); }
        }

        public bool @checked
        {
            get { return _checked ?? Attr("checked") != null; }
            set { _checked = value; }
        }

        public string src
        {
            get { return Attr("src") == null ? "" : Doc.Resolve(Attr("src")); }
        }

        internal override string TypedValue
        {
            get { return value; }
            set { this.value = value; }
        }

        // whether the field goes with a submission started by the given button
        internal bool Sent(Element submitter)
        {
            string t = type;
            if (t == "checkbox" || t == "radio")
                return @checked;
            return !(t == "submit" || t == "image" || t == "button" || t == "reset" || t == "file") || this == submitter;
        }

        /// <summary>A checkbox toggles and a radio button is chosen before click fires; both fire change after it.</summary>
        public override void click()
        {
            string t = type;
            bool was = @checked;
            List<InputElement> group = t != "radio" ? new List<InputElement>() : Doc.AllElements.OfType<InputElement>()
                .Where(i => i.type == "radio" && i.Attr("name") == Attr("name") && i.form == form && i.@checked).ToList();
            if (t == "checkbox")
                @checked = !was;
            if (t == "radio")
            {
                group.ForEach(i => i.@checked = false);
                @checked = true;
            }
            if (!Fire("click"))
            {
                group.ForEach(i => i.@checked = true);
                @checked = was;
                return;
            }
            if (@checked != was)
                Fire("change");
            DefaultClick();
        }

        internal override void DefaultClick()
        {
            FormElement f = Closest<FormElement>();
            if ((type == "submit" || type == "image") && f != null)
                f.Submit(this);
            else
                base.DefaultClick();
        }
    }

    public class TextInputElement : InputElement, IHTMLInputTextElement
    {
    }

    public class ButtonInputElement : InputElement, IHTMLInputButtonElement
    {
    }

    public class ButtonElement : Element, IHTMLButtonElement
    {
        public string value
        {
            get { return Attr("value") ?? ""; }
        }

        public IHTMLFormElement form
        {
            get { return Closest<FormElement>(); }
        }

        internal override void DefaultClick()
        {
            FormElement f = Closest<FormElement>();
            if ((Attr("type") ?? "submit").ToLowerInvariant() == "submit" && f != null)
                f.Submit(this);
        }
    }

    public class TextAreaElement : Element, IHTMLTextAreaElement
    {
        private string _value;

        public string value
        {
            get { return _value ?? innerText; }
            set { _value = value; }
        }

        internal override string TypedValue
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    public class SelectElement : Element, IHTMLSelectElement
    {
        internal List<OptionElement> Options
        {
            get { return Descendants().OfType<OptionElement>().ToList(); }
        }

        // set once a script or a user set the index: from then on a single select with no option chosen reads -1
        private bool _indexSet;

        public bool multiple
        {
            get { return Attr("multiple") != null; }
        }

        public int selectedIndex
        {
            get
            {
                List<OptionElement> options = Options;
                int chosen = options.FindIndex(o => o.Chosen);
                return chosen >= 0 || multiple || _indexSet || options.Count == 0 ? chosen : 0;
            }
            set
            {
                _indexSet = true;
                List<OptionElement> options = Options;
                for (int i = 0; i < options.Count; i++)
                    options[i].Chosen = i == value;
            }
        }

        public int length
        {
            get { return Options.Count; }
        }

        public object item(object name, object index)
        {
            return new ElementCollection(Options).item(name, index);
        }

        public string value
        {
            get { return selectedIndex < 0 ? "" : Options[selectedIndex].value; }
        }
    }

    public class OptionElement : Element, IHTMLOptionElement
    {
        private bool? _chosen;

        // selected as the page or a user set it; a single select without any shows its first option
        internal bool Chosen
        {
            get { return _chosen ?? Attr("selected") != null; }
            set { _chosen = value; }
        }

        private SelectElement Select
        {
            get { return Closest<SelectElement>(); }
        }

        public bool selected
        {
            get { return Select == null || Select.multiple ? Chosen : Select.selectedIndex == index; }
            set
            {
                if (value && Select != null && !Select.multiple)
                    Select.selectedIndex = index;
                else
                    Chosen = value;
            }
        }

        public string value
        {
            get { return Attr("value") ?? text; }
        }

        public string text
        {
            get { return innerText.Trim(); }
        }

        public int index
        {
            get { return Select == null ? 0 : Select.Options.IndexOf(this); }
        }
    }

    public class TableElement : Element, IHTMLTable
    {
        public IHTMLElementCollection rows
        {
            get { return new ElementCollection(Descendants().Where(e => e.Html.Name == "tr" && e.Closest<TableElement>() == this)); }
        }
    }

    public class TableRowElement : Element, IHTMLTableRow
    {
        public IHTMLElementCollection cells
        {
            get { return new ElementCollection(Descendants().OfType<TableCellElement>().Where(c => c.Closest<TableRowElement>() == this)); }
        }
    }

    public class TableCellElement : Element, IHTMLTableCell
    {
    }

    /// <summary>A frame or an iframe: its content is a window with a document of its own, in a browser of its own.</summary>
    public abstract class FrameBaseElement : Element, IHTMLFrameBase, IHTMLFrameBase2
    {
        internal Browser Content;

        public string name
        {
            get { return Attr("name") ?? ""; }
        }

        public IHTMLWindow2 contentWindow
        {
            get { return Content == null ? null : Content.Window; }
        }
    }

    public class FrameElement : FrameBaseElement, IHTMLFrameElement
    {
    }

    public class IFrameElement : FrameBaseElement, IHTMLIFrameElement
    {
    }

    public class FrameSetElement : Element, IHTMLFrameSetElement
    {
    }

    public class ImgElement : Element, IHTMLImgElement
    {
        public string src
        {
            get { return Attr("src") == null ? "" : Doc.Resolve(Attr("src")); }
        }
    }

    public class LabelElement : Element, IHTMLLabelElement
    {
        public string htmlFor
        {
            get { return Attr("for") ?? ""; }
        }
    }

    public class ObjectElement : Element, IHTMLObjectElement
    {
        public string classid
        {
            get { return Attr("classid") ?? ""; }
        }

        public string code
        {
            get { return Attr("code") ?? ""; }
        }

        // mshtml's IHTMLObjectElement.object: the control made for the classid (Controls), null without one
        public object @object { get; internal set; }
    }

    public class ParamElement : Element, IHTMLParamElement
    {
        public string name
        {
            get { return Attr("name") ?? ""; }
        }

        public string value
        {
            get { return Attr("value") ?? ""; }
        }
    }

    public class BodyElement : Element, IHTMLBodyElement
    {
    }

    public class DivElement : Element, IHTMLDivElement
    {
    }

    public class SpanElement : Element, IHTMLSpanElement
    {
    }

    public class UListElement : Element, IHTMLUListElement
    {
    }

    public class LIElement : Element, IHTMLLIElement
    {
    }

    public class DDElement : Element, IHTMLDDElement
    {
    }

    public class DTElement : Element, IHTMLDTElement
    {
    }

    public class FontElement : Element, IHTMLFontElement
    {
    }

    public class HeaderElement : Element, IHTMLHeaderElement
    {
    }

    public class LinkElement : Element, IHTMLLinkElement
    {
    }

    public class PhraseElement : Element, IHTMLPhraseElement
    {
    }

    public class TableCaptionElement : Element, IHTMLTableCaption
    {
    }

    public class SvgElement : Element, ISVGElement
    {
    }

    internal static class Tags
    {
        private static readonly Dictionary<string, Func<Element>> _byTag = new Dictionary<string, Func<Element>>
        {
            { "a", () => new AnchorElement() }, { "form", () => new FormElement() }, { "select", () => new SelectElement() },
            { "option", () => new OptionElement() }, { "textarea", () => new TextAreaElement() }, { "button", () => new ButtonElement() },
            { "table", () => new TableElement() }, { "tr", () => new TableRowElement() }, { "td", () => new TableCellElement() },
            { "th", () => new TableCellElement() }, { "caption", () => new TableCaptionElement() }, { "frame", () => new FrameElement() },
            { "iframe", () => new IFrameElement() }, { "frameset", () => new FrameSetElement() }, { "img", () => new ImgElement() },
            { "label", () => new LabelElement() }, { "object", () => new ObjectElement() }, { "param", () => new ParamElement() },
            { "body", () => new BodyElement() }, { "div", () => new DivElement() }, { "span", () => new SpanElement() },
            { "ul", () => new UListElement() }, { "li", () => new LIElement() }, { "dd", () => new DDElement() },
            { "dt", () => new DTElement() }, { "font", () => new FontElement() }, { "link", () => new LinkElement() },
            { "svg", () => new SvgElement() }
        };

        private static readonly string[] _phrases = { "b", "i", "u", "s", "em", "strong", "code", "sub", "sup", "small", "big",
            "cite", "dfn", "kbd", "samp", "var", "tt", "strike", "ins", "del", "q", "abbr", "acronym" };

        internal static Element Create(string tag, string type)
        {
            Func<Element> create;
            if (tag == "input")
            {
                string t = string.IsNullOrEmpty(type) ? "text" : type.ToLowerInvariant();
                return t == "text" || t == "password" || t == "hidden" || t == "search" || t == "email" || t == "url" || t == "tel" || t == "number"
                    ? new TextInputElement()
                    : t == "button" || t == "submit" || t == "reset" || t == "image" ? new ButtonInputElement() : new InputElement();
            }
            if (_byTag.TryGetValue(tag, out create))
                return create();
            if (tag.Length == 2 && tag[0] == 'h' && tag[1] >= '1' && tag[1] <= '6')
                return new HeaderElement();
            return _phrases.Contains(tag) ? new PhraseElement() : new Element();
        }
    }
}
