/*
 * Finds the position of the element whose unique number equals UniqueId in one document of one
 * browser window. It uses the same numbering as GetAllElementsCommand: 0 for the root html element
 * and i+1 for item i of root.all. Execute runs the search on the window's UI thread through Invoke
 * and stores the number as text under the action name. A result of -1 means no match or a failed
 * lookup.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command {
    public class GetElementIndexByUniqueIdCommand : CommandBase {

        #region Constants

        public const string ActionName = "GetElementIndexByUniqueId";

        /// <summary>
        /// Key of the numeric id read by LoadFieldsFromDictionary.
        /// </summary>
        const string _uniqueIdAttribute = "uniqueId";

        #endregion

        #region Members

        private static ILog _logger = LogManager.GetLogger(typeof(GetElementIndexByUniqueIdCommand));

        private long _uniqueId;

        #endregion

        #region Properties

        public override string Name {
            get { return ActionName; }
        }

        public long UniqueId {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        #endregion

        #region Methods

        public override ResultBase Execute() {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;

            // An out-of-range WindowIndex skips the lookup and leaves IsSuccess false. Otherwise
            // the result succeeds even when it is -1, so "-1" is stored as the value.
            if (WindowIndex >= 0 && WindowIndex < IEManager.UIContainers.Count) {
                // The boxed int returned by Invoke is converted to text and parsed back into an
                // int.
                int findElementIndex = Int32.Parse(IEManager.UIContainers[WindowIndex].Invoke(new IEManager.ParametersUIJob3(GetElementIndexByUniqueId), WindowIndex).ToString());

                result.Result.Add(ActionName, findElementIndex.ToString());
                result.IsSuccess = true;
            }

            return result;
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes) {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_uniqueIdAttribute)) {
                // Int64.Parse throws on non-numeric text; when the key is absent, UniqueId keeps
                // its earlier value.
                _uniqueId = Int64.Parse(attributes[_uniqueIdAttribute]);
            }
        }

        /// <summary>
        /// Looks only in the document at DocumentIndex. A bad index, a missing body or a null
        /// browser throws, and the catch turns that into -1.
        /// </summary>
        int GetElementIndexByUniqueId(int windowIndex) {
            try {
                WebBrowserClass browser = null;
                BrowserUtil.TryGetBrowserAndHandle(windowIndex, out browser);

                List<IHTMLDocument2> documents = BrowserUtil.GetDocumentsByBrowser(browser);

                IHTMLDocument2 document = documents[DocumentIndex];

                IHTMLElement root = document.body.parentElement;
                IHTMLElementCollection collection = root.all as IHTMLElementCollection;

                //first element in all collection is html tag instead of head tag.
                if (UniqueId == HTMLUtil.GetUniqueNumber(root))
                    return 0;

                //all elements start from index 1
                for (int i = 0; i < collection.length; i++) {
                    IHTMLElement currentElement = collection.item(i, 0) as IHTMLElement;

                    // A match at item 3 returns 4, keeping 0 for the root checked above.
                    if (UniqueId == HTMLUtil.GetUniqueNumber(currentElement)) {
                        return i + 1;
                    }
                }
            }
            catch (Exception e) {
                _logger.Debug("Get element failed.", e);

            }
            return -1;
        }

        #endregion
    }
}
