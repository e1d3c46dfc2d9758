/*
 * Converts between screen rectangles and document-relative positions for MSHTML documents and
 * elements. Document bounds come from the document's MSAA location. Element bounds are either
 * taken from MSAA, or summed from the offsetParent chain and shifted to the screen by the body's
 * MSAA rectangle.
 */
using System.Drawing;
using mshtml;
using SHDocVw;
using Accessibility;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class Position
    {
        /// <summary>
        /// Child id 0 asks accLocation for the object itself; an empty rectangle is returned when
        /// the document or its accessible object is missing.
        /// </summary>
        public static Rectangle GetIHTMLDocumentPosition(IHTMLDocument doc)
        {
            if (doc != null)
            {
                IAccessible msaa = ComUtil.IHTMLDocumentToMSAA(doc);
                if (msaa != null)
                {
                    int x = 0, y = 0, width = 0, height = 0;                    
                    msaa.accLocation(out  x, out  y, out width, out height, 0);
                    return new Rectangle(x, y, width, height);
                }
            }
            return new Rectangle(0, 0, 0, 0);
        }
        /// <summary>
        /// Example: an element at screen (300, 250) in a document whose origin is (100, 200) gives
        /// (200, 50). A null document gives (-1, -1).
        /// </summary>
        public static Point GetOffsetPositionInDocument(IHTMLDocument doc, int elementX, int elementY)
        {
            if (doc != null)
            {
                Rectangle offset = GetIHTMLDocumentPosition(doc);
                int x = elementX - offset.Left;
                int y = elementY - offset.Top;
                return new Point(x, y);
            }
            return new Point(-1, -1);
        }
        /// <summary>
        /// Returns the frame's origin relative to the root document, keeping the frame's size;
        /// gives an empty rectangle if either document is null.
        /// </summary>
        public static Rectangle GetFramePostionInParent(IHTMLDocument root, IHTMLDocument frame)
        {
            if (root != null && frame != null)
            {
                Rectangle rootRect = GetIHTMLDocumentPosition(root);
                Rectangle frameRect = GetIHTMLDocumentPosition(frame);
                int x = frameRect.Left - rootRect.Left;
                int y = frameRect.Top - rootRect.Top;
                return new Rectangle(x, y, frameRect.Width, frameRect.Height);
            }
            return new Rectangle();
        }
        public static Rectangle GetElementPosition(IHTMLElement element)
        {
            Rectangle rect = new Rectangle();
            if (element == null)
            {
                return rect;
            }
            string tag = element.tagName;
            MSAAObject obj = new MSAAObject(element);
            // The condition holds only for an embed tag with an accessible object, which is then
            // measured through MSAA; every other element uses the offset chain.
            if (string.Compare(tag, "object", true) != 0 && string.Compare(tag, "applet", true) != 0 && string.Compare(tag, "embed", true) == 0 && obj.IAcc != null)
            {
                rect = obj.GetRect();
            }
            else
            {
                IHTMLDocument2 doc = element.document as IHTMLDocument2;
                MSAAObject root = new MSAAObject(doc.body);
                Rectangle body = root.GetRect();
                int scrollX = body.Left;
                int scrollY = root.GetRect().Top;
                IHTMLElement current = element;
                int left = 0, top = 0;
                int width = element.offsetWidth;
                int height = element.offsetHeight;
                // Sums offsetLeft and offsetTop up the offsetParent chain until it reaches the
                // body or the end of the chain.
                while (current != null && current != doc.body)
                {
                    left += current.offsetLeft;
                    top += current.offsetTop;
                    string borderWidth = current.style.borderLeftWidth;
                    current = current.offsetParent;
                }
                // Adds the body's own offset, subtracts its scroll, then shifts by the body's
                // screen origin. Example: offsets 10 and 20, body offset 0, scrollLeft 5 and body
                // screen Left 100 give X = 100 + 0 + 30 - 5 = 125.
                int l = doc.body.offsetLeft + left - ((IHTMLElement2)doc.body).scrollLeft;
                int t = doc.body.offsetTop + top - ((IHTMLElement2)doc.body).scrollTop;
                left = scrollX + l;
                top = scrollY + t;
                rect.X = left;
                rect.Y = top;
                rect.Width = width;
                rect.Height = height;
            }
            return rect;
        }
    }



}
