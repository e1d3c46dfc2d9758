/*
 * Computes where Internet Explorer DOM elements sit on screen or inside their frame, and clicks an
 * element at its centre. The MSHTML interfaces give DOM geometry, and MSAA accessibility objects
 * give screen locations. GetElementRect is the core calculation: GetPosition turns its rectangle
 * into a centre point, TryGetHandleAndOffsetPosition makes that point relative to the document
 * container window, and ClickOnElement passes the window handle and point to MouseOp.Click. The
 * document-level helpers read locations through IAccessible.accLocation and subtract rectangles to
 * turn screen coordinates into document-, element- or frame-relative ones. COM objects fetched
 * along the way are released with ComUtil.SafeReleaseComObject.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Accessibility;
using System.Windows.Forms;
using log4net;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class MouseUtil
    {
        //element in frame, not whole page
        public static Rectangle GetElementOffsetPosition(IHTMLElement element)
        {
            // getBoundingClientRect is relative to the viewport of the element's own document, so
            // only the directly enclosing frame element's offset is added, one level up.
            IHTMLElement2 e2 = (IHTMLElement2)element;
            IHTMLRect rect = e2.getBoundingClientRect();

            IHTMLDocument2 doc = (IHTMLDocument2)element.document;
            IHTMLWindow4 win4 = (IHTMLWindow4)doc.parentWindow;
            IHTMLElement2 frameEl = (IHTMLElement2)win4.frameElement;

            int offsetX = 0;
            int offsetY = 0;
            // Outside a frame the offsets stay 0; inside one, an element at left 40, top 15 in a
            // frame element placed at left 100, top 200 yields (140, 215).
            if (frameEl != null)
            {
                IHTMLRect frameElRect = frameEl.getBoundingClientRect();
                offsetX = frameElRect.left;
                offsetY = frameElRect.top;
            }

            Rectangle r = new Rectangle();
            r.X = rect.left + offsetX;
            r.Y = rect.top + offsetY;
            // The size comes from offsetWidth/offsetHeight rather than from the bounding
            // rectangle.
            r.Width = element.offsetWidth;
            r.Height = element.offsetHeight;

            ComUtil.SafeReleaseComObject(frameEl);
            ComUtil.SafeReleaseComObject(win4);
            ComUtil.SafeReleaseComObject(doc);

            return r;
        }

        public static Point GetPosition(IHTMLElement element)
        {
            Point p = new Point();

            // A null element gives the point (0, 0), which callers cannot tell apart from a real
            // position.
            if (element == null)
            {
                return p;
            }

            Rectangle rect = GetElementRect(element);
            // The centre uses integer division, so a rect at X 100, Y 50, width 31, height 10
            // gives (115, 55).
            p.X = (rect.X + (rect.Width / 2));
            p.Y = (rect.Y + (rect.Height / 2));

            return p;
        }

        public static Rectangle GetElementRect(IHTMLElement element)
        {
            Rectangle rect = new Rectangle();
            // A null element returns an empty rectangle at (0, 0).
            if (element == null)
            {
                return rect;
            }
            string tagName = element.tagName;
            // Elements tagged object, applet or embed, and elements with no IAccessible, skip the
            // MSAA rectangle and use the offset-chain calculation in the else branch.
            MSAAObject accObj = new MSAAObject(element);

            // get the accessibility object first
            if (string.Compare(tagName, "object", true) != 0 &&
                string.Compare(tagName, "applet", true) != 0 &&
                string.Compare(tagName, "embed", true) != 0 &&
                accObj.GetIAccInterface() != null /* acc object*/ )
            {
                rect = accObj.GetRect();
            }
            else
            {
                // Fallback: the body's MSAA rectangle is the origin, and the element's position
                // inside the body is worked out from DOM offsets.
                IHTMLDocument2 doc2 = element.document as IHTMLDocument2;
                IHTMLElement bodyElement = doc2.body;
  
                MSAAObject m2 = new MSAAObject(bodyElement);
                int bodyX = m2.GetRect().Left;
                int bodyY = m2.GetRect().Top;
                m2.Dispose();
                m2 = null;

                IHTMLElement ele = element;
                IHTMLElement parentEle = null;
                int w = 0, h = 0, x = 0, y = 0;
                w = element.offsetWidth;
                h = element.offsetHeight;
 
                // this is for very long pages.
                while (ele != null && ele != bodyElement)
                {
                    // offsetLeft/offsetTop are relative to the offsetParent, so summing them up
                    // the chain until the body or a null parent gives the position within the
                    // body.
                    x += ele.offsetLeft;
                    y += ele.offsetTop;
                    ele = ele.offsetParent;
                    // parentEle trails ele by one step, so the caller's element is never released,
                    // and each fetched offsetParent is released only after its own parent has been
                    // read.
                    ComUtil.SafeReleaseComObject(parentEle);
                    parentEle = ele;
                }

                ComUtil.SafeReleaseComObject(parentEle);

                // substraction body scrolled size
                int bodyOffsetX = bodyElement.offsetLeft + x - (bodyElement as IHTMLElement2).scrollLeft;
                int bodyOffsetY = bodyElement.offsetTop + y - (bodyElement as IHTMLElement2).scrollTop;
                // Example: offsets 20 and 30 sum to x = 50; with body offsetLeft 0 and scrollLeft
                // 10, bodyOffsetX = 40; with the body's MSAA left at 300, x = 340.
                x = bodyX + bodyOffsetX;
                y = bodyY + bodyOffsetY;

                rect.X = x;
                rect.Y = y;
                rect.Width = w;
                rect.Height = h;

                ComUtil.SafeReleaseComObject(bodyElement);
                ComUtil.SafeReleaseComObject(doc2);
            }

            accObj.Dispose();
            accObj = null;

            return rect;
        }

        public static bool TryGetHandleAndOffsetPosition(IHTMLElement src, out IntPtr handle, out int x, out int y)
        {
            // The out values stay zero and the result false when src is null, no container handle
            // is found, or GetWindowRect fails.
            handle = IntPtr.Zero;
            x = 0;
            y = 0;
            if (src != null)
            {
                IntPtr docContainer = ComUtil.GetDocContainerHandle(src.document as IHTMLDocument);
                if (docContainer != IntPtr.Zero)
                {
                    Win32API.Rect lpRect = new Win32API.Rect();
                    if (Win32API.GetWindowRect(docContainer, ref lpRect))
                    {
                        Point p = MouseUtil.GetPosition(src);
                        // GetWindowRect reports the container in screen coordinates, so a centre
                        // at (540, 380) and a window top-left at (500, 300) give (40, 80).
                        x = p.X - lpRect.left;
                        y = p.Y - lpRect.top;
                        handle = docContainer;
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool ClickOnElement(IHTMLElement element)
        {
            if (element != null)
            {
                try
                {
                    IntPtr handle;
                    int x, y;
                    if (TryGetHandleAndOffsetPosition(element, out handle, out x, out y))
                    {
                        // Success means MouseOp.Click returned a positive value; zero or a
                        // negative value reports false.
                        return MouseOp.Click(handle, x, y) > 0;
                    }

                }
                catch (Exception ex)
                {
                    // Any exception while locating or clicking is logged at debug level and the
                    // method returns false.
                    _logger.Debug(@"Mouse click error: " + ex.ToString());
                }
            }
            return false;
        }

        public static Rectangle GetIHTMLDocumentPosition(IHTMLDocument doc)
        {
            if (doc != null)
            {
                // accLocation with child id 0 (CHILDID_SELF) gives the location of the document's
                // accessible object itself; the finally block releases it even if the call throws.
                IAccessible iacc = ComInterop.ComUtil.IHTMLDocumentToMSAA(doc);
                try
                {
                    if (iacc != null)
                    {
                        int x, y, width, height;
                        iacc.accLocation(out x, out y, out width, out height, 0);
                        return new Rectangle(x, y, width, height);
                    }
                }
                finally
                {
                    ComInterop.ComUtil.SafeReleaseComObject(iacc);
                }
            }
            return new Rectangle(0, 0, 0, 0);
        }

        public static Point GetOffsetPositionInDocument(IHTMLDocument doc, int elementX, int elementY)
        {
            if (doc != null)
            {
                Rectangle docRectInSreen = MouseUtil.GetIHTMLDocumentPosition(doc);
                // A screen point (350, 420) in a document located at (300, 400) maps to (50, 20);
                // if no IAccessible is available, the empty rectangle leaves the point unchanged.
                int x = elementX - docRectInSreen.Left;
                int y = elementY - docRectInSreen.Top;
                return new Point(x, y);
            }
            return new Point(-1, -1);
        }

        public static Point GetOffsetPositionInElement(IHTMLElement element, int elementInScreenX, int elementInScreenY)
        {
            if (element != null)
            {
                Rectangle rect = MouseUtil.GetElementRect(element);
                // Same subtraction as for documents, using GetElementRect as the reference; a null
                // element yields (-1, -1).
                int x = elementInScreenX - rect.Left;
                int y = elementInScreenY - rect.Top;
                return new Point(x, y);
            }
            return new Point(-1, -1);
        }

        public static Rectangle GetFramePostionInParent(IHTMLDocument root, IHTMLDocument frame)
        {
            if (root != null && frame != null)
            {
                Rectangle inScreen = GetIHTMLDocumentPosition(root);
                Rectangle frameInScreen = GetIHTMLDocumentPosition(frame);
                // The frame's top-left is taken relative to the root document's top-left, and the
                // frame's own width and height are kept.
                int x = frameInScreen.Left - inScreen.Left;
                int y = frameInScreen.Top - inScreen.Top;
                return new Rectangle(x, y, frameInScreen.Width, frameInScreen.Height);
            }
            return new Rectangle();
        }

        /// <summary>
        /// Static logger shared by all calls; only ClickOnElement writes to it.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MouseUtil));
    }
}
