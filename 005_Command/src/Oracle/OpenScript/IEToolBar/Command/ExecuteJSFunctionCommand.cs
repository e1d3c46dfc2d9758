/*
 * Runs a named page script function with recorded arguments on the UI thread of the command's
 * window and returns its value under the ExecJSFunction key. LoadFieldsFromDictionary gathers the
 * function name and every param_ value. Execute then marshals ExecJavaScriptFunction through the
 * window's container with Invoke. That method stores the return value in _returnValue, which
 * Execute reads after Invoke returns.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
	/// <summary>
	/// ExecuteJSFunctionCommand executes a JavaScript function in the page,
	/// passing the recorded params of the function.
	/// </summary>
	public class ExecuteJSFunctionCommnad : CommandBase
	{
		public const string ActionName = "ExecJSFunction";
		public const string FunctionName = "JavaScriptFunctionName";
		private const string _javaScriptError = "JavaScript Runtime Error";

		private string _function;
		private string _returnValue;
		/// <summary>
		/// Arguments are appended in the order in which the dictionary enumerates its keys, and
		/// they are passed to the function in that order.
		/// </summary>
		private List<string> _parameters = new List<string>();
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExecuteJSFunctionCommnad));
		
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

			// ExecJSFunction command property will be param_0, param_1, etc.
			foreach (string key in attributes.Keys)
			{
				if (key.StartsWith("param_")) _parameters.Add(attributes[key]);
			}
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
					// Invoke blocks until the delegate finishes on the UI thread, so _returnValue
					// is set before it is checked below; any exception from the call is reported
					// as a runtime error.
					container.Invoke(new IEManager.UIJob(this.ExecJavaScriptFunction));
				}
				catch (System.Exception)
				{
					result.IsSuccess = false;
					result.Result.Add(ActionName, _javaScriptError);
					return result;
				}

				// The helper signals failure with a sentinel string, compared by value here, which
				// maps to FailedMessage rather than being returned as data.
				if (JavaScriptExecutionUtil.EXECUTE_JS_FUNCTION_FAILED.Equals(_returnValue))
				{
					result.IsSuccess = false;
					result.Result.Add(ActionName, FailedMessage);
				}
				else
				{
					result.IsSuccess = true;
					result.Result.Add(ActionName, _returnValue);
				}
			}
			else
			{
				result.IsSuccess = false;
				result.Result.Add(ActionName, FailedMessage);
			}

			return result;
		}

		public void ExecJavaScriptFunction()
		{
			
			_returnValue = JavaScriptExecutionUtil.ExecJavaScriptFunction(Document,Function, _parameters.ToArray());
		}

	}// class
}// namespace
