/*
 * Runs a selector query inside the page through an adapter JavaScript function, in one document or
 * in every document of a browser window. It turns the returned element and component-type lists
 * into CustomObject results. Execute gets the window's container and runs ExecJavaScriptFunction
 * on that container's thread through Invoke. That method fills _dicObjects with one script result
 * per document index. Once Invoke returns, Execute reads the same dictionary and passes it to
 * parseResult, which builds the CustomObjects. The selector comes from the "Selector" attribute,
 * so LoadFieldsFromDictionary must run before Execute.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Windows.Forms;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class FindComponentsInJQueryCommand : CommandBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FindComponentsInJQueryCommand));
        /// <summary>
        /// Script results keyed by document index, written by ExecJavaScriptFunction on the UI
        /// thread and read by Execute and parseResult; a document whose call returned null gets no
        /// entry.
        /// </summary>
        Dictionary<int, JsObject> _dicObjects = new Dictionary<int,JsObject>();

        public const string ActionName = "FindComponentsInJQuery";
        /// <summary>
        /// Public so that callers can build the attribute dictionary with the same key this command
        /// reads.
        /// </summary>
        public const string Selector = "Selector";
        /// <summary>
        /// Stored as the result text when the script call throws, which separates it from the plain
        /// FailedMessage case.
        /// </summary>
        private const string _javaScriptError = "JavaScript Runtime Error";
        private string _selector;

        #region ICommand Members

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(Selector))
            {
                _selector = attributes[Selector];
            }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            // check the browser and document available
            UIContainerList browserContainer = IEManager.UIContainers;
            System.Windows.Forms.ContainerControl control = browserContainer[WindowIndex];
            
            if (control != null)
            {
                try
                {
                    // Invoke is synchronous, so _dicObjects is complete before it is checked
                    // below; an exception thrown inside ExecJavaScriptFunction surfaces here and
                    // is reported as a JavaScript error.
                    control.Invoke(new IEManager.UIJob(ExecJavaScriptFunction));
                }
                catch (System.Exception)
                {
                    result.IsSuccess = false;
                    result.Result.Add(ActionName, _javaScriptError);

                    return result;
                }

                // An empty dictionary means that no queried document returned a non-null result.
                if (_dicObjects == null || _dicObjects.Count == 0)
                {
                    result.IsSuccess = false;
                    result.Result.Add(ActionName, FailedMessage);
                }
                else
                {
                    result.IsSuccess = true;
                    result.WindowIndex = WindowIndex;
                    result.CustomObjects = this.parseResult(WindowIndex, _dicObjects);
                }
            }
            else
            {
                result.IsSuccess = false;
                result.Result.Add(ActionName, FailedMessage);
            }

            return result;
        }

        /// <summary>
        /// Each value is expected to be a list whose item 0 holds the matched elements and whose
        /// item 1 holds a parallel list of component type names, paired by position. For example,
        /// elements [e0, e1] with types ["button", "table"] yield two objects, the second carrying
        /// e1 and componentType "table". The loop is bounded by the element count, so the type list
        /// must be at least as long.
        /// </summary>
        private List<CustomObject> parseResult(int windowIndex, Dictionary<int, JsObject> jsObjects)
        {
            List<CustomObject> lstResult = new List<CustomObject>();
            foreach (int documentIndex in jsObjects.Keys)
            {
                List<JsObject> list = jsObjects[documentIndex].Value as List<JsObject>;
                List<JsObject> lstElements = list[0].Value as List<JsObject>;
                List<JsObject> lstComponentTypes = list[1].Value as List<JsObject>;
                for (int i = 0; i < lstElements.Count; i++)
                {
                    CustomObject customObject = new CustomObject();
                    customObject.Attributes.Add(new NameValuePair("componentType", lstComponentTypes[i].Value as string));
                    // The document index is recorded so that a caller knows which frame document
                    // each element came from.
                    customObject.Attributes.Add(new NameValuePair("documentIndex", documentIndex));
                    customObject.CustomObjectElement = lstElements[i].Value as IHTMLElement;
                    customObject.CustomObjectElementWindowIndex = windowIndex;

                    lstResult.Add(customObject);
                }

            }

            return lstResult;
        }

        /// <summary>
        /// Function used to execute java script.
        /// </summary>
        public void ExecJavaScriptFunction()
        {
            // Set Up Function Arguments
            List<string> listParameters = new List<string>();
            // Argument order matters: the selector comes first, then the fully qualified name of
            // the page function that the adapter should call.
            listParameters.Add(_selector);
            listParameters.Add("GALDELIX.OpenScript.JETExtension.Global.findComponentsInJQuery");
             
            JsObject param;

            // A negative DocumentIndex means that every document held by this window's DOM action
            // players is queried; each result is keyed by its position i in that collection.
            if (DocumentIndex < 0)
            {
                int bapCount = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[WindowIndex].DOMActionPlayers.Count;
                for (int i = 0; i < bapCount; i++)
                {
                    IHTMLDocument2 doc = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[WindowIndex].DOMActionPlayers[i].Document;
                    param = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(doc, "OATSJETAdapter_ExecuteJETJSFunction", listParameters.ToArray());
                    if (param != null) _dicObjects.Add(i, param);
                }
            }
            else
            {
                // With a specific DocumentIndex, only the command's Document is queried, and its
                // result is stored under that index.
                param = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(Document, "OATSJETAdapter_ExecuteJETJSFunction", listParameters.ToArray());
                if (param != null) _dicObjects.Add(DocumentIndex, param);
            }
        }
        #endregion
    }
}
