// Stands in for the user of Internet Explorer: one action a line (click, dblclick, type, select, hover, key, navigate...) turned into DOM events.
namespace IEStandIn
{
    using System;
    using System.Linq;

    /// <summary>
    /// The action lines. A selector is #id, tag[index] (the index-th element of that tag in the document, from 0)
    /// or tag; selectors joined by / go into frames: iframe[0]/#q is #q in the document of the first iframe.
    /// </summary>
    public static class UserActions
    {
        /// <summary>Performs one action line in a window (on its thread). False, with a message, when it cannot.</summary>
        public static bool Perform(Browser browser, string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3);
            string verb = words[0].ToLowerInvariant();
            string rest = line.Trim().Length > verb.Length ? line.Trim().Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "navigate":
                    browser.Go(InternetExplorer.Normalize(rest), Browser.NavTyped, null, null, true, false);
                    return true;
                case "back":
                    browser.GoBack();
                    return true;
                case "forward":
                    browser.GoForward();
                    return true;
                case "refresh":
                    browser.Refresh();
                    return true;
                case "close":
                    browser.Close();
                    return true;
            }
            Element element = words.Length > 1 ? Find(browser.Window.Document, words[1]) : null;
            if (element == null)
            {
                Console.Error.WriteLine("iexplore: no element for: " + line);
                return false;
            }
            string before = element.Doc.Html.OuterHtml;
            string text = words.Length > 2 ? words[2] : "";
            switch (verb)
            {
                case "click":
                    Click(element);
                    break;
                case "type":
                    Type(element, text);
                    break;
                case "select":
                    if (!Select(element, text))
                        return false;
                    break;
                case "hover":
                    Hover(element);
                    break;
                case "dblclick":
                    Click(element);
                    Click(element);
                    element.Fire(new EventObject("dblclick") { button = 1 });
                    break;
                case "key":
                    Key(element, text);
                    break;
                default:
                    Console.Error.WriteLine("iexplore: unknown action: " + line);
                    return false;
            }
            if (element.Doc.Html.OuterHtml != before)
                element.Doc.NotifyChange();
            return true;
        }

        internal static Element Find(Document document, string selector)
        {
            string[] steps = selector.Split('/');
            Element found = null;
            foreach (string step in steps)
            {
                if (found != null)
                {
                    FrameBaseElement frame = found as FrameBaseElement;
                    if (frame == null || frame.Content == null || frame.Content.Window == null)
                        return null;
                    document = frame.Content.Window.Document;
                }
                if (step.StartsWith("#"))
                {
                    found = (Element)document.getElementById(step.Substring(1));
                }
                else
                {
                    int bracket = step.IndexOf('[');
                    string tag = (bracket < 0 ? step : step.Substring(0, bracket)).ToLowerInvariant();
                    int index = bracket < 0 ? 0 : int.Parse(step.Substring(bracket + 1).TrimEnd(']'));
                    found = document.ByTag(tag).Skip(index).FirstOrDefault();
                }
                if (found == null)
                    return null;
            }
            return found;
        }

        /// <summary>The mouse moves onto the element: mouseout on the one it leaves, mouseover and mousemove on it.</summary>
        public static void Hover(Element element)
        {
            Element from = element.Doc.Hovered;
            if (from == element)
                return;
            element.Doc.Hovered = element;
            if (from != null)
                from.Fire(new EventObject("mouseout") { fromElement = from, toElement = element });
            element.Fire(new EventObject("mouseover") { fromElement = from, toElement = element });
            element.Fire("mousemove");
        }

        /// <summary>A left click: mousedown, focus, mouseup, then click and what the element does (a link navigates, a submit button submits, a checkbox toggles).</summary>
        public static void Click(Element element)
        {
            Hover(element);
            element.Fire(new EventObject("mousedown") { button = 1 });
            element.focus();
            element.Fire(new EventObject("mouseup") { button = 1 });
            element.click();
        }

        /// <summary>Typing into a field: it gets the focus, and the text replaces its value key by key (keydown, keypress, input, propertychange, keyup), then change.</summary>
        public static void Type(Element element, string text)
        {
            element.focus();
            element.TypedValue = "";
            foreach (char c in text)
            {
                element.Fire(new EventObject("keydown") { keyCode = char.ToUpperInvariant(c) });
                element.Fire(new EventObject("keypress") { keyCode = c });
                element.TypedValue += c;
                element.Fire("input");
                element.Fire(new EventObject("propertychange") { propertyName = "value" });
                element.Fire(new EventObject("keyup") { keyCode = char.ToUpperInvariant(c) });
            }
            element.Fire("change");
        }

        /// <summary>
        /// A key that types no text, by name (Enter, Tab, Escape) or code: keydown, keypress (Enter, Escape), keyup on the
        /// element; Enter in a text field submits its form.
        /// </summary>
        public static void Key(Element element, string key)
        {
            int code = key == "Enter" ? 13 : key == "Tab" ? 9 : key == "Escape" ? 27 : int.Parse(key);
            element.focus();
            element.Fire(new EventObject("keydown") { keyCode = code });
            if (code == 13 || code == 27)
                element.Fire(new EventObject("keypress") { keyCode = code });
            element.Fire(new EventObject("keyup") { keyCode = code });
            InputElement input = element as InputElement;
            FormElement form = input == null ? null : input.form as FormElement;
            if (code == 13 && form != null && (input.type == "text" || input.type == "password"))
                form.Submit(null);
        }

        /// <summary>Choosing an option of a select by its text or value: a click opens it, the option is chosen, then change.</summary>
        public static bool Select(Element element, string option)
        {
            SelectElement select = element as SelectElement;
            OptionElement chosen = select == null ? null : select.Options.FirstOrDefault(o => o.text == option.Trim())
                ?? select.Options.FirstOrDefault(o => o.value == option.Trim());
            if (chosen == null)
            {
                Console.Error.WriteLine("iexplore: no option " + option + " in " + element.outerHTML);
                return false;
            }
            Hover(element);
            element.Fire(new EventObject("mousedown") { button = 1 });
            element.focus();
            element.Fire(new EventObject("mouseup") { button = 1 });
            element.Fire("click");
            chosen.selected = true;
            element.Fire(new EventObject("propertychange") { propertyName = "selectedIndex" });
            element.Fire("change");
            return true;
        }
    }
}
