/*
 * Replays a recorded checkbox action on an HTML element by reusing the inherited mouse-click path
 * and falling back to scripted DOM events. The wanted state is loaded from and saved to an
 * attribute dictionary under the "Checked" key. Run first returns early for a checkbox already in
 * the wanted state. It then runs a real click on a separate STA thread and waits for it. Only if
 * that click reports failure does it queue one of two event-based fallbacks, chosen by document
 * mode and a global setting.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;
using System.Threading;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class Check : Click
    {
        public const string ActionName = "Check";
        private const string _checkboxAttribute = "checkbox";
        private const string _checkedAttribute = "Checked";
        /// <summary>
        /// Target state for the checkbox; false unless set by the constructor, by Value or by a
        /// loaded dictionary.
        /// </summary>
        private bool _isChecked;

        public Check() : base(null) { }
        public Check(IHTMLElement src, bool isChecked) : base(src) { _isChecked = isChecked; }

        public bool Value
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // The base loader runs first; a null or empty dictionary leaves the current target
            // state as it is.
            if ((attributes == null) || (attributes.Count == 0))
                return;

            // Boolean.Parse accepts "true" or "false" in any letter case; any other text throws a
            // FormatException out of this method.
            if (attributes.ContainsKey(_checkedAttribute))
                _isChecked = Boolean.Parse(attributes[_checkedAttribute]);
        }

        public override void Run()
        {
            if (Src != null)
            {
                HighLight();
                IHTMLInputElement checkBox = Src as IHTMLInputElement;
                // Only inputs whose type is checkbox get the early return; other input types, such
                // as radio, are always clicked.
                if (_checkboxAttribute.Equals(checkBox.type.ToLower()))
                {
                    if (checkBox.@checked == _isChecked)
                    {
                        //already checked, no need to perform check action
                        return;
                    }
                }
                // The real mouse click runs on its own STA thread, and Join blocks Run until that
                // thread has set _mouseClickSuccess, so the check below reads a finished result.
                Thread mouseClickThread = new Thread(new ThreadStart(RunMouseClick));
                mouseClickThread.TrySetApartmentState(ApartmentState.STA);
                mouseClickThread.Start();
                mouseClickThread.Join();

                // Document modes up to 10, or the global force setting, use legacy fireEvent
                // calls; later modes use dispatchEvent. For example, a page in mode 9 goes to
                // RunCheckbyDOM and one in mode 11 goes to the standard-mode method. The fallback
                // is queued and not awaited, so Run returns before its events fire.
                if (!_mouseClickSuccess)
                {
                    IHTMLDocument doc = Src.document as IHTMLDocument;
                    int mode = HTMLUtil.GetDocumentMode(doc);
                    if (GlobalSettings.IsForceToUseFireEvent || mode <= 10)
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RunCheckbyDOM));
                    }
                    else
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RunCheckbyDOM_IE9StandardMode));

                    }
                }
            }
        }

        /// <summary>
        /// Fires hover and press events, writes the checked property, then fires release,
        /// property-change and click. Any exception is logged at debug level and ends the sequence.
        /// </summary>
        public void RunCheckbyDOM(Object state)
        {
            try
            {
                FireEvent("onmousemove");
                FireEvent("onmouseover");
                FireEvent("onmouseenter");
                FireEvent("onmousedown");
                IHTMLInputElement checkBox = Src as IHTMLInputElement;
                if (_checkboxAttribute.Equals(checkBox.type.ToLower()))
                {
                    // Writing the property directly makes the final state equal _isChecked instead
                    // of toggling it.
                    checkBox.@checked = _isChecked;
                }
                FireEvent("onmouseup");
                FireEvent("onpropertychange", "checked");
                FireEvent("onclick");
            }
            catch (Exception e)
            {
                _logger.Debug("RunCheckbyDOM", e);
            }
        }

        /// <summary>
        /// Follows the same order as RunCheckbyDOM, but uses DOM event names and a change event in
        /// place of onpropertychange. It releases the COM reference behind Src afterwards, even
        /// when an event fails.
        /// </summary>
        public void RunCheckbyDOM_IE9StandardMode(Object state)
        {
            try
            {
                DispatchEvent("mousemove");
                DispatchEvent("mouseover");
                DispatchEvent("mouseenter");
                DispatchEvent("mousedown");
              
                IHTMLInputElement checkBox = Src as IHTMLInputElement;
                if (_checkboxAttribute.Equals(checkBox.type.ToLower()))
                {
                    checkBox.@checked = _isChecked;
                }
                DispatchEvent("mouseup");
                DispatchEvent("change");
                DispatchEvent("click");
            }
            catch (Exception e)
            {
                _logger.Debug("DispatchMouseEvent", e);
            }
            ComUtil.SafeReleaseComObject(Src);
        }

        /// <summary>
        /// Dictionary.Add throws if the "Checked" key is already present.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<String, String> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            attributes.Add(_checkedAttribute, _isChecked.ToString());
        }

        private static ILog _logger = LogManager.GetLogger(typeof(SetText));
    }
}
