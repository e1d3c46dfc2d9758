/*
 * Reports the screen rectangle of either a dialog window, found by its text, or a DOM element,
 * found by tag, type and index. The rectangle is returned as Left, Top, Width and Height strings
 * in one attribute dictionary of the result. LoadFieldsFromDictionary must run first so that the
 * optional "text" attribute reaches _text. Execute then branches on Tag, and the result stays
 * unsuccessful when there is no document or no matching element.
 */
using System.Drawing;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
	class GetElementPositionCommand : DOMCommand
	{
		public const string ActionName = "GetElementPosition";
		public const string LeftAttr = "Left";
		public const string TopAttr = "Top";
		public const string WidthAttr = "Width";
		public const string HeightAttr = "Height";
		/// <summary>
		/// Key of the optional attribute that holds the dialog text used to find the dialog window.
		/// </summary>
		public const string _textAttribute = "text";

		private static ILog _logger = LogManager.GetLogger(typeof(GetElementPositionCommand));
		private Point _parentWindowPostion = new Point();
		private string _text = "";

		public override string Name
		{
			get { return ActionName; }
		}

		public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
		{
			base.LoadFieldsFromDictionary(attributes);

			// Without the key, _text keeps its previous value, which starts as an empty string.
			if (attributes.ContainsKey(_textAttribute))
			{
				_text = attributes[_textAttribute].ToString();
			}
		}

		public override ResultBase Execute()
		{
			// Starts as a failure; only the two paths that fill a rectangle switch it to success.
			ResultBase result = new ResultBase();
			result.Source = this;
			result.IsSuccess = false;

			if (Document != null)
			{
				// Allows users to get a dialog's position (e.g. to click on it by themselves)
				if (Tag == DOMPathNode.NodeType.dialog.ToString())
				{
					// This check runs before the element search, so a Tag equal to the dialog node
					// type name never reaches DOMPathSearcher; the rectangle comes from the
					// dialog's window handle instead.
					WindowsDialog messageBox = WindowsDialog.GetDialogByText(_text);
					Rectangle r = Win32API.GetWindowRect(messageBox.Handle);
					Dictionary<string, string> attributes = new Dictionary<string, string>();
					attributes.Add(LeftAttr, r.Left.ToString());
					attributes.Add(TopAttr, r.Top.ToString());
					attributes.Add(WidthAttr, r.Width.ToString());
					attributes.Add(HeightAttr, r.Height.ToString());
					// Each value is the decimal string of a rectangle field, e.g. a rectangle at
					// (10, 20) of size 300 x 150 gives Left "10", Top "20", Width "300" and Height
					// "150".
					result.ElementAttributes.Add(attributes);
					result.IsSuccess = true;
					return result;
				}

				IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
				if (element == null)
				{
					return result;
				}

				try
				{
					Rectangle r = MouseUtil.GetElementRect(element);
					Dictionary<string, string> attributes = new Dictionary<string, string>();
					attributes.Add(LeftAttr, r.Left.ToString());
					attributes.Add(TopAttr, r.Top.ToString());
					attributes.Add(WidthAttr, r.Width.ToString());
					attributes.Add(HeightAttr, r.Height.ToString());
					result.ElementAttributes.Add(attributes);
					result.IsSuccess = true;
				}
				catch (System.Exception e1)
				{
					// An error while measuring is logged and leaves IsSuccess false instead of
					// propagating.
					_logger.Error("Get element position error: " + e1.ToString());
					return result;
				}
				finally
				{
					// The element is a COM object; once the search has found it, it is released on
					// both the success path and the error path.
					ComUtil.SafeReleaseComObject(element);
				}
			}
			
			return result;
		}
	}
}
