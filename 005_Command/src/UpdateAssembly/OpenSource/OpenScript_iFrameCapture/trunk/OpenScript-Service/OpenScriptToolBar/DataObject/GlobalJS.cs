/*
 * Holds custom JavaScript supplied as XML with a GlobalJS root and injects it into page windows.
 * Load parses the XML into the shared Document, unescapes the root's text and stores it with the
 * root's moduleId. LoadScript then runs every stored script once per document and records the
 * document's pointer in a property on its window, so later calls skip that document.
 * RemoveAllScripts empties the store and, on each container's UI thread, clears that property on
 * the documents the recorder or player tracks, so scripts can be injected again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using System.Xml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public class GlobalJS
    {
        public const string ROOT_TAG = "GlobalJS";
        public const string VALUE_ATTR = "value";
        public const string MODULEID_ATTR = "moduleId";
        /// <summary>
        /// Literal character references that Escape turns back into a carriage return and a line
        /// feed.
        /// </summary>
        public const string RETURN_CHARACTER = "&#xD;";
        public const string NEW_LINE_CHARACTER = "&#xA;";

        /// <summary>
        /// Each entry has the script text as Name and its module id as Value, in load order.
        /// _scriptModules holds the same ids for hasModule.
        /// </summary>
        private static List<NameValuePair> _customScripts = new List<NameValuePair>();
        private static List<string> _scriptModules = new List<string>();
        /// <summary>
        /// Shared parser document used by both isGlobalJS and Load; each call replaces its content.
        /// </summary>
        public static XmlDocument Document = null;
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GlobalJS));

        /// <summary>
        /// Judge whether the specified string is GlobalJS String
        /// </summary>
        /// <param name="xml">xml string</param>
        /// <returns></returns>
        public static bool isGlobalJS(string xml)
        {
            // The resolver is cleared so loading does not fetch external resources. Malformed XML
            // returns false instead of throwing, and a well-formed document returns true only when
            // its root element is named GlobalJS.
            if (Document == null)
            {
                Document = new XmlDocument();
            }
            Document.XmlResolver = null;
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(bs);
            try
            {
                Document.Load(stream);
            }
            catch (Exception e)
            {
                _logger.Debug("Global JavaScript format error.",e);
                return false;
            }
            XmlNode node = Document.DocumentElement;

            return node.Name.Equals(ROOT_TAG);
        }

        /// <summary>
        /// Load Custom JavaScript
        /// </summary>
        /// <param name="xml">xml string</param>
        public static void Load(string xml)
        {
            // Unlike isGlobalJS, parse errors propagate to the caller. A root with another name is
            // ignored. A GlobalJS root without a moduleId attribute makes the attribute lookup
            // null and throws. Loading the same module twice stores its script twice.
            if (Document == null)
            {
                Document = new XmlDocument();
            }
            Document.XmlResolver = null;
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(bs);
            Document.Load(stream);
            XmlNode node = Document.DocumentElement;
           if (node.Name.Equals(ROOT_TAG))
           {
               _customScripts.Add(new NameValuePair(Escape(node.InnerText), node.Attributes[MODULEID_ATTR].Value));
               _scriptModules.Add(node.Attributes[MODULEID_ATTR].Value);
           }
        }

        public static void LoadScript(IHTMLDocument2 doc)
        {
            try
            {
                // Runs only when at least one script is stored and this document's pointer is not
                // yet listed on its window.
                if (doc != null && IsEnabled && !IsRegisteredDoc(doc))
                {
                    _logger.Debug("register custom js:" + doc.url );                    
                    IHTMLWindow2 win = ((IHTMLWindow2)doc.parentWindow);
                    
                    foreach (NameValuePair script in _customScripts)
                    {
                        try
                        {
                            // Scripts run in load order, and a failing one is logged while the
                            // rest still run. In the log, a script longer than 100 characters is
                            // cut to its first 90, so a 150-character script shows 90 characters
                            // followed by the dots.
                            win.execScript(script.Name, "javascript");
                        }
                        catch (Exception e)
                        {
                            _logger.Debug("excute javascript \"" 
                                + (script.Name.Length > 100 ?  script.Name.Substring(0,90) : script.Name) + "....\" error.",e);
                        }

                    }
                    // The document is marked even when some scripts failed, so those scripts are
                    // not retried on later calls.
                    SetDocRegistered(doc);
                   
                }
            }
            catch(Exception e)
            {
                _logger.Debug("excute javascript error.",e);
            }
           
        }

        /// <summary>
        /// The window property holds comma-joined pointer strings, and the check is a substring
        /// match on this document's pointer. Example: with the property set to 1234,5678, a
        /// document whose pointer prints as 5678 counts as registered. A null, empty or unreadable
        /// property counts as not registered.
        /// </summary>
        private static bool IsRegisteredDoc(IHTMLDocument2 doc)
        {
            if (doc != null )
            {
                try
                {
                    object allRegisteredDocs = ComUtil.GetPropertyFromIDispatch(doc.parentWindow, "CustomJavascriptRegistered");
                    _logger.Debug("allRegisteredDocs:" + allRegisteredDocs);
                    if(allRegisteredDocs != null && !string.IsNullOrEmpty(allRegisteredDocs.ToString()))
                    {                                                
                        string strObj = allRegisteredDocs.ToString();
                        IntPtr curDoc = ComUtil.GetWrappedObjectPtr(doc);
                        return strObj.Contains(curDoc.ToString());
                    }
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Appends this document's pointer to the window property after a comma, or starts the list
        /// when the property is empty, then logs a fresh check of the result.
        /// </summary>
        private static void SetDocRegistered(IHTMLDocument2 doc)
        {
            if (doc != null )
            {
                try
                {
                    if (!IsRegisteredDoc(doc))
                    {
                        IntPtr curDoc = ComUtil.GetWrappedObjectPtr(doc);
                        string strCurDoc = curDoc.ToString();
                        _logger.Debug("curDoc:" + strCurDoc);
                        object allRegisteredDocs =  ComUtil.GetPropertyFromIDispatch(doc.parentWindow, "CustomJavascriptRegistered");
                        if (allRegisteredDocs != null && !string.IsNullOrEmpty(allRegisteredDocs.ToString()))
                        {
                            string strObj = allRegisteredDocs.ToString();
                            ComUtil.PutPropertyToIDispatch(doc.parentWindow, "CustomJavascriptRegistered", strObj + "," + strCurDoc);
                        }
                        else
                        {
                            ComUtil.PutPropertyToIDispatch(doc.parentWindow, "CustomJavascriptRegistered", strCurDoc);
                        }
                    }
                    _logger.Debug("IsRegisteredDoc:"+ IsRegisteredDoc(doc));
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Each container does the clearing on its own UI thread. Exceptions from Invoke are
        /// swallowed, so one failing container does not stop the others.
        /// </summary>
        private static void ResetJavaScriptRegisterFlag()
        {
            for (int i = 0; i < IEManager.UIContainers.Count; i++)
            {
                System.Windows.Forms.ContainerControl tb = IEManager.UIContainers[i];
                if (tb != null)
                {
                    try
                    {
                        // The outer array is Invoke's argument list and the inner array is the
                        // single object[] parameter of ParametersUIJob, so
                        // ClearPropertiesOnDocument receives { i }.
                        tb.Invoke(new IEManager.ParametersUIJob(ClearPropertiesOnDocument), new object[] { new object[] { i } });
                    }
                    catch (Exception)
                    {}
                    
                }
            }
        }

        /// <summary>
        /// Blanks the registration property on the window of each document tracked by the recorder
        /// collector or browser player at that index, depending on the mode; in IDLE nothing
        /// changes. It returns null only to fit the delegate.
        /// </summary>
        public static object ClearPropertiesOnDocument(object paras)
        {
            object[] ps = paras as object[];
            int windowIndex = int.Parse(ps[0].ToString());
            if (IEManager.IsRecording || IEManager.IsCapturing || IEManager.IsCapturingObjectTest
                || IEManager.IsCapturingTableTest || IEManager.IsCapturingXmlTest || IEManager.IsCapturingObjectDetailsView)
            {
                BrowserActionCollector collector = IEManager.Instance.ActionRecorder.BrowserActionCollectors[windowIndex];
                if (collector != null)
                {
                    foreach (DOMActionCollector domCollector in collector.DOMActionCollectors)
                    {
                        if (domCollector != null && domCollector.Document != null)
                        {
                            IHTMLDocument2 document2 = domCollector.Document;
                            ComUtil.PutPropertyToIDispatch(document2.parentWindow, "CustomJavascriptRegistered", "");
                        }
                    }
                }
            }
            else if(IEManager.IsPlaybacking)
            {
                BrowserActionPlayer player = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[windowIndex];
                if (player != null)
                { 
                    foreach(DOMActionPlayer domActionPlayer in player.DOMActionPlayers)
                    {
                        if (domActionPlayer != null && domActionPlayer.Document != null)
                        {
                            IHTMLDocument2 document2 = domActionPlayer.Document;
                            object cur = document2.parentWindow;
                            ComUtil.PutPropertyToIDispatch(cur, "CustomJavascriptRegistered", "");
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unescape String
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Escape(string str)
        {
            // Example: the text a&#xA;b becomes a, a line feed, then b. A null str throws.
            return str.Replace(RETURN_CHARACTER,"\r").Replace(NEW_LINE_CHARACTER,"\n");
        }

        /// <summary>
        /// Empties both lists first, so IsEnabled and hasModule report false before the window
        /// flags are reset.
        /// </summary>
        public static void RemoveAllScripts()
        {
            _customScripts.Clear();
            _scriptModules.Clear();
            ResetJavaScriptRegisterFlag();
        }

        public static bool hasModule(string moduleId)
        {
            return _scriptModules.Contains(moduleId);
        }

        /// <summary>
        /// Judge whether GlobalJS is set
        /// </summary>
        public static bool IsEnabled
        {
            // Turns true as soon as one script has been loaded.
            get { return _customScripts.Count > 0; }
        }

        public static string TagName
        {
            get { return ROOT_TAG; }
        }
    }
}
