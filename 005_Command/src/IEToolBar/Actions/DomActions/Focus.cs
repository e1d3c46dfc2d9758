/*
 * Brings a recorded target into focus during playback: either an HTML element in a given browser
 * window, or a native dialog found by its type and index. Run takes the element path only when a
 * window index is set and Src exists; otherwise it looks up the dialog. The element path shows and
 * foregrounds the browser window unless browsers are hidden, focuses the document and scrolls the
 * element into view. If the recorded flag asks for it, the element itself also takes focus.
 * FocusHTMLElement is static, so other code can use it without an action instance.
 */
using System;
using System.Collections.Generic;
using mshtml;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Windows.Forms;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class Focus : DOMAction
    {
        private static ILog _logger = LogManager.GetLogger(typeof(Focus));
        public const string ActionName = "Focus";
        private const string FocusElementAttr = "FocusElement";
        private const string HandleAttr = "handle";
        /// <summary>
        /// Whether the element itself takes focus, not just its document; false unless loaded from
        /// the dictionary.
        /// </summary>
        private bool _isFocusElement = false;
        /// <summary>
        /// Loaded window handle; -1 when the key is absent or the text does not parse.
        /// </summary>
        private int _handle = -1;

        public Focus() : base(null) { }
        public Focus(IHTMLElement src) : base(src) { }

        public override string Name
        {
            get { return ActionName; }
        }

        public int Handle { get { return _handle; } }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            // Convert.ToBoolean on a string returns false for null and throws a FormatException
            // for text other than true or false.
            if (attributes.ContainsKey(FocusElementAttr))
                _isFocusElement = Convert.ToBoolean(attributes[FocusElementAttr]);
            if (attributes.ContainsKey(HandleAttr))
            {
                // TryParse writes 0 on failure, so the value is set back to -1 to keep -1 as the
                // unparsed marker.
                if (!Int32.TryParse(attributes[HandleAttr], out _handle))
                {
                    _handle = -1;
                }
            }
        }

        public override void Run()
        {
            if (_windowIndex >= 0 && Src != null)
            {
                // Focus comes first, then the highlight; the COM reference behind Src is released
                // last, so Src is not used after this.
                FocusHTMLElement(_windowIndex, Src, _isFocusElement);
                HighLight();
                ComUtil.SafeReleaseComObject(Src);
            }
            else
            {
                FocusDialog();
            }
       }
        public static void FocusHTMLElement(int windowIndex, IHTMLElement element, bool isFocusElement)
        {
            if (element != null)
            {
                // For an index beyond the known containers, window activation is skipped, but the
                // document and element are still focused.
                if (windowIndex < IEManager.UIContainers.Count)
                {
                    WebBrowserClass wb = null;
                    IntPtr handle = IntPtr.Zero;
                    // The boolean result is ignored; only the handle is passed on.
                    BrowserUtil.TryGetBrowserAndHandle(windowIndex, out wb, out handle);
                    if (!GlobalSettings.IsBrowserHide)
                    {
                        Win32API.DisplayWindow(handle.ToInt32());
                        FocusUtil.ForceForeGroundWindow.Start(handle);
                    }
                }

                IHTMLDocument4 doc = element.document as IHTMLDocument4;
                // The document is focused before the element; a failure to focus the element is
                // only logged.
                if (doc != null) { doc.focus(); ComUtil.SafeReleaseComObject(doc); }
                ScrollIntoView(element);
                if (isFocusElement)
                {
                    try
                    {
                        IHTMLElement2 elem = element as IHTMLElement2;
                        elem.focus();
                    }
                    catch (Exception e)
                    {
                        _logger.Debug("Focus failed: " + e.ToString());
                    }
                }
            }
        }

        public void FocusDialog()
        {
            if (!String.IsNullOrEmpty(this.Type))
            {
                // Enum.Parse is case-sensitive here and throws if Type is not a DialogType name;
                // if no dialog matches the type and Index, nothing happens.
                DialogType type = (DialogType)Enum.Parse(typeof(DialogType), Type);
                WindowsDialog dlg = WindowsDialog.GetDialogByType(type, Index);
                if (dlg != null)
                {                
                    dlg.Focus();
                }
            }
        }
    }
}
