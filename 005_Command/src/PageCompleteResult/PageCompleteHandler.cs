/*
 * Captures results from one browser window after a page completes: its URL, its saved page
 * content, an XML copy of the document, a saved object tree, and a screenshot path. Each public
 * Get*Result method checks that a UI container exists for the window index. It then runs a private
 * job synchronously on that container's thread with Invoke. The job stores its result in an
 * instance field, which the public method returns once Invoke comes back. Errors are logged, and
 * the caller gets null, an empty string or false instead of an exception.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.FramePath;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;
using log4net;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.PageCompleteResult
{
    /// <summary>
    /// Each public call writes and then reads a shared result field, so one instance is meant to
    /// serve one call at a time.
    /// </summary>
    public class PageCompleteHandler
    {
#region Fileds
        private enum Status:uint
        {
            WAITING_FOR_PAGECOMPLETE = 10,
            CAPTURING_PAGE_CONTENT = 20,
            CAPTURE_FINISHED = 30

        }

        /// <summary>
        /// Parameterless delegate that Invoke runs on the container's thread; results travel back
        /// through the fields below, not through a return value.
        /// </summary>
        private delegate void UIJob();
        private static ILog _logger = LogManager.GetLogger(typeof(PageCompleteHandler));

        /// <summary>
        /// Index of the browser window; it selects both the UI container and the browser passed to
        /// BrowserUtil.
        /// </summary>
        private int _windowIndex;
        private String _resultURL;
        private String _resultPath;
        private String _resultXmlPath;
        /// <summary>
        /// Set together with _resultXmlPath by the XML job and copied to the caller's out
        /// parameters.
        /// </summary>
        private bool _resultIsXmlDocument;
        private String _resultScreenShotPath;
        private String _resultObjectTreePath;
#endregion

#region Constructors
        public PageCompleteHandler(int windowIndex)
        {
            _windowIndex = windowIndex;
        }
#endregion

#region UIJob Methods
        private void GetURL()
        {
            _resultURL = CaptureURL();
        }
        
        private void GetPageContent()
        {
            _resultPath = CapturePageContent();
        }
        
        private void GetPageXmlContent()
        {
            CapturePageXmlContent(out _resultIsXmlDocument, out _resultXmlPath);
        }
               
        private void GetPageObjectTreeContent()
        {
            _resultObjectTreePath = CapturePageObjectTreeContent();
        }
#endregion
       
#region
       public String GetPageObjectTreeResult()
        {
            // The count check guards the container lookup; when the window index is out of range
            // the method skips the work and returns null.
            if (IEManager.UIContainers.Count > _windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[_windowIndex];
                    // Invoke blocks until the job finishes on the UI thread, so the field read on
                    // the next line holds that job's result.
                    cc.Invoke(new UIJob(GetPageObjectTreeContent));
                    return _resultObjectTreePath;
                }
                catch (Exception exp)
                {
                    _logger.Error("GetPageDomTreeResult: " + exp.ToString());
                }
            } return null;

       }

        public String GetURLResult()
        {
            if (IEManager.UIContainers.Count > _windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[_windowIndex];
                    cc.Invoke(new UIJob(GetURL));
                    return _resultURL;
                }
                catch (Exception exp)
                {
                    _logger.Error("GetURLResult: " + exp.ToString());
                }
            } return null;
        }
       
        public String GetPageContentResult()
        {
            if (IEManager.UIContainers.Count > _windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[_windowIndex];
                    cc.Invoke(new UIJob(GetPageContent));
                    return _resultPath;
                }
                catch (Exception exp)
                {
                    _logger.Error("GetPageContentResult: " + exp.ToString());
                }
            } return null;
        }
        
        public void GetPageXmlContentResult(out bool isXmlDocument, out String xmlFilePath)
        {
            if (IEManager.UIContainers.Count > _windowIndex)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[_windowIndex];
                    cc.Invoke(new UIJob(GetPageXmlContent));
                    // Outputs are copied only after Invoke succeeds; on any failure both fall
                    // through to the defaults below.
                    isXmlDocument = _resultIsXmlDocument;
                    xmlFilePath = _resultXmlPath;
                    return;
                }
                catch (Exception exp)
                {
                    _logger.Error("GetPageContentResult: " + exp.ToString());
                }
            }
            
            // Out parameters must be assigned on every path, so a missing container or an error
            // yields false and an empty path.
            isXmlDocument = false;
            xmlFilePath = "";
        }
        
        public String GetScreenShotPathResult()
        {
            // Unlike the other result methods this one also rejects a negative index, and it
            // returns an empty string rather than null on failure.
            if (IEManager.UIContainers.Count > _windowIndex && _windowIndex >= 0)
            {
                try
                {
                    ContainerControl cc = IEManager.UIContainers[_windowIndex];
                    cc.Invoke(new UIJob(GetScreenShotPath));
                    return _resultScreenShotPath;
                }
                catch (Exception exp)
                {
                    _logger.Error("GetScreenShotPathResult: " + exp.ToString());
                }
            }

            return "";
        }
        
        private void GetScreenShotPath()
        {
            IntPtr windowHandle = IntPtr.Zero;
            WebBrowserClass browser = null;
            // Cleared first so that an unresolved browser or a failed capture returns "" instead
            // of a path left over from an earlier call.
            _resultScreenShotPath = "";
            // TryGetBrowserAndHandle supplies both the browser, for its document, and the window
            // handle that TakeSnapshot needs.
            if (BrowserUtil.TryGetBrowserAndHandle(_windowIndex, out browser, out windowHandle) == true)
            {
                try
                {
                    IHTMLDocument doc = browser.Document as IHTMLDocument;
                    Bitmap screenShot = ScreenShotUtil.TakeSnapshot(doc, windowHandle);
                    _resultScreenShotPath = ScreenShotUtil.SaveSnapshot(screenShot);
                }
                catch (Exception exp)
                {
                    _logger.Error("GetScreenShotPath: ", exp);
                }
                // Drops the local reference once the snapshot work is done, whether or not it
                // succeeded.
                browser = null;                
            }

        }
        #endregion

#region CaptureResultContent
        private String CapturePageObjectTreeContent()
        {
            IntPtr windowHandle = IntPtr.Zero;
            WebBrowserClass browser = null;

            // The browser lookup serves only to confirm that the window resolves; SaveObjectTree
            // works from the window index alone.
            if (BrowserUtil.TryGetBrowserAndHandle(_windowIndex, out browser, out windowHandle) == true)
            {
                try
                {
                    browser = null;
                    return Util.BrowserUtil.SaveObjectTree(_windowIndex);
                }
                catch (Exception exp)
                {
                    _logger.Error("CapturePageObjectTreeContent error: " + exp.ToString());
                }
            }
            return null;
        }


        private String CapturePageContent()
        {
            IntPtr windowHandle = IntPtr.Zero;
            WebBrowserClass browser = null;

            if (BrowserUtil.TryGetBrowserAndHandle(_windowIndex, out browser, out windowHandle) == true)
            {
                try
                {
                    IHTMLDocument2 doc = (IHTMLDocument2)browser.Document;
                    // The frame path is computed from the document before the document COM object
                    // is released; SavePageContent then works from the Frame alone.
                    Frame f = Frame.getFramePath(doc);
                    ComUtil.SafeReleaseComObject(doc);                    
                    browser = null;
                    return HTMLUtil.SavePageContent(f);
                }
                catch (Exception exp)
                {
                    _logger.Error("CapturePageContent error: " + exp.ToString());
                }
            }
            
            return null; 
        }

        private String CaptureURL()
        {
            IntPtr windowHandle = IntPtr.Zero;
            WebBrowserClass browser = null;

            if (BrowserUtil.TryGetBrowserAndHandle(_windowIndex, out browser, out windowHandle) == true)
            {
                try
                {
                    IHTMLDocument2 doc = (IHTMLDocument2)browser.Document;
                    // Returns the document's URL; a null browser document or a failed cast is
                    // caught and turns into a null result.
                    return doc.url;
                }
                catch (Exception exp)
                {
                    _logger.Error("CaptureURL error: " + exp.ToString());
                }
            }
            
            return null; 
        }
        
        private void CapturePageXmlContent(out bool isXmlDocument, out String xmlFilePath)
        {
            IntPtr windowHandle = IntPtr.Zero;
            WebBrowserClass browser = null;

            if (BrowserUtil.TryGetBrowserAndHandle(_windowIndex, out browser, out windowHandle) == true)
            {
                try
                {
                    IHTMLDocument2 doc = (IHTMLDocument2)browser.Document;
                    // Both calls use the same document, and the file is saved whatever
                    // IsXmlDocument reports, so the caller decides from isXmlDocument how to treat
                    // the path.
                    bool isXml = HTMLUtil.IsXmlDocument(doc);
                    String xmlFile = HTMLUtil.SaveXmlDocument(doc);

                    isXmlDocument = isXml;
                    xmlFilePath = xmlFile;
                    // The document is released only on the success path; outputs are already
                    // assigned so the return is valid.
                    ComUtil.SafeReleaseComObject(doc);
                    return;
                }
                catch (Exception exp)
                {
                    _logger.Error("CapturePageXmlContent error: " + exp.ToString());
                }
            }

            // Reached when the browser cannot be resolved or any step above throws, giving the
            // same defaults as GetPageXmlContentResult.
            isXmlDocument = false;
            xmlFilePath = "";
        }
        #endregion
    }
}
