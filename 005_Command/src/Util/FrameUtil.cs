/*
 * Orders and matches the HTML documents of a browser page and its nested frames and iframes.
 * GetAllFrameDocuments walks the frame tree depth first, and GetAllSortedFrameDocuments puts the
 * root document in front of that walk. The two SortFrames overloads use the same walk to reorder
 * collectors or players: the root document's entry comes first and the frame entries follow in
 * walk order. Documents are matched either by the identity of their hosting browser object
 * (IsDocumentEqual) or by a script-assigned unique ID, falling back to URL, referrer and on-screen
 * rectangle (IsDocumentEqualWithoutCheckingElement). COM objects obtained during the walks and
 * comparisons are released through ComUtil.SafeReleaseComObject.
 */
using System;
using System.Collections.Generic;

using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Accessibility;
using mshtml;
using System.Runtime.InteropServices;

using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class FrameUtil
    {
        static ILog _logger = LogManager.GetLogger(typeof(FrameUtil));
        
        private const string FrameTag = "Frame";
        private const string UniqueIDAttr = "UniqueID";

        /// <summary>
        /// Builds a new list holding the root-document collector followed by one collector per
        /// frame document, in GetAllFrameDocuments order. Matched collectors are removed from the
        /// caller's input list, so on return input holds only the unmatched ones, which are left
        /// out of the result. A null root returns the input list itself, unchanged.
        /// </summary>
        public static List<DOMActionCollector> SortFrames(IHTMLDocument2 root, List<DOMActionCollector> input)
        {
            if (root == null)
            {
                return input;
            }

            List<DOMActionCollector> collectors = new List<DOMActionCollector>();

            // Scanning backwards means that when several collectors share the root's browser, the
            // last one in input is taken, and it must also pass IsValidDoc. The loop stops at the
            // first hit, so RemoveAt never shifts an index still to be visited.
            for (int i = input.Count - 1; i >= 0; i--)
            {
                DOMActionCollector c = input[i];
                if (IsDocumentEqual(c.Document, root) && IsValidDoc(c.Document))
                {
                    _logger.Debug("add document: " + c.Document.url);
                    collectors.Add(c);
                    input.RemoveAt(i);
                    break;
                }
            }
            List<IHTMLDocument2> frameDocs = GetAllFrameDocuments(root);
            for (int i = 0; i < frameDocs.Count; i++)
            {
                IHTMLDocument2 doc = frameDocs[i];
                // For each frame document, the last remaining collector whose document matches is
                // moved over, and removing it keeps one collector from being given to two frames.
                // For example, input [A(frame2), B(root), C(frame1)] with walk order frame1,
                // frame2 yields [B, C, A].
                for (int j = input.Count - 1; j >= 0; j--)
                {
                    DOMActionCollector c = input[j];
                    if (IsDocumentEqual(doc, c.Document))
                    {
                        _logger.Debug("add document: " + c.Document.url);
                        collectors.Add(c);
                        input.RemoveAt(j);
                        break;
                    }
                }

            }

            return collectors;
        }

        /// <summary>
        /// Orders players the same way as the collector overload but works on a copy, so the
        /// caller's inputPlayers list is never changed. A null root returns that copy rather than
        /// the original list.
        /// </summary>
        public static List<DOMActionPlayer> SortFrames(IHTMLDocument2 root, List<DOMActionPlayer> inputPlayers)
        {
            List<DOMActionPlayer> input = new List<DOMActionPlayer>();
            input.AddRange(inputPlayers);

            if (root == null)
            {
                return input;
            }

            List<DOMActionPlayer> players = new List<DOMActionPlayer>();

            for (int i = input.Count - 1; i >= 0; i--)
            {
                DOMActionPlayer c = input[i];
                if (IsDocumentEqual(c.Document, root) && IsValidDoc(c.Document))
                {
                    _logger.Debug("add document: " + c.Document.url);
                    players.Add(c);
                    input.RemoveAt(i);
                    break;
                }
            }
            List<IHTMLDocument2> frameDocs = GetAllFrameDocuments(root);
            for (int i = 0; i < frameDocs.Count; i++)
            {
                IHTMLDocument2 doc = frameDocs[i];
                for (int j = input.Count - 1; j >= 0; j--)
                {
                    DOMActionPlayer c = input[j];
                    if (IsDocumentEqual(doc, c.Document))
                    {
                        _logger.Debug("add document: " + c.Document.url);
                        players.Add(c);
                        input.RemoveAt(j);
                        break;
                    }
                }

            }

            return players;
        }

        /// <summary>
        /// Returns every descendant frame document of root in depth-first preorder: each direct
        /// child document is added, then its own descendants. Direct children are added without an
        /// IsValidDoc check, while deeper documents are kept only if IsValidDoc succeeds. A frame
        /// whose window or document cannot be obtained is skipped along with its whole subtree.
        /// </summary>
        public static List<IHTMLDocument2> GetAllFrameDocuments(IHTMLDocument2 root)
        {            
            List<IHTMLDocument2> docs = new List<IHTMLDocument2>();

            IHTMLFramesCollection2 frames = root.frames;
            if (frames != null)
            {
                for (int i = 0; i < frames.length; i++)
                {
                    // The frames collection's item method takes its index as a by-reference
                    // VARIANT, so the int is boxed into an object first.
                    object param = i;
                    IHTMLWindow2 window = frames.item(ref param) as IHTMLWindow2;
                    if (window != null)
                    {
                        IHTMLDocument2 docChild = ComUtil.getFrameDocument(window);
                        if (docChild != null)
                        {
                            docs.Add(docChild);
                            List<IHTMLDocument2> subDocs = GetAllFrameDocuments(docChild);
                            for (int j = 0; j < subDocs.Count; j++)
                            {
                                if (IsValidDoc(subDocs[j]))
                                {
                                    docs.Add(subDocs[j]);
                                }                                
                            }
                        }
                    }
                    // Each frame window is released once its document has been read, and the
                    // collection is released after the loop. The returned documents themselves are
                    // left to the caller.
                    ComUtil.SafeReleaseComObject(window);
                }
            }
            ComUtil.SafeReleaseComObject(frames);
            return docs;
        }

        /// <summary>
        /// Unpacks a single object argument that must be an object array whose first element is a
        /// WebBrowserClass. Any other shape throws InvalidCastException, and an empty array throws
        /// IndexOutOfRangeException. The method takes and returns plain object.
        /// </summary>
        public static object GetAllSortedFrameDocumentsWrapper(object param)
        {
            return GetAllSortedFrameDocuments((SHDocVw.WebBrowserClass)((object[])param)[0]);
        }
        //Collect the root document followed by all the frame and iframe documents of the browser
        public static List<IHTMLDocument2> GetAllSortedFrameDocuments(WebBrowserClass browser)
        {
            List<IHTMLDocument2> docs = new List<IHTMLDocument2>();
            if (browser != null)
            {
                IHTMLDocument2 rootDoc = browser.Document as IHTMLDocument2;
                // An empty list is returned when browser is null or when its Document is not an
                // IHTMLDocument2.
                if (rootDoc == null)
                {
                    return docs;
                }
                List<IHTMLDocument2> frameDocs = FrameUtil.GetAllFrameDocuments(rootDoc);
                docs.Add(rootDoc);
                docs.AddRange(frameDocs);
            }

            return docs;
        }

        //check to see if the document is currently valid by accessing an available property
        public static bool IsValidDoc(IHTMLDocument2 doc)
        {
            try
            {
                // A null url counts as invalid, and so does any exception while reading it,
                // including the NullReferenceException from a null doc.
                return (doc.url != null) ? true : false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first collector whose document matches by unique ID, or by URL, referrer and
        /// position. Returns null when input is null or nothing matches.
        /// </summary>
        public static DOMActionCollector GetCollectorByDocument(List<DOMActionCollector> input, IHTMLDocument2 document)
        {
            if (input == null) return null;

            foreach (DOMActionCollector c in input)
            {
                if (FrameUtil.IsDocumentEqualWithoutCheckingElement(c.Document, document))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Two nulls are equal, and one null with one non-null is not. When either document has a
        /// positive ID from JavaScriptUtil.GetDocUniqueID, only the IDs are compared, so IDs 5 and
        /// 0 are unequal. Only when both IDs are zero or negative does it fall back to equal URL,
        /// equal referrer and equal position. Any exception is logged and gives false.
        /// </summary>
        public static bool IsDocumentEqualWithoutCheckingElement(IHTMLDocument2 doc1, IHTMLDocument2 doc2)
        {
            if (doc1 == null && doc2 == null)
            {
                return true;
            }
            else if (doc1 != null && doc2 != null)
            {
                try
                {
                    int doc1UniqueId = JavaScriptUtil.GetDocUniqueID(doc1);
                    int doc2UniqueId = JavaScriptUtil.GetDocUniqueID(doc2);
                    if (doc1UniqueId > 0 || doc2UniqueId > 0)
                    {
                        return (doc1UniqueId == doc2UniqueId);
                    }
                    else
                    {
                        string doc1Url = doc1.url;
                        string doc2Url = doc2.url;
                        string doc1Ref = doc1.referrer;
                        string doc2Ref = doc2.referrer;

                        return string.Equals(doc1Url, doc2Url) && string.Equals(doc1Ref, doc2Ref) && IsDocumentPositionEqual(doc1, doc2);
                    }
                }
                catch (System.Exception e)
                {
                    _logger.Debug("IsDocumentEqual error: " + e.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Treats two documents as the same when they resolve to the same IWebBrowser2 COM
        /// identity. If neither resolves to a browser they count as equal, and if only one does
        /// they do not.
        /// </summary>
        public static bool IsDocumentEqual(IHTMLDocument2 doc1, IHTMLDocument2 doc2)
        {
            if (doc1 == null && doc2 == null)
            {
                return true;
            }
            else if (doc1 != null && doc2 != null)
            {
                IWebBrowser2 win1 = ComUtil.HtmlDocumentToHtmlWebBrowser(doc1) ;
                IWebBrowser2 win2 = ComUtil.HtmlDocumentToHtmlWebBrowser(doc2);

                if (win1 == null && win2 == null) return true;
                else if (win1 == null && win2 != null) {ComUtil.SafeReleaseComObject(win1);ComUtil.SafeReleaseComObject(win2); return false; }
                else if (win1 != null && win2 == null) { ComUtil.SafeReleaseComObject(win1); ComUtil.SafeReleaseComObject(win2); return false; }
                else
                {
                    // GetIUnknownForObject returns an AddRef'd IUnknown pointer, which is released
                    // at once, and only the pointer values are compared afterwards. Under COM
                    // identity rules, equal IUnknown pointers mean the same object.
                    IntPtr ptr1 = Marshal.GetIUnknownForObject(win1);
                    IntPtr ptr2 = Marshal.GetIUnknownForObject(win2);
                    Marshal.Release(ptr1);
                    Marshal.Release(ptr2);
                    ComUtil.SafeReleaseComObject(win1);
                    ComUtil.SafeReleaseComObject(win2);
                    return (ptr1 == ptr2);
                }
            }
            return false;
        }

        /// <summary>
        /// A failure to read either position counts as a match, so the URL and referrer checks in
        /// IsDocumentEqualWithoutCheckingElement then decide alone.
        /// </summary>
        public static bool IsDocumentPositionEqual(IHTMLDocument2 doc1, IHTMLDocument2 doc2)
        {
            try
            {
                return GetDocumentPosition(doc1) == GetDocumentPosition(doc2);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Asks the document's MSAA accessible object for its own bounds; child ID 0 means the
        /// object itself. A zero rectangle comes back when doc is null or has no accessible object.
        /// Exceptions from accLocation are not caught here.
        /// </summary>
        public static System.Drawing.Rectangle GetDocumentPosition(IHTMLDocument doc)
        {
            int left = 0, top = 0, width = 0, height = 0;

            if (doc != null)
            {
                IAccessible accessibleObj = ComUtil.IHTMLDocumentToMSAA(doc);
                if (accessibleObj != null)
                {
                    accessibleObj.accLocation(out left, out top, out width, out height, 0);
                }
                ComUtil.SafeReleaseComObject(accessibleObj);
            }

            return new System.Drawing.Rectangle(left, top, width, height);
        }       

        /// <summary>
        /// True only for a popup created via createPopup whose recorded window handle is non-zero
        /// and, according to IsWindow, still names an existing window.
        /// </summary>
        public static bool IsValidPopup(DOMActionCollector domCollector)
        {
            if (domCollector.IsCreatedByCreatePopup
                && domCollector.DocHandle != IntPtr.Zero
                && Win32API.IsWindow(domCollector.DocHandle))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same check as the collector overload, applied to a player.
        /// </summary>
        public static bool IsValidPopup(DOMActionPlayer domPlayer)
        {
            if (domPlayer.IsCreatedByCreatePopup
                && domPlayer.DocHandle!=IntPtr.Zero
                && Win32API.IsWindow(domPlayer.DocHandle))
            {
                return true;
            }
            return false;
        }
    }
}
