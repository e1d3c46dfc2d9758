using System;
using System.Collections.Generic;
using System.Threading;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    /// <summary>
    /// Sets the text of an input, a textarea or a content-editable element.
    /// </summary>
    public class SetText : DOMAction
    {
        public const string ActionName = "SetText";
        private const string _valueAttribute = "value";
        private string _value;

        public SetText() : base(null) { }
        public SetText(IHTMLElement src) : base(src) { }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public static bool IsContentEditable(IHTMLElement element)
        {
            IHTMLElement3 element3 = element as IHTMLElement3;
            return element3 != null && element3.isContentEditable;
        }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_valueAttribute))
            {
                _value = attributes[_valueAttribute];
            }
        }

        public override void Run()
        {
            if (Src == null)
            {
                return;
            }

            HighLight();
            string text = _value == null ? "" : _value;
            if (Src is IHTMLInputElement)
            {
                (Src as IHTMLInputElement).value = text;
            }
            else if (Src is IHTMLTextAreaElement)
            {
                (Src as IHTMLTextAreaElement).value = text;
            }
            else if (IsContentEditable(Src))
            {
                Src.innerHTML = text;
            }

            int mode = HTMLUtil.GetDocumentMode(Src);
            if (GlobalSettings.IsForceToUseFireEvent || mode <= 8)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(FireTextEvent));
            }
            else
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DispatchTextEvent));
            }
        }

        private void FireTextEvent(Object state)
        {
            FireEvent("onfocus");
            FireEvent("onpropertychange", "value");
            FireEvent("onkeyup");
            FireEvent("onchange");
            ComUtil.SafeReleaseComObject(Src);
        }

        private void DispatchTextEvent(Object state)
        {
            try
            {
                DispatchEvent("focus");
                DispatchEvent("input");
                DispatchEvent("keyup");
                DispatchEvent("change");
            }
            catch (Exception e)
            {
                _logger.Debug("DispatchTextEvent", e);
            }
            ComUtil.SafeReleaseComObject(Src);
        }

        public override void StoreFieldsToDictionary(Dictionary<String, String> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_valueAttribute, _value);
        }

        private static ILog _logger = LogManager.GetLogger(typeof(SetText));
    }
}
