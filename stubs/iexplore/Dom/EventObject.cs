// Stands in for Internet Explorer's event objects (mshtml): the IE event object and the DOM events in one.
namespace IEStandIn
{
    using mshtml;

    /// <summary>The event that handlers get and window.event holds while they run.</summary>
    public class EventObject : IHTMLEventObj, IHTMLEventObj2, IDOMEvent, IDOMMouseEvent, IDOMKeyboardEvent, IDOMMutationEvent
    {
        private bool _prevented;

        public EventObject(string type)
        {
            initEvent(type, !(type == "focus" || type == "blur" || type == "load" || type == "unload" || type == "error"
                || type == "readystatechange" || type == "propertychange" || type == "mouseenter" || type == "mouseleave"), true);
        }

        // createEvent and CreateEventObject: a copy of the given event, or a blank one
        internal EventObject(EventObject template)
        {
            if (template != null)
            {
                type = template.type;
                bubbles = template.bubbles;
                cancelable = template.cancelable;
                fromElement = template.fromElement;
                toElement = template.toElement;
                keyCode = template.keyCode;
                button = template.button;
                propertyName = template.propertyName;
                clientX = template.clientX;
                clientY = template.clientY;
            }
        }

        public string type { get; set; }
        public bool bubbles { get; set; }
        public bool cancelable { get; set; }
        public IHTMLElement srcElement { get; set; }
        public IEventTarget target { get; set; }
        public IEventTarget currentTarget { get; set; }
        public IHTMLElement fromElement { get; set; }
        public IHTMLElement toElement { get; set; }
        public int keyCode { get; set; }
        // IE's button: 1 left, 2 right, 4 middle
        public int button { get; set; }
        public string propertyName { get; set; }
        public int clientX { get; set; }
        public int clientY { get; set; }
        public string attrName { get; set; }
        public bool cancelBubble { get; set; }
        public object returnValue { get; set; }

        public bool defaultPrevented
        {
            get { return _prevented || false.Equals(returnValue); }
        }

        // the DOM's button: 0 left, 1 middle, 2 right
        ushort IDOMMouseEvent.button
        {
            get { return (ushort)(button == 2 ? 2 : button == 4 ? 1 : 0); }
        }

        public void preventDefault()
        {
            _prevented = cancelable;
        }

        public void stopPropagation()
        {
            cancelBubble = true;
        }

        public void initEvent(string eventType, bool canBubble, bool cancelable)
        {
            type = eventType;
            bubbles = canBubble;
            this.cancelable = cancelable;
        }

        public void initMouseEvent(string eventType, bool canBubble, bool cancelable, IHTMLWindow2 viewArg, int detailArg,
            int screenXArg, int screenYArg, int clientXArg, int clientYArg, bool ctrlKeyArg, bool altKeyArg,
            bool shiftKeyArg, bool metaKeyArg, ushort buttonArg, IEventTarget relatedTargetArg)
        {
            initEvent(eventType, canBubble, cancelable);
            clientX = clientXArg;
            clientY = clientYArg;
            button = buttonArg == 2 ? 2 : buttonArg == 1 ? 4 : 1;
        }
    }
}
