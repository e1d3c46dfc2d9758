using System.Runtime.InteropServices;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// The listener that DOMActionCollector hands to IEventTarget.addEventListener (document mode 11 and above):
    /// the browser calls its default member with the event, which goes to DOMActionCollector.OnEvent2.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public sealed class DOMEventListener
    {
        private DOMActionCollector _collector;

        public DOMEventListener(DOMActionCollector collector)
        {
            _collector = collector;
        }

        [DispId(0)]
        public void OnEvent(IDOMEvent domEvent)
        {
            _collector.OnEvent2(domEvent.currentTarget as IHTMLElement, domEvent);
        }
    }
}
