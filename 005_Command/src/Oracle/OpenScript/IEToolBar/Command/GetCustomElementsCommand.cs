/*
 * Collects custom components from the page for an identification name, choosing a script adapter
 * by the prefix "ADF", "EOne" or "JET". Execute runs the chosen collector on the window's UI
 * thread through Invoke. Each collector calls page script functions and appends to one of three
 * lists: root elements, attribute lists or custom objects. Execute then hands all three lists to
 * the result, together with the window index and identification. The identification registry is
 * cleared in a finally block after every run that had a document, and a name with none of the
 * three prefixes still yields success with empty lists.
 */
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
	/// <summary>
	/// Support custom DOM library 
	/// 	- Identification is an attribute of the command
	///		- Identifications starting with "ADF" are handled by the ADF component library
	///		- Identifications starting with "EOne" are handled by the EnterpriseOne controls
	///		- Identifications starting with "JET" are handled by the JET components
	/// </summary>
	public class GetCustomElementsCommand : CommandBase
	{
		public const string ActionName = "GetCustomElements";
		private static ILog _logger = LogManager.GetLogger(typeof(GetCustomElementsCommand));
		/// <summary>
		/// These lists are filled by the collector on the UI thread and read by Execute after
		/// Invoke returns.
		/// </summary>
		private List<IHTMLElement> _rootElements = new List<IHTMLElement>();
		private List<List<NameValuePair>> _customObjectAttributes = new List<List<NameValuePair>>();
		private List<CustomObject> _customObjects = new List<CustomObject>();
		private const string _javaScriptError = "JavaScript Runtime Error";

		private string _currentIdenName = "";
		private readonly string AttrIdentification = "Identification";

		public override string Name
		{
			get { return ActionName; }
		}

		public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
		{
			base.LoadFieldsFromDictionary(attributes);

			if (attributes.ContainsKey(AttrIdentification))
			{
				_currentIdenName = attributes[AttrIdentification].ToString();
			}
		}

		public override ResultBase Execute()
		{
			ResultBase result = new ResultBase();
			result.Source = this;
			if (Document != null)
			{
				try
				{
					// An empty or missing identification skips all work and returns a result that
					// was never marked successful.
					if (!string.IsNullOrEmpty(_currentIdenName))
					{
						ContainerControl container = IEManager.UIContainers[WindowIndex];
						if (container != null)
						{
							try
							{
								if (_currentIdenName != null)
								{
									// Other Custom Element - add support
									if (_currentIdenName.StartsWith("ADF"))
									{
										container.Invoke(new IEManager.UIJob(this.GetAllADFComponentByIdentification));
									}
									else if (_currentIdenName.StartsWith("EOne"))
									{
										container.Invoke(new IEManager.UIJob(this.GetAllEOneControlByIdentification));
									}
									// JET support
									else if (_currentIdenName.StartsWith("JET"))
									{
										container.Invoke(new IEManager.UIJob(this.GetAllJETComponentByIdentification));
									}
								}
							}
							catch (System.Exception e)
							{
								result.IsSuccess = false;
								result.Result.Add(ActionName, _javaScriptError);
								return result;
							}

							result.WindowIndex = WindowIndex;
							result.IsSuccess = true;
							result.Identification = new Identification(_currentIdenName);
							result.TreeNodes = _rootElements;
							result.CustomObjectAttributes = _customObjectAttributes;
							result.CustomObjects = _customObjects;
						}
					}
				}
				catch (System.Exception e)
				{
					_logger.Debug("Execute JavaScript Function to get All componnet failed.", e);
				}
				finally
				{
					Identifications.ClearIdentification();
				}
			}
			
			return result;
		}

		private void GetAllJETComponentByIdentification()
		{
			List<string> param = new List<string>();
			// Does nothing unless the page script reports the module loaded; the name after the
			// three-letter prefix is passed to the adapter with a function path, e.g. "JETButton"
			// passes "Button".
			if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
			{
				param.Add(_currentIdenName.Substring(3));
				param.Add("GALDELIX.OpenScript.JETExtension.Global.getAllJETComponentByName2");
				string[] args = param.ToArray();
				JsObject result = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(Document, "OATSJETAdapter_ExecuteJETJSFunction", args);
				if (result != null && result.isArray())
				{
					List<JsObject> obj = result.getArray();
					for (int i = 0; i < obj.Count; i++)
					{
						CustomObject cobj = new CustomObject();
						// Each object first records its position in the returned array as
						// componentIndex, before its own attributes are added.
						cobj.Attributes.Add(new NameValuePair("componentIndex", i));

						JsObject attrs = obj[i].getProperty("attributes");
						if (attrs.isArray())
						{
							List<JsObject> attributes = attrs.getArray();
							// The attributes array alternates names and values, so it is read two
							// entries at a time; an odd trailing entry is ignored, e.g. five
							// entries give two pairs.
							for (int j = 0; j < attributes.Count - 1; j += 2)
							{
								NameValuePair nvp = new NameValuePair(attributes[j].Value.ToString(), attributes[j + 1].Value);

								cobj.Attributes.Add(nvp);
							}
						}

						cobj.CustomObjectElement = obj[i].getProperty("element").getHTMLElement();
						cobj.CustomObjectElementWindowIndex = WindowIndex;
						_customObjects.Add(cobj);
					}
				}
			}

		}

		private void GetAllEOneControlByIdentification()
		{
			List<string> param = new List<string>();
			// No arguments are passed to the listing function, so args is an empty array.
			string[] args = param.ToArray();
			if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.enterpriseOne"))
			{
				// '1'. Get ControllableName
				// '2'. Get Controll Attributes
				object retVal = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(Document, "OATSEOneAdapter_GetAllEOneControls", args);
				if (retVal != null)
				{
					if (ArrayUtil.IsArray(retVal))
					{
						object[] nameValues = ArrayUtil.GetObjectArrayFromCOMObjectArray(retVal);
						List<NameValuePair> wrapperNV = ArrayUtil.ConvertToNameValuePair(nameValues);
						foreach (NameValuePair n in wrapperNV)
						{
							string controllableName = n.Name;
							string attrValue = n.Value.ToString();
							// Each name and value from the listing is sent back to fetch that
							// control's attributes; replies that are null or not arrays are
							// skipped.
							object attr = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(Document, "OATSEOneAdapter_GetEOneControlAttributes", new object[] { controllableName, attrValue });
							if (attr != null)
							{
								if (ArrayUtil.IsArray(attr))
								{
									object[] attrs = ArrayUtil.GetObjectArrayFromCOMObjectArray(attr);
									List<NameValuePair> wrapperAttr = ArrayUtil.ConvertToNameValuePair(attrs);
									_customObjectAttributes.Add(wrapperAttr);
								}
							}
						}
					}
				}
			}
		}

		private void GetAllADFComponentByIdentification()
		{
			List<string> param = new List<string>();
			// Maps the identification to a component type name, e.g. "ADFDVTGraph" takes viewName
			// "Graph" and appends "graph.Graph" to the DVT prefix string, while other names have
			// every "ADF" replaced by the Rich prefix string.
			if (_currentIdenName.Equals("ADFRichTextEditor"))
			{
				param.Add("oracle.adf.RichTextEditor");
			}
			else if (_currentIdenName.Equals("ADFPage"))
			{
				param.Add("oracle.adf.RichDocument");
			}
			else if (_currentIdenName.IndexOf("ADFDVT") >= 0)
			{
				string viewName = _currentIdenName.Substring(_currentIdenName.IndexOf("ADFDVT") + "ADFDVT".Length);
				param.Add("oracle.dss.adf." + viewName.ToLower() + "." + viewName);
			}
			else
			{
				param.Add(_currentIdenName.Replace("ADF", "oracle.adf.Rich"));
			}
			
			string[] args = param.ToArray();
			if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.adf"))
			{
				object retVal = JavaScriptExecutionUtil.ExecJavaScriptFunctionForObject(Document, "GetAllADFComponentByName", args);
				if (retVal != null)
				{
					// The script may return either an array of elements or a single element; both
					// forms are appended to _rootElements.
					if (ArrayUtil.IsArray(retVal))
					{
						object[] components = ArrayUtil.GetObjectArrayFromCOMObjectArray(retVal);
						foreach (object component in components)
						{
							_logger.Debug("component:" + (component as IHTMLElement).tagName);
							_rootElements.Add(component as IHTMLElement);
						}
					}
					else
					{
						_logger.Debug("components:" + (retVal as IHTMLElement).tagName);
						_rootElements.Add(retVal as IHTMLElement);
					}
				}
			}
		}
	}
}
