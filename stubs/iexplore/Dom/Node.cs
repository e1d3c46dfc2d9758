// Stands in for Internet Explorer's DOM (mshtml): event targets with their attached handlers, and the nodes of a page.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using HtmlAgilityPack;
    using mshtml;

    /// <summary>
    /// What a window, a document or a node shares: attachEvent and addEventListener handlers, and the firing of an event
    /// through them, bubbling up to the document and the window.
    /// </summary>
    public abstract class EventTarget : IEventTarget
    {
        private class Listener
        {
            public string Type;
            public object Handler;
            public bool Dom;
        }

        private static readonly HashSet<string> _reported = new HashSet<string>();
        private readonly List<Listener> _listeners = new List<Listener>();

        internal abstract Window EventWindow { get; }

        internal abstract EventTarget EventParent { get; }

        public bool attachEvent(string @event, object pdisp)
        {
            _listeners.Add(new Listener { Type = Strip(@event), Handler = pdisp });
            return true;
        }

        public void detachEvent(string @event, object pdisp)
        {
            Remove(Strip(@event), pdisp, false);
        }

        public void addEventListener(string type, object listener, bool useCapture)
        {
            if (!_listeners.Any(l => l.Dom && l.Type == type && ReferenceEquals(l.Handler, listener)))
                _listeners.Add(new Listener { Type = type, Handler = listener, Dom = true });
        }

        public void removeEventListener(string type, object listener, bool useCapture)
        {
            Remove(type, listener, true);
        }

        public bool dispatchEvent(IDOMEvent evt)
        {
            return Fire((EventObject)evt);
        }

        internal static string Strip(string name)
        {
            return name.StartsWith("on", StringComparison.OrdinalIgnoreCase) ? name.Substring(2).ToLowerInvariant() : name;
        }

        private void Remove(string type, object handler, bool dom)
        {
            int i = _listeners.FindIndex(l => l.Dom == dom && l.Type == type && ReferenceEquals(l.Handler, handler));
            if (i >= 0)
                _listeners.RemoveAt(i);
        }

        /// <summary>
        /// Fires the event here and, when it bubbles, at each ancestor up to the window; window.event is the event while
        /// the handlers run. False when a handler cancelled it.
        /// </summary>
        internal bool Fire(EventObject e)
        {
            e.target = this;
            e.srcElement = this as Element;
            Window window = EventWindow;
            object saved = window == null ? null : window.@event;
            if (window != null)
                window.@event = e;
            try
            {
                for (EventTarget t = this; t != null && !e.cancelBubble; t = e.bubbles ? t.EventParent : null)
                {
                    e.currentTarget = t;
                    foreach (Listener l in t._listeners.ToArray())
                    {
                        if (l.Type == e.type)
                            Call(l.Handler, e, t);
                    }
                }
            }
            finally
            {
                if (window != null)
                    window.@event = saved;
            }
            return !e.defaultPrevented;
        }

        internal bool Fire(string type)
        {
            return Fire(new EventObject(type));
        }

        /// <summary>
        /// Calls a handler as Internet Explorer calls IDispatch::Invoke(DISPID_VALUE): a managed object through its
        /// [DispId(0)] method, each parameter given the event object or the current target by its type; a script
        /// function with the event. A handler's exception is reported and does not stop the others.
        /// </summary>
        internal static void Call(object handler, EventObject e, EventTarget current)
        {
            try
            {
                Delegate function = handler as Delegate;
                if (function != null)
                {
                    ScriptHost.Call(function, e, current);
                    return;
                }
                MethodInfo method = handler.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.GetCustomAttributes(typeof(DispIdAttribute), true).Cast<DispIdAttribute>().Any(d => d.Value == 0));
                if (method == null)
                {
                    Report(handler.GetType() + " has no [DispId(0)] method");
                    return;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    args[i] = type.IsInstanceOfType(e) ? e : type.IsInstanceOfType(current) ? (object)current : null;
                }
                method.Invoke(handler, args);
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Report("handler " + handler.GetType() + " of " + e.type + " threw " + inner.GetType().Name + ": " + inner.Message);
                if (handler is Delegate && current.EventWindow != null)
                    current.EventWindow.Scripts.ReportError(inner);
            }
        }

        // each distinct problem is written once, so that a handler that fails at every event does not flood the output
        internal static void Report(string message)
        {
            lock (_reported)
            {
                if (_reported.Add(message))
                    Console.Error.WriteLine("iexplore: " + message);
            }
        }
    }

    /// <summary>A node of a page: element, text, comment or the document itself.</summary>
    public abstract class Node : EventTarget, IHTMLDOMNode
    {
        internal HtmlNode Html;
        internal Document Doc;

        internal override Window EventWindow
        {
            get { return Doc.Window; }
        }

        internal override EventTarget EventParent
        {
            get { return Html.ParentNode == null ? null : Doc.Wrap(Html.ParentNode); }
        }

        public virtual int nodeType
        {
            get { return Html.NodeType == HtmlNodeType.Text ? 3 : Html.NodeType == HtmlNodeType.Comment ? 8 : 1; }
        }

        public IHTMLDOMNode parentNode
        {
            get { return Html.ParentNode == null ? null : Doc.Wrap(Html.ParentNode); }
        }

        public object childNodes
        {
            get { return new ChildrenCollection(Html.ChildNodes.Select(n => (IHTMLDOMNode)Doc.Wrap(n)).ToList()); }
        }

        public virtual object attributes
        {
            get { return null; }
        }

        public virtual string nodeName
        {
            get { return Html.NodeType == HtmlNodeType.Text ? "#text" : "#comment"; }
        }

        public virtual object nodeValue
        {
            get { return Html.NodeType == HtmlNodeType.Text ? HtmlEntity.DeEntitize(Html.InnerText) : Html.InnerText; }
        }

        public IHTMLDOMNode previousSibling
        {
            get { return Html.PreviousSibling == null ? null : Doc.Wrap(Html.PreviousSibling); }
        }

        public IHTMLDOMNode nextSibling
        {
            get { return Html.NextSibling == null ? null : Doc.Wrap(Html.NextSibling); }
        }
    }

    /// <summary>A text or comment node.</summary>
    public class TextNode : Node
    {
    }
}
