/*
 * Takes a frame element found by DOM path and reports the window index and document index that its
 * content document has in the playback DOM path. Execute runs GetContentDocument on the window
 * container's thread through Invoke. That method writes the two index fields, and Execute reads
 * them once Invoke returns. Both fields start at -1 and stay there on any failure, because the
 * exception is only logged. The result succeeds only when both have been set.
 */
using System;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetContentDocumentCommand : DOMCommand
    {
        protected static ILog _logger = LogManager.GetLogger(typeof(GetContentDocumentCommand));

        public const string ActionName = "GetContentDocument";

        #region Fields and Properties

        /// <summary>
        /// -1 is the "not found" marker that Execute tests; GetContentDocument overwrites it only
        /// when parsing succeeds.
        /// </summary>
        private int _windowIndex = -1;
        private int _documentIndex = -1;


        public override string Name
        {
            get { return ActionName; }
        }

        #endregion

        #region Execute
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();

            result.Source = this;
            result.IsSuccess = false;


            // check the browser and document available
            UIContainerList browserContainer = IEManager.UIContainers;

            // Browser
            ContainerControl control = browserContainer[WindowIndex];

            // check the existing of the browser and the document
            if (control != null)
            {
                // Invoke blocks until GetContentDocument finishes, so the index fields are already
                // written when they are checked below.
                control.Invoke(new IEManager.UIJob(GetContentDocument));

                // The window index is parsed before the document index, so a failure between the
                // two leaves only the first set, and the result stays failed.
                if (_windowIndex != -1 && _documentIndex != -1)
                {
                    // success 
                    result.Result.Add(AttrWindowIndex, _windowIndex.ToString());
                    result.Result.Add(AttrDocumentIndex, _documentIndex.ToString());
                    result.IsSuccess = true;
                }
            }

            return result;
        }

        private void GetContentDocument()
        {
            IHTMLElement element = null;
            IHTMLFrameBase2 frame = null;
            IHTMLWindow2 window = null;
            IHTMLDocument2 innerDoc = null;
            try
            {
               
                element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
                // A non-frame element gives null here, so the contentWindow access throws, is
                // caught below, and leaves both indexes at -1.
                frame = element as IHTMLFrameBase2;

                // get content window
                window = frame.contentWindow;
                innerDoc = ComUtil.getFrameDocument(window);

                // The window node's index attribute is the window index, and the node after it,
                // reached through Next, carries the document index.
                DOMPathNode node = DOMPathCreator.GetWindowNodePlayback(innerDoc);
                _windowIndex = Int32.Parse(node.Attributes[DOM_ATTRIBUTE_INDEX]);
                _documentIndex=Int32.Parse(node.Next.Attributes[DOM_ATTRIBUTE_INDEX]);

            }
            catch(System.Exception e)
            {
                // Exceptions are only logged at debug level; the unchanged -1 fields are what tell
                // Execute that the lookup failed.
                _logger.Debug(e);
            }
            // These releases run after the try/catch, so they happen whether the lookup succeeded
            // or failed.
            ComUtil.SafeReleaseComObject(innerDoc);
            ComUtil.SafeReleaseComObject(window);
            ComUtil.SafeReleaseComObject(element);
        }
        #endregion
    }
}
