/*
 * Calls a named JavaScript function in the command's document with string parameters and returns
 * the JsObject that comes back. LoadFieldsFromDictionary takes the function name and collects the
 * value of every key that starts with "param_". Execute runs ExecJavaScriptFunction on the
 * window's UI container and then checks the _jsObject it left behind. A thrown exception, a null
 * return value and a missing UI container each produce a failed result, and the exception case
 * gets its own message.
 */
using System.Collections.Generic;
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetJsObjectCommand : CommandBase
    {

        public const string ActionName = "GetJsObject";
        public const string FunctionName = "JavaScriptFunctionName";
        const string _javaScriptError = "JavaScript Runtime Error";

        private string _function;



        public string Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }

        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(FunctionName))
            {
                _function = attributes[FunctionName];
            }


            foreach (string key in attributes.Keys)
            {

                // Parameters are taken in the dictionary's key enumeration order, not by the
                // number after "param_", and they are appended to _parameters, which this method
                // never clears.
                if (key.StartsWith("param_")) _parameters.Add(attributes[key]);
            }

        }

        private List<string> _parameters = new List<string>();
        private JsObject _jsObject = null;
        public override Result.ResultBase Execute()
        {
            Result.ResultBase rb = new Result.ResultBase();
            rb.Source = this;
            System.Windows.Forms.ContainerControl cc = IEManager.UIContainers[WindowIndex];
            if (cc != null)
            {
                try
                {
                    // Control.Invoke passes an exception thrown inside ExecJavaScriptFunction back
                    // to this thread, where it is reported as a JavaScript runtime error.
                    cc.Invoke(new IEManager.UIJob(ExecJavaScriptFunction));

                }
                catch (Exception)
                {
                    rb.IsSuccess = false;
                    rb.Result.Add(GetJsObjectCommand.ActionName, _javaScriptError);
                    return rb;
                }

                // _jsObject starts null and only ExecJavaScriptFunction assigns it, so null here
                // means the function call produced no object.
                if (_jsObject == null)
                {
                    rb.IsSuccess = false;
                    rb.Result.Add(GetJsObjectCommand.ActionName, this.FailedMessage);
                }
                else
                {
                    rb.IsSuccess = true;
                    rb.WindowIndex = WindowIndex;

                    rb.JsObject = _jsObject;

                    rb.Result.Add(GetJsObjectCommand.ActionName, "javascript successful return");
                }

            }
            else
            {
                rb.IsSuccess = false;
                rb.Result.Add(GetJsObjectCommand.ActionName, this.FailedMessage);
            }


            return rb;

        }

        public void ExecJavaScriptFunction()
        {

            // The function name and the collected parameters, as an array, are handed to
            // JavaScriptExecutionUtil together with the current Document.
            _jsObject = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(Document, Function, _parameters.ToArray());


        }



        static ILog _logger = LogManager.GetLogger(typeof(ExecuteJSFunctionCommnad));
    }
}
