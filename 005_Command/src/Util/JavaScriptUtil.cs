/*
 * Injects JavaScript into MSHTML pages and keeps per-window markers so the host can tell which
 * documents are already set up. Most methods first store the host's object as the window's
 * "webdom" dispatch property, using PutPropertyToIDispatch_IE9StandardMode when BrowserUtil
 * reports major version 11 or later and PutPropertyToIDispatch otherwise. They then run scripts
 * through execScript that define global webdom_* wrappers or replace window members, so page calls
 * are routed to that object. The wrappers look up window.webdom only when they run, so the
 * property must be set on the same window before they are invoked. RegisterEvents records each
 * document's wrapped COM pointer in a comma-separated window property that IsEventRegistered
 * searches, and a separate pair of methods stores a numeric document id. Failures are caught and
 * logged rather than thrown.
 */
using System;

using log4net;

using mshtml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.InjectedJavascript;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class JavaScriptUtil
    {
        static private ILog _logger = log4net.LogManager.GetLogger(typeof(JavaScriptUtil));

        #region inject JavaScript region
        /// <summary>
        /// Defines the global functions webdom_record and webdom_recordCustomAction, which pass
        /// their arguments unchanged to window.webdom.record and window.webdom.recordCustomAction.
        /// Calling again simply redefines them.
        /// </summary>
        public static void RegisterRecordFunction(IHTMLDocument2 document, Object value)
        {
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value); 
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }
                // String.Format with no arguments only turns the doubled braces into single
                // braces, so the script text contains a plain function body.
                documentWindow.execScript(String.Format("function webdom_record(srcElement, action, parameters, cleintID, componentType, absoluteLocation){{ window.webdom.record(srcElement, action, parameters, cleintID, componentType, absoluteLocation); }}; "), "javascript");
                documentWindow.execScript(String.Format("function webdom_recordCustomAction(ModuleId, SrcElement, OrginalSrcElement, componentType, action, objParameterArray, objActionAttributes,objObjectAttributes){{ window.webdom.recordCustomAction(ModuleId, SrcElement, OrginalSrcElement, componentType, action, objParameterArray, objActionAttributes,objObjectAttributes); }}; "), "javascript");
                ComUtil.SafeReleaseComObject(documentWindow);
            }
            catch (Exception)
            {
                _logger.Error("Register record event failed");
            }
        }

        /// <summary>
        /// Does not set window.webdom itself. The three wrappers resolve it only when called, so
        /// they work only after another method has stored it on this window.
        /// </summary>
        public static void RegisterFlexFunctions(IHTMLDocument2 document, Object value)
        {
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                documentWindow.execScript(String.Format("function webdom_flexRecord(doc, id, action, args, isPassword){{ window.webdom.flexRecordEvent(doc, id, action, args, isPassword); }}; "), "javascript");
                documentWindow.execScript(String.Format("function webdom_flexGetEnvironment(){{ return window.webdom.flexGetEnvironment(); }}; "), "javascript");
                documentWindow.execScript(String.Format("function webdom_isRecording(){{ return window.webdom.isRecording(); }}; "), "javascript");
                ComUtil.SafeReleaseComObject(documentWindow);
            }
            catch (Exception)
            {
                _logger.Error("Register record event failed");
            }
        }
        /// <summary>
        /// Runs only when GlobalSettings.IsLogJavaScriptError is on, and always uses the plain
        /// PutPropertyToIDispatch whatever the browser version. webdom_logJavascriptErrors is not
        /// defined here, so it must already exist in the window; otherwise execScript throws and
        /// the error is logged.
        /// </summary>
        public static void LogJavascriptErrors(IHTMLDocument2 document, Object value)
        {
            try
            {
                if (GlobalSettings.IsLogJavaScriptError)
                {
                    IHTMLWindow2 documentWindow = document.parentWindow;
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                    _logger.Debug("LogJavascriptErrors");
                    documentWindow.execScript(String.Format("webdom_logJavascriptErrors();"), "javascript");
                    ComUtil.SafeReleaseComObject(documentWindow);
                }
            }
            catch (Exception)
            {
                _logger.Error("LogJavascriptErrors failed");
            }
        }

        /// <summary>
        /// Runs only when GlobalSettings.IsAutoDismissAlert is on. It sets webdom and then calls
        /// the page-side webdom_dismissAlertDialog, which must already be defined in the window.
        /// </summary>
        public static void DismissAlertDialog(IHTMLDocument2 document, Object value)
        {
            try
            {
                if (GlobalSettings.IsAutoDismissAlert)
                {
                    IHTMLWindow2 documentWindow = document.parentWindow;
                    if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                    {
                        ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                    }
                    else
                    {
                        ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                    }
                    documentWindow.execScript(String.Format("webdom_dismissAlertDialog();"), "javascript");
                    ComUtil.SafeReleaseComObject(documentWindow);
                }
            }
            catch (Exception)
            {
                _logger.Error("DismissAlertDialog failed");
            }
        }

        /// <summary>
        /// Gated by the same IsAutoDismissAlert setting, so with the setting off the undismiss call
        /// is skipped as well.
        /// </summary>
        public static void UnDismissAlertDialog(IHTMLDocument2 document, Object value)
        {
            try
            {
                if (GlobalSettings.IsAutoDismissAlert)
                {
                    IHTMLWindow2 documentWindow = document.parentWindow;
                    if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                    {
                        ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                    }
                    else
                    {
                        ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                    }
                    documentWindow.execScript(String.Format("webdom_undismissAlertDialog();"), "javascript");
                    ComUtil.SafeReleaseComObject(documentWindow);
                }
            }
            catch (Exception)
            {
                _logger.Error("DismissAlertDialog failed");
            }
        }

        public static void InjectScript(IHTMLDocument2 document, Object value)
        {
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }
                // Scripts run in list order. An exception in one stops the rest and is logged as a
                // single failure.
                List<string> scripts = InjectedJavascript.InjectedJavascript.getInstance().getScripts();
                foreach (string script in scripts)
                {
                    documentWindow.execScript(script, "javascript");
                }
                ComUtil.SafeReleaseComObject(documentWindow);
            }
            catch (Exception)
            {
                _logger.Error("InjectScript function failed");
            }
        }

        /// <summary>
        /// Installs a window error handler that uses attachEvent when the window has it and
        /// addEventListener otherwise. The handler reports through webdom_debug only when that
        /// function exists, so it is harmless before RegisterLogFunction has run.
        /// </summary>
        public static void RegisterOnErrorHandler(IHTMLDocument2 document, Object value)
        {
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }
                //attach an error hanlder for window. 
                documentWindow.execScript(
                @"
    if (window.attachEvent)
       window.attachEvent('onerror',
          function(){
              if (window.webdom_debug) {
                 webdom_debug('Error message:'+arguments[0]+', URL:'+arguments[1]+', Line:'+arguments[2]);
                 if (typeof arguments[0]!='undefined' && arguments[0]!=null)
                 {
                     webdom_debug('attachEvent Error: message2: '+arguments[0].message
                                                                       +', filename: ' +arguments[0].filename
                                                                       +', lineno: ' +arguments[0].lineno
                                                                       +', colno: ' +arguments[0].colno 
                                                                       +', error: ' +arguments[0].error
                     );
                 }
              }
          } 
        );
    else
       window.addEventListener('error',
          function(){
              if (window.webdom_debug) {
                 webdom_debug('Error message:'+arguments[0]+', URL:'+arguments[1]+', Line:'+arguments[2]);
                 if (typeof arguments[0]!='undefined' && arguments[0]!=null)
                 {
                     webdom_debug('addEventListener Error: message4: '+arguments[0].message
                                                                       +', filename: ' +arguments[0].filename
                                                                       +', lineno: ' +arguments[0].lineno
                                                                       +', colno: ' +arguments[0].colno 
                                                                       +', error: ' +arguments[0].error
                     );
                 }
              }
          } 
       );

", "javascript");
                ComUtil.SafeReleaseComObject(documentWindow);
            }
            catch (Exception)
            {
                _logger.Error("Register OnError Handler failed");
            }
        }

        /// <summary>
        /// Defines webdom_debug, webdom_info, webdom_warn and webdom_error, each passing its string
        /// to the matching method on window.webdom.
        /// </summary>
        public static void RegisterLogFunction(IHTMLDocument2 document, Object value)
        {
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }
                documentWindow.execScript(
                    String.Format("function webdom_debug(str){{ window.webdom.debug(str); }}; "),
                    "javascript");
                documentWindow.execScript(
                    String.Format("function webdom_info(str){{ window.webdom.info(str); }}; "),
                    "javascript");
                documentWindow.execScript(
                    String.Format("function webdom_warn(str){{ window.webdom.warn(str); }}; "),
                    "javascript");
                documentWindow.execScript(
                    String.Format("function webdom_error(str){{ window.webdom.error(str); }}; "),
                    "javascript");
                ComUtil.SafeReleaseComObject(documentWindow);
            }
            catch (Exception)
            {
                _logger.Error("Register log function failed");
            }
        }

        /// <summary>
        /// check document if event is registered
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool IsEventRegistered(IHTMLDocument2 doc)
        {
            // Looks for the decimal text of the document's wrapped COM pointer inside the
            // comma-separated list kept on the window. A null document or any exception gives
            // false.
            if (doc != null)
            {
                try
                {
                    //iterate the WebdomJavascriptRegistered Property of Window
                    //if the doc's Wrapped object ptr is in the property,return true
                    //else return false.
                    String registeredDocsValue = GetRegisteredDocs(doc);
                    IntPtr wrappedPtr = ComUtil.GetWrappedObjectPtr(doc);
                    return registeredDocsValue.IndexOf(wrappedPtr.ToString()) >= 0;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces window.showModalDialog and window.showModelessDialog so both are served by
        /// window.webdom, then appends this document to the registered list. Each call appends the
        /// pointer again, even if it is already listed.
        /// </summary>
        public static void RegisterEvents(IHTMLDocument2 document, Object value)
        {
            if (document == null)
            {
                return;
            }
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }

                documentWindow.execScript(
                    String.Format("window.showModalDialog = function(dialog, varArgIn, varOptions){{ return window.webdom.showModalDialog(dialog, varArgIn, varOptions); }}; "),
                        "javascript");

                documentWindow.execScript(
                    String.Format("window.showModelessDialog = function(dialog, varArgIn, varOptions){{ return window.webdom.showModelessDialog(dialog, varArgIn, varOptions); }}; "),
                        "javascript");


                ComUtil.SafeReleaseComObject(documentWindow);

                SetRegisteredDocs(document);

            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Makes the same dialog replacements as RegisterEvents but does not add the document to
        /// the registered list, so IsEventRegistered is unaffected.
        /// </summary>
        public static void RegisterEvents2(IHTMLDocument2 document, Object value)
        {
            if (document == null)
            {
                return;
            }
            try
            {
                IHTMLWindow2 documentWindow = document.parentWindow;
                if (BrowserUtil.GetBrowserMajorVersion() >= 11)
                {
                    ComUtil.PutPropertyToIDispatch_IE9StandardMode(documentWindow, "webdom", value);
                }
                else
                {
                    ComUtil.PutPropertyToIDispatch(documentWindow, "webdom", value);
                }

                documentWindow.execScript(
                    String.Format("window.showModalDialog = function(dialog, varArgIn, varOptions){{ return window.webdom.showModalDialog(dialog, varArgIn, varOptions); }}; "),
                        "javascript");

                documentWindow.execScript(
                    String.Format("window.showModelessDialog = function(dialog, varArgIn, varOptions){{ return window.webdom.showModelessDialog(dialog, varArgIn, varOptions); }}; "),
                        "javascript");


                ComUtil.SafeReleaseComObject(documentWindow);

            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Makes window.close call top.window.close, so a close issued inside a frame closes the
        /// top-level window instead. It needs no webdom property.
        /// </summary>
        public static void ReplaceCloseFunction(IHTMLDocument2 document)
        {
            if (document == null)
            {
                return;
            }
            try
            {
                document.parentWindow.execScript(
                    String.Format("window.close = function(){{ return top.window.close(); }}; "),
                        "javascript");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Get Registered documents' unmanaged wrapped object ptr
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static String GetRegisteredDocs(IHTMLDocument2 doc)
        {
            // Returns the window's "WebdomJavascriptRegistered" value as text, or "" when the
            // document is null, the value is null or DBNull, or reading it throws.
            if (doc != null)
            {
                try
                {
                    IHTMLWindow2 documentWindow = doc.parentWindow;
                    Object value = ComUtil.GetPropertyFromIDispatch(documentWindow, "WebdomJavascriptRegistered");
                    ComUtil.SafeReleaseComObject(documentWindow);
                    if (value != null && !(value is DBNull))
                    {
                        return value.ToString();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
            return "";
        }

        private static void SetRegisteredDocs(IHTMLDocument2 doc)
        {
            if (doc != null)
            {
                try
                {
                    // Read-modify-write: the first registration yields a leading comma, e.g. ""
                    // becomes ",5678" and a later one becomes ",5678,9012".
                    String originalValue = GetRegisteredDocs(doc);
                    IntPtr wrappedPtr = ComUtil.GetWrappedObjectPtr(doc);
                    String valueToSet = wrappedPtr.ToString();

                    IHTMLWindow2 documentWindow = doc.parentWindow;
                    ComUtil.PutPropertyToIDispatch(documentWindow, "WebdomJavascriptRegistered", originalValue + "," + valueToSet);
                    ComUtil.SafeReleaseComObject(documentWindow);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }
        #endregion


        #region newUnknown IDispatch     

        public static bool IsDocStateReady(IHTMLDocument2 doc2)
        {
            if (doc2 != null)
            {      
                // Ready means FrameUtil.IsValidDoc accepts the document and readyState is exactly
                // "complete". A null document is never ready.
                return FrameUtil.IsValidDoc(doc2) && doc2.readyState == "complete";
            }
            return false;
        }       

        /// <summary>
        /// Reads the window's "WebdomDocumentUniqueID". It returns -1 when the id is missing,
        /// DBNull, not numeric (Convert.ToInt32 throws and the catch logs it) or the document is
        /// null.
        /// </summary>
        public static int GetDocUniqueID(IHTMLDocument2 doc)
        {
            if (doc != null)
            {
                try
                {
                    IHTMLWindow2 documentWindow = doc.parentWindow;
                    Object value = ComUtil.GetPropertyFromIDispatch(documentWindow, "WebdomDocumentUniqueID");
                    ComUtil.SafeReleaseComObject(documentWindow);
                    if (value != null && !(value is DBNull))
                    {
                        return Convert.ToInt32(value.ToString());
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
            return -1;
        }


        /// <summary>
        /// Write-once: the id is stored as a string only while GetDocUniqueID reports a negative
        /// value, so later calls keep the first id. Storing a negative id leaves the slot open to
        /// be overwritten by the next call.
        /// </summary>
        public static void SetDocUniqueID(IHTMLDocument2 doc, int id)
        {
            if (doc != null)
            {
                try
                {
                    int currentID = GetDocUniqueID(doc);
                    if (currentID < 0)
                    {
                        IHTMLWindow2 documentWindow = doc.parentWindow;
                        ComUtil.PutPropertyToIDispatch(documentWindow, "WebdomDocumentUniqueID", id.ToString());
                        ComUtil.SafeReleaseComObject(documentWindow);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }
        #endregion
    }
}
