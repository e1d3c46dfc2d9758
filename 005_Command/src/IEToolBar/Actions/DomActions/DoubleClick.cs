/*
 * Replays a double-click on an HTML element. It first tries a real mouse double-click at the
 * element's window position and, if that fails, fires a scripted sequence of legacy DOM events.
 * The mouse attempt runs on a separate STA thread that Run waits for, and it reports through
 * _mouseDblClickSuccess, which decides whether the event fallback is queued. Subclasses can
 * replace the mouse attempt or the low-level double-click by overriding the two virtual methods.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{ 
    class DoubleClick : DOMAction
    {
        public const string ActionName = "DoubleClick";
        /// <summary>
        /// Result of the last mouse attempt; written on the worker thread and read by Run after
        /// Join.
        /// </summary>
        protected bool _mouseDblClickSuccess = false;

        public DoubleClick() : base(null) { }
        public DoubleClick(IHTMLElement src) : base(src) { }

        public override string Name
        {
            get { return ActionName; }
        }


        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override void Run()
        {
            if (Src != null)
            {
                HighLight();
                bool useMouseDblClick = true;

                if (useMouseDblClick)
                {
                    Thread mouseDblClickThread = new Thread(new ThreadStart(RunMouseDblClick));
                    mouseDblClickThread.TrySetApartmentState(ApartmentState.STA);
                    mouseDblClickThread.Start();
                    // Join makes Run wait until the mouse thread has set the success flag.
                    mouseDblClickThread.Join();
                }
              
                if (!_mouseDblClickSuccess)
                {
                    // The event fallback is queued and not awaited, so Run can return before those
                    // events fire.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RunDbClick));
                }
            }
        }

        /// <summary>
        /// Fires hover, press, focus and a full click, then a second mouseup and dblclick, with no
        /// second mousedown.
        /// </summary>
        private void RunDbClick(Object state)
        {
            FireEvent("onmousemove");
            FireEvent("onmouseover");
            FireEvent("onmouseenter");
            FireEvent("onmousedown");
            FireEvent("onfocus");

            FireEvent("onmouseup");
            FireEvent("onclick");

            FireEvent("onmouseup");            
            FireEvent("ondblclick");
        }

        protected virtual void RunMouseDblClick()
        {
            // The flag starts as true but ends false on every path that does not reach
            // PerformDoubleClick: a null element, a failed handle lookup, a rejected position, or
            // an exception.
            _mouseDblClickSuccess = true;
            IHTMLElement element = Src;
            if (element != null)
            {
                try
                {
                    IntPtr handle = IntPtr.Zero;
                    int x, y;
                    // Click's helpers supply the window handle and the element offset, and
                    // VerifyElementPosition may adjust x and y by reference before the click.
                    if (Click.TryGetHandleAndOffsetPosition(Src, out handle, out x, out y))
                    {
                        if (Click.VerifyElementPosition(Src, ref x, ref y))
                        {
                            _mouseDblClickSuccess = PerformDoubleClick(handle, x, y);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("Mouse click error: " + e.ToString());
                }
            }
            _mouseDblClickSuccess = false;
        }

        protected virtual bool PerformDoubleClick(IntPtr handle, int x, int y)
        {
            // Any positive return from MouseOp.DblClick counts as success.
            return MouseOp.DblClick(handle, x, y) > 0;
        }


        private static ILog _logger = LogManager.GetLogger(typeof(DoubleClick));
    }
}
