/*
 * Finds the position, among the components returned by a page-side JavaScript function, of the
 * element whose id equals UniqueId, and reports that position. LoadFieldsFromDictionary must run
 * first so that UniqueId is set from the "uniqueId" attribute. Execute checks that WindowIndex is
 * in range and then runs GetCustomElementIndexByUniqueid on that window container's thread through
 * Invoke. It then stores the position as text under ActionName. If no element matches, the
 * position is -1 and the result still counts as a success; any exception gives a failed result
 * with no entry.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using mshtml;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetCustomElementIndexByUniqueIdCommand : CommandBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(GetCustomElementIndexByUniqueIdCommand));

        public const string ActionName = "GetCustomElementIndexByUniqueId";
        /// <summary>
        /// Key looked up in the attribute dictionary; if it is absent, _uniqueId keeps its previous
        /// value, null on a fresh instance, and then no id can match.
        /// </summary>
        private const string _uniqueIdAttribute = "uniqueId";

        private string _uniqueId;
        public override string Name
        {
            get { return ActionName; }
        }

        public string UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_uniqueIdAttribute))
            {
                _uniqueId = attributes[_uniqueIdAttribute];
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            try
            {
                // An out-of-range window index skips the call, so the result stays failed with no
                // entry and no exception is raised.
                if (WindowIndex >= 0 && WindowIndex < IEManager.UIContainers.Count)
                {
                    // Invoke blocks until the delegate finishes on the container's thread and
                    // returns the int boxed as object; the ToString and int.Parse round trip turns
                    // it back into an int, e.g. 2 becomes "2" and then 2.
                    int index = int.Parse(IEManager.UIContainers[WindowIndex].Invoke(new IEManager.ParametersUIJob3(GetCustomElementIndexByUniqueid), new object[] { WindowIndex }).ToString());
                    result.Result.Add(ActionName, index.ToString());
                    result.IsSuccess = true;
                }
            }
            catch (System.Exception)
            {
                // Any failure, including a bad document index or a parse error, ends here without
                // adding an entry to Result.
                result.IsSuccess = false;
                return result;
            }
            return result;
        }

        private int GetCustomElementIndexByUniqueid(int windowIndex)
        {
            WebBrowserClass browser = null;
            BrowserUtil.TryGetBrowserAndHandle(windowIndex, out browser);
            List<IHTMLDocument2> list = BrowserUtil.GetDocumentsByBrowser(browser);
            // DocumentIndex selects one document from the browser's list; an index outside that
            // list throws ArgumentOutOfRangeException, which Execute turns into a failed result.
            IHTMLDocument2 doc = list[DocumentIndex];

            List<IHTMLElement> list2 = new List<IHTMLElement>();
            List<string> args = new List<string>();
            // The argument list is empty, so the script function is called with no arguments.
            string[] arrayArgs= args.ToArray();
            
            object result = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(
                doc,
                "GetAllADFComponentByName",
                arrayArgs);

            // An array result is unpacked and its null entries are dropped; any other non-null
            // result is taken as a single element.
            if (result != null && ArrayUtil.IsArray(result))
            {
                object[] array = ArrayUtil.GetObjectArrayFromCOMObjectArray(result);
                foreach (object obj in array)
                {
                    if (obj != null)
                    {
                        _logger.Debug("component:" + (obj as IHTMLElement).tagName);
                        list2.Add(obj as IHTMLElement);
                    }
                }
            }
           
            else
            {
                if (result != null) list2.Add(result as IHTMLElement);
            }

            // The index counts positions in list2, which holds no nulls from an array result, so
            // for results [A, null, B] with B matching, the method returns 1.
            for (int i = 0; i < list2.Count; i++)
            {
                    IHTMLElement element = list2[i];
                    string id = element.id;
                    // Elements with no id are skipped; Equals compares ordinally and is
                    // case-sensitive.
                    if (!string.IsNullOrEmpty(id))
                    {
                        if (id.Equals(UniqueId))
                            return i;
                    }
            }

            // -1 means that no component's id matched UniqueId.
            return -1;
        }

    }
}
