/*
 * Fires a named JavaScript event on one page element. The event name comes from the JSEventName
 * entry of the attribute dictionary. The element comes from a tag, type and index search, and
 * DOMAction.FireEvent dispatches the event.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    class FireJSEventCommand : DOMCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(FireJSEventCommand));

        public const string ActionName = "FireJSEvent";
        public const string EventNameAttr = "JSEventName";

        private string _eventName;

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // When the key is absent, _eventName keeps its earlier value, which is null on a new
            // instance.
            if (attributes.ContainsKey(EventNameAttr))
            {
                _eventName = attributes[EventNameAttr];
            }

        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            if (Document != null)
            {
                IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag,Type, INDEX); ;
                if (element != null)
                {
                    _logger.Debug("*********_eventName:" + _eventName);
                    DOMAction.FireEvent(element, _eventName);                  
                }
                ComUtil.SafeReleaseComObject(element);
            }
            // Success is set whether or not a document or element was found, so IsSuccess does not
            // show whether the event fired.
            result.IsSuccess = true;
            return result;
        }
    }

}
