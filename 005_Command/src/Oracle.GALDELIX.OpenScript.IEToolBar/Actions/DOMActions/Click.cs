/*
 * Clicks a page element, trying a real mouse click at the element's window coordinates first and,
 * if that cannot be done, firing synthetic DOM events followed by the element's own click method.
 * Run starts RunMouseClick on a separate STA thread and waits for it, and that thread reports back
 * through the shared _mouseClickSuccess flag. RunMouseClick uses TryGetHandleAndOffsetPosition to
 * turn the element position into coordinates relative to its document window. It then uses
 * VerifyElementPosition to check that a hit test at that spot lands on the element, and only then
 * does PerformClick send the input. The static helpers are public and take the element as an
 * argument, so they work without a Click instance.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Drawing;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System.Threading;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    public class Click : DOMAction
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Click));
        public const string ActionName = "Click";

        

        public Click() : base(null) { }
        public Click(IHTMLElement src) : base(src) { }

        /// <summary>
        /// Returns name of the action
        /// </summary>
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        /// <summary>
        /// Written by the RunMouseClick thread and read by Run after Join. It is true only when
        /// mouse input was sent and MouseOp.Click returned a positive value. It is protected so a
        /// subclass sees the same result.
        /// </summary>
        protected bool _mouseClickSuccess = false;

        /// <summary>
        /// Does nothing when Src is null. File inputs skip the mouse path and always use the
        /// event-based click. The mouse click runs on its own STA thread and Run blocks in Join
        /// until that thread ends, so the flag is final when it is checked. The fallback is queued
        /// with BeginInvoke on the UI container for WindowIndex, so Run returns before that click
        /// happens.
        /// </summary>
        public override void Run()
        {
            if (Src != null)
            {
                HighLight();
                bool useMouseClick = true;
                IHTMLInputElement ele = Src as IHTMLInputElement;
                if (ele != null && String.Compare(ele.type, "file", true) == 0)
                {
                    _mouseClickSuccess = false;
                    useMouseClick = false;
                }
                if (useMouseClick)
                {
                    System.Threading.Thread thd = new System.Threading.Thread(RunMouseClick);
                    thd.TrySetApartmentState(ApartmentState.STA);
                    thd.Start();
                    thd.Join();
                }

                if (!_mouseClickSuccess)
                {
                    ContainerControl ctl = IEManager.UIContainers[this.WindowIndex];
                    MethodInvoker clickJob = new MethodInvoker(() => RunClick(null));
                    ctl.BeginInvoke(clickJob);
                }
            }
        }
        /// <summary>
        /// Fallback click on the UI thread: fires mouse and focus events in the order a real click
        /// would produce them, then calls the element's click method. Src is released afterwards,
        /// so nothing should use it once this has run.
        /// </summary>
        private void RunClick(Object state)
        {
            _logger.Debug("RunClick 1");
            this.FireEvent("onmousemove");
            this.FireEvent("onmouseover");
            this.FireEvent("onmouseenter");
            this.FireEvent("onmousedown");
            this.FireEvent("onfocus");
            this.FireEvent("onmouseup");
            Src.click();            
            ComUtil.SafeReleaseComObject(Src);
            _logger.Debug("RunClick 2");
        }
        /// <summary>
        /// Runs on the worker thread started by Run. The flag is set to true up front and reset to
        /// false on every path that does not reach PerformClick, including exceptions, which are
        /// only logged. VerifyElementPosition may shift x and y before the click is sent.
        /// </summary>
        protected virtual void RunMouseClick()
        {
            _logger.Debug("Run Mouse click 1");

            _mouseClickSuccess = true;
            IHTMLElement ele = Src as IHTMLElement;
            if (ele != null)
            {
                try
                {
                    IntPtr handle;
                    int x, y;
                    if (TryGetHandleAndOffsetPosition(Src, out handle, out x, out y))
                    {
                        _logger.DebugFormat("Run Mouse click TryGetHandleAndOffsetPosition {0} {1} ", x, y);
                        if (VerifyElementPosition(Src, ref x, ref y))
                        {
                            _logger.DebugFormat("Run Mouse click VerifyElementPosition {0} {1} ", x, y);
                            _mouseClickSuccess = PerformClick(handle, x, y);
                            _logger.Debug("Run Mouse click returns: " + _mouseClickSuccess);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Mouse click error: " + ex);
                }

            }
            _logger.Debug("Run Mouse click 2");
            _mouseClickSuccess = false;
        }

        /// <summary>
        /// Sends the click through MouseOp at window-relative coordinates; a positive return counts
        /// as success. MouseClick overrides this to move the point within the element.
        /// </summary>
        protected virtual bool PerformClick(IntPtr handle, int x, int y)
        {
            return MouseOp.Click(handle, x, y) > 0;
        }

        /// <summary>
        /// Hit-tests the document at the element's position and returns true when the element found
        /// there is Src or one of its descendants. If the centre misses, it tries eight points
        /// around it. On the first hit it adds the same shift to x and y, so the click goes to that
        /// point. Each hit-test result and the document are released before returning.
        /// </summary>
        public static bool VerifyElementPosition(IHTMLElement Src, ref int x, ref int y)
        {
            IHTMLElement ele = Src;
           
            IHTMLDocument doc = ele != null ? ele.document as IHTMLDocument : null;
            if (ele != null)
            {
                try
                {
                    System.Drawing.Point pos = MouseUtil.GetPosition(ele);
                    System.Drawing.Point offset = MouseUtil.GetOffsetPositionInDocument(doc, pos.X, pos.Y);

                    IHTMLElement eleAtPos = (doc as IHTMLDocument2).elementFromPoint(offset.X, offset.Y);

                    if (VerifyElement(eleAtPos, Src))
                    {
                        ComUtil.SafeReleaseComObject(eleAtPos);
                        ComUtil.SafeReleaseComObject(doc);

                        
                        return true;
                    }
                    else
                    {
                        ComUtil.SafeReleaseComObject(eleAtPos);
                        eleAtPos = null;
                        // The probe grid is inset by 4 pixels. Example: offsetWidth 104 and
                        // offsetHeight 44 give w=100 and h=40, so the probe offsets are -50, 0 and
                        // 50 across and -20, 0 and 20 down, tried column by column.
                        int w = ele.offsetWidth - 4;
                        int h = ele.offsetHeight - 4;
                        IHTMLElement preEle = null;
                        for (int i = 0; i < 3; i++)
                        {
                            int posx = (i - 1) * w / 2;
                            Point offset2 = new Point();
                            offset2.X = offset.X + posx;
                            for (int j = 0; j < 3; j++)
                            {
                                if (i == 1 && j == 1)
                                    continue;//center, already checked
                                int posy = (j - 1) * (h / 2);
                                offset2.Y = offset.Y + posy;
                                try
                                {
                                    eleAtPos = (doc as IHTMLDocument2).elementFromPoint(offset2.X, offset2.Y);
                                    // A probe that returns the same object as the previous one is
                                    // released instead of being checked again. preEle keeps the
                                    // last distinct element until it is replaced or the loop ends.
                                    if (eleAtPos != null && eleAtPos != preEle)
                                    {
                                        ComUtil.SafeReleaseComObject(preEle);
                                        preEle = eleAtPos;
                                        if (VerifyElement(eleAtPos, Src))
                                        {
                                            x = x + posx;
                                            y = y + posy;

                                            ComUtil.SafeReleaseComObject(eleAtPos);
                                            ComUtil.SafeReleaseComObject(doc);
                                            return true;
                                        }
                                    }
                                    else
                                    {
                                        ComUtil.SafeReleaseComObject(eleAtPos);
                                        eleAtPos = null;
                                    }
                                }
                                catch
                                {
                                }
                                
                            }
                        }
                        
                        ComUtil.SafeReleaseComObject(preEle);
                        _logger.Debug("Verify click element failed.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Verify click element error: " + ex);
                }
            }
            ComUtil.SafeReleaseComObject(doc);
            return false;
        }

        /// <summary>
        /// Walks up from source through parentElement, comparing each ancestor's underlying COM
        /// pointer with dest's. It returns true when source is dest or lies inside it, and false on
        /// passing the root or when source is null. Parents fetched along the way are released, but
        /// the caller's source and dest are not.
        /// </summary>
        public static bool VerifyElement(IHTMLElement source, IHTMLElement dest)
        {
            IHTMLElement lastSource = null;
            while (source != null)
            {
                IntPtr srcPtr, destPtr;
                srcPtr = ComUtil.GetWrappedObjectPtr(source);
                destPtr = ComUtil.GetWrappedObjectPtr(dest);

                if (srcPtr == destPtr)
                {
                    ComUtil.SafeReleaseComObject(lastSource);
                    return true;
                }
                source = source.parentElement;
                ComUtil.SafeReleaseComObject(lastSource);
                lastSource = source;
            }
            return false;
        }

        /// <summary>
        /// Finds the window hosting the element's document, scrolls the element into view, and
        /// converts its position to coordinates relative to that window. Example: a window rect
        /// with left 100 and top 200 and an element position of (350, 260) give x=250 and y=60. It
        /// returns true only when the point lies within the window's width and height, edges
        /// included. handle is set even when the point falls outside. Errors are logged and give
        /// false.
        /// </summary>
        public static bool TryGetHandleAndOffsetPosition(IHTMLElement Src, out IntPtr handle, out int x, out int y)
        {
            handle = IntPtr.Zero;
            x = 0;
            y = 0;
            IHTMLElement ele = Src;
            if (ele != null)
            {
                try
                {
                    IHTMLDocument doc = ele.document as IHTMLDocument;
                    IntPtr docHandle = ComUtil.GetDocContainerHandle(doc);
                    ComUtil.SafeReleaseComObject(doc);
                    if (docHandle != IntPtr.Zero)
                    {
                        Win32API.Rect rect = new Win32API.Rect();

                        if (Win32API.GetWindowRect(docHandle, ref rect))
                        {
                            ScrollIntoView(Src);
                            System.Drawing.Point pos = MouseUtil.GetPosition(ele);

                            x = (int)pos.X - rect.left;
                            y = (int)pos.Y - rect.top;
                            handle = docHandle;
                            if (x >= 0 && y >= 0 && x <= rect.Width && y <= rect.Height)
                            {                                
                                return true;
                            }                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("TryGetHandleAndOffsetPosition error: " + ex);
                }
            }
            return false;
        }
    }
}
