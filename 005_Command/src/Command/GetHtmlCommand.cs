/*
 * Collects the mshtml documents held by the playback engine's DOM action players, joins their HTML
 * into one string, and writes that string to a temporary .html file whose path is returned under
 * the key "GetHtml". WindowIndex and DocumentIndex choose the scope: one document, every document
 * of one browser, or every document of every browser. The command reports failure when no non-null
 * document yields any HTML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetHtmlCommand : CommandBase
    {
        #region Constants
        public const string ActionName = "GetHtml";
        #endregion

        #region Properties
        public override string Name
        {
            get { return ActionName; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both indexes default to -1, so a command that never sets them gathers documents from
        /// every browser window.
        /// </summary>
        public GetHtmlCommand()
        {
            WindowIndex = -1;
            DocumentIndex = -1;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Handles this command.
        /// </summary>
        public override ResultBase Execute()
        {
            // IsSuccess starts false and becomes true only once a non-empty HTML file has been
            // written.
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            
            List<IHTMLDocument2> documents = new List<IHTMLDocument2>();
            if (WindowIndex >= 0)
            {
                // With both indexes set, only the single document from the base class's Document
                // property is taken; if that is null, GetHtml skips it.
                if (DocumentIndex >= 0)
                {
                    IHTMLDocument2 document = Document;
                    documents.Add(document);
                }
                else
                {
                    // A window index past the end of the collection leaves the list empty, so the
                    // result stays a failure, e.g. index 3 with two browsers.
                    if (WindowIndex < IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.Count)
                    {
                        List<DOMActionPlayer> domActionPlayers = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[WindowIndex].DOMActionPlayers;
                        // Iteration runs inside a lock on the list object, so any code that also
                        // locks it before changing the list waits until collection is done.
                        lock (domActionPlayers)
                        {
                            foreach (DOMActionPlayer domActionPlayer in domActionPlayers)
                            {
                                IHTMLDocument2 document = domActionPlayer.Document;
                                documents.Add(document);
                            }
                        }
                    }
                }
            }
            else
            {
                // A negative WindowIndex means all browsers; the outer collection and then each
                // browser's player list are locked in that order while gathering.
                lock (IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                {
                    foreach (BrowserActionPlayer bap in IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                    {
                        List<DOMActionPlayer> domActionPlayers = bap.DOMActionPlayers;
                        lock (domActionPlayers)
                        {
                            foreach (DOMActionPlayer domActionPlayer in domActionPlayers)
                            {
                                IHTMLDocument2 document = domActionPlayer.Document;
                                documents.Add(document);
                            }
                        }
                    }
                }
            }

            string html = GetHtml(documents);
            // An empty string means no document produced any HTML; no file is written and the
            // result stays a failure.
            if (!html.Equals(""))
            {
                // The tick count in the name separates files written by successive calls, e.g.
                // IEHtml638000000000000000.html in the user's temp folder.
                string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "IEHtml" + DateTime.Now.Ticks + ".html");
                FileUtil.SaveStringToFile(html, fileName, false);
                result.Result.Add(ActionName, fileName);
                result.IsSuccess = true;
            }
            return result;

            
        }

        /// <summary>
        /// Concatenates each non-null document's HTML in list order with no separator, so two pages
        /// come back as one string; an empty or all-null list yields an empty string.
        /// </summary>
        private string GetHtml(List<IHTMLDocument2> documents)
        {
            StringBuilder allHtml = new StringBuilder();
            foreach (IHTMLDocument2 document in documents)
            {
                if (document != null)
                {
                    string html = HTMLUtil.GetHtml(document);
                    allHtml.Append(html);
                }
            }
            return allHtml.ToString();
        }
        #endregion
    }
}
