/*
 * Captures a snapshot tree of a page and its nested frames, keeping path, HTML, URL and window
 * name for each frame. Calling getFramePath without a parent starts a new root with path "0" in
 * the static _root and then recurses into each frame document. Each child's path is its parent's
 * path plus its frame index, e.g. "0.1.0" for the first frame inside the second frame. Frames
 * whose document URL is about:blank are left out of the tree but still take up their index, so
 * numbering follows the browser's frame order.
 */
using System;
using System.Collections.Generic;

using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Runtime.InteropServices;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.FramePath
{
    class Frame
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Frame));

        private string _frameURL;
        private string _framePath;
        private string _frameContent;
        private string _frameName;
        List<Frame> _children;
        /// <summary>
        /// Shared by all calls; each top-level call replaces it, and recursive calls return it
        /// rather than the frame they filled.
        /// </summary>
        private static Frame _root;
        public Frame (string framePath, string frameContent, string frameURL, string frameName)
        { _framePath = framePath;
            _frameContent = frameContent;
            _children = new List<Frame>();
            _frameURL = frameURL;
            _frameName = frameName;
        }

        public static Frame getFramePath(IHTMLDocument2 doc2,Frame parentFrame = null)
        {
			if (doc2 == null)
				return null;

            Frame cf;
            if (parentFrame == null)
            {
				var wnd = doc2.parentWindow;
				_root = new Frame("0", HTMLUtil.GetHtml(doc2), doc2.url, wnd.name);
                ComUtil.SafeReleaseComObject(wnd);
                cf = _root;
            }
            else
            {
                cf = parentFrame;
            }
            IHTMLFramesCollection2 frames = doc2.frames;
            if (frames != null && frames.length > 0)
            {
                for(int i=0;i<frames.length;i++)
                {
                    object o = (Object)i;
					var win = frames.item(ref o) as IHTMLWindow2;
                    if (win == null)
                    {
                        // A frame whose window or document cannot be obtained ends the scan of all
                        // remaining siblings, not just this one.
                        break;
                    }

                    IHTMLDocument2 framedoc = ComUtil.getFrameDocument(win);
                    ComUtil.SafeReleaseComObject(win);

                    if (framedoc == null)
                    {
                        break;
                    }


                    if (!"about:blank".Equals(framedoc.url))
                    {
                        IHTMLWindow2 win1 = framedoc.parentWindow;

                        Frame f = new Frame(cf.FramePath + "." + i, HTMLUtil.GetHtml(framedoc) , framedoc.url,win1.name);
                        ComUtil.SafeReleaseComObject(win1);
                        cf.FrameChildrenList.Add(f);
                        // Recursion fills f's children before this frame's document reference is
                        // released.
                        getFramePath(framedoc, f);
						ComUtil.SafeReleaseComObject(framedoc);
                    }

                }
            }
            ComUtil.SafeReleaseComObject(frames);
            return _root;
        }

        public string FramePath
        {
            get
            {
                return _framePath;
            }
        }
        public string FrameContent
        {
            get
            {
                return _frameContent;
            }
        }

        public List<Frame> FrameChildrenList
        {
            get
            {
                return _children;
            }
        }

        public string FrameURL
        {
            get
            {
                return _frameURL;
            }
        }

        public string FrameName
        {
            get
            {
                return _frameName;
            }
        }
    }
}
