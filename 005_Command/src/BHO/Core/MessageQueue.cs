/*
 * Buffers outgoing messages from any thread and forwards them one at a time to
 * OpenScriptController from the thread that runs Run. Enqueue adds a message under the queue's
 * lock and signals a manual-reset event. Run waits on that event and dequeues under the same lock.
 * For page-capture and page-complete messages, and for their results, it first records HTML or
 * XML, screenshot and URL paths before sending. Terminate ends the loop, and after it Enqueue and
 * ClearQueue do nothing.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.PageCompleteResult;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;

using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Core
{
    /// <summary>
    /// MessageQueue holds all the messages
    /// </summary>
    public sealed class MessageQueue
    {
        private const string FILE_PATH_SPLITTER = "_FILE_SPLITTER_";
        private const string HTML_FILES_PATH = "HTML_FILES_PATH";

        private const string IS_XML_DOCUMENT = "IsXmlDocument";
        private const string XML_FILE_PATH = "XmlPath";

        private const string SCREEN_SHOT_PATH = "ScreenShotPath";
        private const string OBJECT_TREE_PATH = "ObjectTreePath";
        private const string URL = "URL";

        private bool _run;
        private bool _isWaiting;
        /// <summary>
        /// Manual-reset event: it stays signalled until Run resets it before its next wait.
        /// </summary>
        private EventWaitHandle _messageReady;
        private Queue<MessageBase> _messages;
        private static ILog _logger = LogManager.GetLogger(typeof(MessageQueue));

        public delegate void MessageHandler(MessageBase e);
        public event MessageHandler OnEvent;

        public EventWaitHandle EventReady
        {
            get { return _messageReady; }
        }
        
        public MessageQueue() 
        {
            _messageReady = new EventWaitHandle(false, EventResetMode.ManualReset);
            _run = true;
            _messages = new Queue<MessageBase>();
        }

        public void Run()
        {
            // an exception drops the message at hand, not the sender thread
            while (_run)
            {
            try
            {
                while (_run)
                {
                    MessageBase message = null;
                    // The count is read without the lock; the dequeue below checks it again under
                    // the lock, so a stale count costs only one extra pass.
                    if (_messages.Count == 0)
                    {
                        _isWaiting = true;
                        // Reset and then wait at most 100 ms. A Set that lands between the count
                        // check and Reset is cleared, but the timeout bounds the delay.
                        // Terminate's Set wakes the loop so it sees _run is false.
                        _messageReady.Reset();
                        _messageReady.WaitOne(100, false);
                        _isWaiting = false;
                    }
                    lock (((ICollection)_messages).SyncRoot)
                    {
                        if (_messages.Count > 0)
                        {
                            message = _messages.Dequeue();
                        }
                    }
                    if (message != null)
                    {
                        _logger.Debug("Message dequeued :" + message.ToString());
                        // A capture page has its paths filled in place and is then sent below like
                        // any other message.
                        if (message is CapturePage)
                        {
                            CapturePage capturePage = (CapturePage)message;
                            this.HandleCapturePage(capturePage);
                        }
                        if (message is PageComplete)
                        {
                            PageComplete pageComplete = (PageComplete)message;
                            bool success = this.CapturePageForPageComplete(pageComplete);
                            // When HTML capture fails, the page-complete message is dropped
                            // instead of being sent without its content path.
                            if (!success)
                            {
                                continue;
                            }
                        }
                        else if (message is ResultBase)
                        {
                            ResultBase result = (ResultBase)message;
                            // Only results whose source is a page capture or page-complete action
                            // get capture data attached; other results pass through unchanged.
                            if (result.Source is CapturePage || result.Source is PageComplete)
                            {
                                this.HandleCapturePageResult(result);
                            }
                        }
                        OpenScriptController.Instance.SendMessage(message);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Message send failed :", e);
            }
            }
        }

        /// <summary>
        /// Fills the page's paths in place, each gated by the global settings; unlike the
        /// page-complete path, it makes no XML check.
        /// </summary>
        private void HandleCapturePage(CapturePage page)
        {
            if (GlobalSettings.IsCaptureHTML)
            {
                page.HtmlPath = this.CaptureHtml(page.WindowIndex);
            }
            if (GlobalSettings.IsCaptureScreenShot)
            {
                page.ScreenShotPath = this.CaptureScreenShot(page.WindowIndex);
            }
            page.ObjectTreePath = this.CaptureObjectTree(page.WindowIndex); 
        }

        /// <summary>
        /// Returns false only when the page is not XML and HTML capture returned null. An XML page
        /// keeps its XML path and gets no HTML path. Screenshot and object-tree paths are filled
        /// once the HTML step succeeds or is skipped.
        /// </summary>
        private bool CapturePageForPageComplete(PageComplete page)
        {
            if (GlobalSettings.IsCaptureHTML)
            {
                bool isXmlDocument = false;
                string xmlFilePath = "";
                this.CaptureXml(page.WindowIndex, out isXmlDocument, out xmlFilePath);
                page.IsXmlDocument = isXmlDocument;
                page.XmlPath = xmlFilePath;
                if (isXmlDocument == false)
                {
                    page.HtmlPath = this.CaptureHtml(page.WindowIndex);
                    if (page.HtmlPath == null) return false;
                }
            }
            if (GlobalSettings.IsCaptureScreenShot)
            {
                page.ScreenShotPath = this.CaptureScreenShot(page.WindowIndex);
            }
            page.ObjectTreePath = this.CaptureObjectTree(page.WindowIndex);
            return true;
        }
        
        /// <summary>
        /// Builds the result's dictionary of capture paths. A CapturePage source forces XML/HTML
        /// and screenshot capture even when the settings are off, while a PageComplete source
        /// follows the settings. The screenshot, HTML, URL and object-tree keys are always added:
        /// null for a skipped HTML or screenshot capture and empty for a skipped URL. The XML keys
        /// appear only when the XML check ran.
        /// </summary>
        private void HandleCapturePageResult(ResultBase result)
        {
            // The cast relies on Run calling this only for CapturePage or PageComplete sources.
            ActionBase action = (ActionBase)result.Source;
            string htmlPath = null;
            Dictionary<string, string> resultDic = new Dictionary<string, string>();
            if (GlobalSettings.IsCaptureHTML || action is CapturePage)
            {
                bool isXmlDocument = false;
                string xmlFilePath = "";
                this.CaptureXml(action.WindowIndex, out isXmlDocument, out xmlFilePath);
                resultDic.Add(IS_XML_DOCUMENT, isXmlDocument.ToString());
                resultDic.Add(XML_FILE_PATH, xmlFilePath);
                // HTML is taken only for non-XML documents, so an XML page leaves the HTML entry
                // null.
                if (isXmlDocument == false)
                {
                    htmlPath = this.CaptureHtml(action.WindowIndex);
                }
            }
            string screenShotPath = null;
            if (GlobalSettings.IsCaptureScreenShot || action is CapturePage)
            {
                screenShotPath = this.CaptureScreenShot(action.WindowIndex);
            }
            string url = "";
            if (GlobalSettings.IsCaptureURL)
            {
                url = this.CaptureURL(action.WindowIndex);
            }
            string objectTreePath = this.CaptureObjectTree(action.WindowIndex);
            resultDic.Add(SCREEN_SHOT_PATH, screenShotPath);
            resultDic.Add(HTML_FILES_PATH, htmlPath);
            resultDic.Add(URL, url);
            resultDic.Add(OBJECT_TREE_PATH, objectTreePath);
            result.Result = resultDic;
        }

        /// <summary>
        /// Each capture helper builds a new PageCompleteHandler for the window index instead of
        /// sharing one.
        /// </summary>
        private string CaptureHtml(int windowIndex)
        {
            PageCompleteHandler pageCompleteHandler = new PageCompleteHandler(windowIndex);
            return pageCompleteHandler.GetPageContentResult();
        }

        private void CaptureXml(int windowIndex, out bool isXmlDocument, out string xmlFilePath)
        {
            PageCompleteHandler pageCompleteHandler = new PageCompleteHandler(windowIndex);
            pageCompleteHandler.GetPageXmlContentResult(out isXmlDocument, out xmlFilePath); 
        }

        private string CaptureScreenShot(int windowIndex)
        {
            PageCompleteHandler pageCompleteHandler = new PageCompleteHandler(windowIndex);
            return pageCompleteHandler.GetScreenShotPathResult();
        }

        /// <summary>
        /// Always returns an empty string, so every object-tree path and dictionary entry is empty.
        /// </summary>
        private string CaptureObjectTree(int windowIndex)
        {
            return "";
        }
        
        private string CaptureURL(int windowIndex)
        {
            PageCompleteHandler pageCompleteHandler = new PageCompleteHandler(windowIndex);
            return pageCompleteHandler.GetURLResult();
        }

        public void Enqueue(MessageBase e)
        {
            // After Terminate, messages are ignored instead of queued.
            if (_run == false) return;
            lock (((ICollection)_messages).SyncRoot)
            {
                _logger.Debug("Enqueue message : " + e.ToString());
                _messages.Enqueue(e);
                _logger.Debug("Signal message queue!");
                // The event is set inside the lock, so the waiting Run loop wakes as soon as the
                // message is visible.
                _messageReady.Set();
            }
        }

        public void ClearQueue()
        {
            if (_run == false) return;
            lock (((ICollection)_messages).SyncRoot)
            {
                _logger.Debug("clear all messages.");
                _messages.Clear();
                _logger.Debug("Signal message queue!");
                // Signals even though the queue is now empty; Run finds nothing and waits again.
                _messageReady.Set();
            }
        }

        public void Terminate()
        {
            // Run checks _run on each pass, and the Set wakes it from its wait at once.
            _run = false;
            _messageReady.Set();
        }
    }
}
