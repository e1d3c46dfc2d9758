/*
 * Extracts the event type and the source element from an event object that may be either a legacy
 * IHTMLEventObj or a standards-based IDOMEvent, so callers need not know which event model the
 * page used.
 */
using System;

using mshtml;
using SHDocVw;


using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class DOMEventUtil
    {
        public static String getEventType(Object e)
        {
            if (e == null)
                return "";
            else if (e is IHTMLEventObj)
                return (e as IHTMLEventObj).type;
            else if (e is IDOMEvent)
                return (e as IDOMEvent).type;
            return "";
        }

        /// <summary>
        /// A DOM event target that is not an IHTMLElement, such as the document or window, yields
        /// null through the as cast.
        /// </summary>
        public static IHTMLElement getSrcElementOrTarget(Object e)
        {
            if (e == null)
                return null;
            else if (e is IHTMLEventObj)
                return (e as IHTMLEventObj).srcElement;
            else if (e is IDOMEvent)
                return (e as IDOMEvent).target as IHTMLElement;
            return null;
        }
    }
}
