/*
 * Runs caller-supplied JavaScript in the page and returns its value. Load wraps the received
 * script text as the body of a JavaScript function. On the UI container, ExecJavaScriptWithResult
 * defines that function in the page with execScript and then calls it through
 * JavaScriptExecutionUtil, storing the returned string in _returnValue. Execute reports that
 * value, or an error text when Invoke throws.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class ExecuteJavaScriptWithResultCommand : CommandBase
    {
        public const string ActionName = "ExecJavaScriptWithResult";
        private const string _javaScript = "JavaScript";
        private const string _javaScriptError = "JavaScript Runtime Error";
        // The name of internal javascript function to return the value of last eval statement
        private const string _function = "WrapperFunctionToReturnResult";
        private string _script;

        // the invoked result of _function java script
        string _returnValue;

        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }
        public override string Name
        {
            get { return ActionName; }
        }

        public override void Load(DataObject.MessageData message)
        {            
            base.Load(message);
 	        // For example, the script "return document.title;" becomes "function
 	        // WrapperFunctionToReturnResult(){return document.title;};". The value comes from the
 	        // script's own return statement.
 	        _script =  "function WrapperFunctionToReturnResult(){" + message.JavaScript + "};";
            
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            ContainerControl container = IEManager.UIContainers[WindowIndex];
            if (container != null)
            {
                try
                {
                    container.Invoke(new IEManager.UIJob(ExecJavaScriptWithResult));
                }
                catch (Exception )
                {
                    // Exceptions thrown inside the job on the UI thread are raised again by Invoke
                    // and reach this handler, so script failures end up here.
                    result.IsSuccess = false;
                    result.Result.Add(ActionName, _javaScriptError);
                    return result;
                }

                // When Document is null, the job returns without running anything, so this branch
                // reports _returnValue as it was before the call.
                result.IsSuccess = true;
                result.Result.Add(ActionName, _returnValue);
            }
            else
            {
                result.IsSuccess = false;
                result.Result.Add(ActionName, FailedMessage);
            }

            return result;
        }

        public void ExecJavaScriptWithResult()
        {
            if (Document == null) return;
            IHTMLWindow2 window = Document.parentWindow;
            // Defines the wrapper function in the page's global scope. This has to happen before
            // the call below looks the function up by name.
            window.execScript(Script, "javascript");

            // The window reference is handed to SafeReleaseComObject right after use. Document
            // itself is used again on the next call.
            ComInterop.ComUtil.SafeReleaseComObject(window);
            
            _returnValue = JavaScriptExecutionUtil.ExecJavaScriptFunction(Document, _function, null);

        }
    }
}
