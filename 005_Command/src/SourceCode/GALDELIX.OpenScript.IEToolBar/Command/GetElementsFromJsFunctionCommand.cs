/*
 * Runs a named JavaScript function in the window's current document and returns the elements it
 * yields as tree nodes. LoadFieldsFromDictionary collects the function name and its string
 * arguments. Execute runs ExecJavaScriptFunction on the window's UI thread, and that method leaves
 * its output in _elements for Execute to read afterwards.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using mshtml;
using System;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetElementsFromJsFunctionCommand : CommandBase
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExecuteJSFunctionCommnad));
        public const string ActionName = "GetElementsFromJsFunction";
        public const string FunctionName = "JavaScriptFunctionName";        
        private const string _javaScriptError = "JavaScript Runtime Error";
        private string _function;
        private List<string> _parameters = new List<string>();
        private List<IHTMLElement> _elements = null;
        private string _returnValue;

        public string Function
        {
            get { return _function; }
            set { _function = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(FunctionName))
            {
                _function = attributes[FunctionName];
            }

            // pickup the parameters
            foreach (string key in attributes.Keys)
            {
                if (key.StartsWith("param_"))
                    _parameters.Add(attributes[key]);
            }
        }

        public override ResultBase Execute()
        {
            var result = new ResultBase();
            result.Source = this;

            var ui = IEManager.UIContainers[WindowIndex];
            if (ui != null)
            {
                try
                {
                    ui.Invoke(new IEManager.UIJob(ExecJavaScriptFunction));
                }
                catch (System.Exception)
                {
                    result.IsSuccess = false;
                    result.Result.Add(GetElementsFromJsFunctionCommand.ActionName, _javaScriptError);
                    return result;
                }

                // A null list is reported as a failure, while an empty list counts as success with
                // a count of 0.
                if (_elements == null)
                {
                    result.IsSuccess = false;
                    result.Result.Add(GetElementsFromJsFunctionCommand.ActionName, FailedMessage);
                }
                else
                {
                    result.IsSuccess = true;

                    foreach (IHTMLElement element in _elements)
                    {
                        result.TreeNodes.Add(element);
                    }

                    result.Result.Add(GetElementsFromJsFunctionCommand.ActionName, "javascript successful return elements count:" + _elements.Count);

                }
            }
            else
            {
                // something was wrong.
                result.IsSuccess = false;
                result.Result.Add(GetElementsFromJsFunctionCommand.ActionName, FailedMessage);
            }

            return result;
        }

        public void ExecJavaScriptFunction()
        {
            // Arguments are passed as strings in the order they were collected when the fields
            // were loaded.
            _elements = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnElements(Document, Function, _parameters.ToArray());
        }

    }
}
