/*
 * Recognizes particular widgets of a web application's generated page by class names on an element
 * and class names or an "ot" attribute on its parent, and maps a clicked element to the element to
 * record instead. The Is checks test the element and then its parent, releasing the parent COM
 * reference in finally on every path. GetContainerElement tries those checks in a fixed order and
 * returns the parent, or the grandparent for menu bar items. GetSiebToolBarItem walks downward
 * instead, from a list item or span to the toolbar image. GetGroupTitle reads a value back from a
 * page script during playback.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Text.RegularExpressions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Extensions
{
    public class SiebelOpenUIExtension
    {
        public static string GALDELIX_OPENUI_SYNCED="GALDELIX_OPENUI_SYNCED";
        /// <summary>
        /// Matches the marker attribute as it appears in serialized HTML: a leading space, the
        /// name, "=" and a double-quoted value of letters, digits or underscores only.
        /// </summary>
        public static Regex OpenScriptAttrsRegOpenUISynced = new Regex(" " + GALDELIX_OPENUI_SYNCED + @"=""[0-9a-zA-Z_]+""", RegexOptions.Compiled);
		#region Check methods

		/// <summary>
		/// True for an element with class ui-tabs-anchor whose parent has ot="SiebScreen"; unlike
		/// the next two checks, the tag name is not tested.
		/// </summary>
		public static bool IsSiebScreen(IHTMLElement element)
		{
			IHTMLElement elParent=null;
			try
			{
				if (HTMLUtil.ContainsClassName(element, "ui-tabs-anchor"))
				{
					elParent = element.parentElement;
					if (HTMLUtil.AttributeValueIs(elParent, "ot", "SiebScreen"))
					{
						return true;
					}
				}

			}
			finally
			{
				// Runs on every path, including the early return of true; elParent is still null
				// here when the class test failed.
				ComUtil.SafeReleaseComObject(elParent);
			}
			return false;
		}

		public static bool IsSiebViewLink(IHTMLElement element)
		{
			IHTMLElement elParent = null;
			try
			{
				if ("a".Equals(element.tagName, StringComparison.OrdinalIgnoreCase) 
					&& HTMLUtil.ContainsClassName(element, "ui-tabs-anchor"))
				{
					elParent = element.parentElement;
					if (HTMLUtil.AttributeValueIs(elParent, "ot", "SiebViewLink"))
					{
						return true;
					}
				}

			}
			finally
			{
				ComUtil.SafeReleaseComObject(elParent);
			}
			return false;
		}

		public static bool IsSiebVisListItem(IHTMLElement element)
		{
			IHTMLElement elParent = null;
			try
			{
				if ("a".Equals(element.tagName, StringComparison.OrdinalIgnoreCase) 
						&& HTMLUtil.ContainsClassName(element, "ui-tabs-anchor"))
				{
					elParent = element.parentElement;
					if (HTMLUtil.AttributeValueIs(elParent, "ot", "SiebVisListItem"))
					{
						return true;
					}
				}

			}
			finally
			{
				ComUtil.SafeReleaseComObject(elParent);
			}
			return false;
		}

		/// <summary>
		/// True for a ui-button-text element inside a ui-menubar-link parent; GetContainerElement
		/// then returns the grandparent for it.
		/// </summary>
		public static bool IsMenuBarItem(IHTMLElement element)
		{
			IHTMLElement elParent = null;
			try
			{
				if (HTMLUtil.ContainsClassName(element, "ui-button-text"))
				{
					elParent = element.parentElement;
					if (HTMLUtil.ContainsClassName(elParent, "ui-menubar-link"))
					{
						return true;
					}
				}
			}
			finally
			{
				ComUtil.SafeReleaseComObject(elParent);
			}
			return false;
		}

		#endregion Check methods

		#region querying methods

		public static IHTMLElement GetContainerElement(IHTMLElement element)
		{
			// Each check releases the parent it fetched, so every parent returned below is a fresh
			// reference obtained after the check, and the caller owns it.
			if (IsSiebScreen(element))
			{
				return element.parentElement;
			}
			else if (IsSiebViewLink(element))
			{
				return element.parentElement;
			}
			else if (IsSiebVisListItem(element))
			{
				//This is what openui said need to be recorded. No example is found to verify the result yet.
				return element.parentElement;
			}
			else if (IsMenuBarItem(element))
			{
				// The intermediate parent is released, and only the grandparent is handed back to
				// the caller.
				IHTMLElement el = element.parentElement;
				IHTMLElement elRet = el.parentElement;
				ComUtil.SafeReleaseComObject(el);

				return elRet;
			}
			else
				return null;
		}

		public static IHTMLElement GetControlElement(IHTMLElement element)
		{
			return GetSiebToolBarItem(element);
		}

		/// <summary>
		/// Get the actual toolbar item the user clicked. 
		/// input can be li.flat.siebui-toolbar-enable or span.ToolbarButtonOn
		/// </summary>
		public static IHTMLElement GetSiebToolBarItem(IHTMLElement element)
		{
			// Each level must be the first child of the one above: li.siebui-toolbar-enable, then
			// span.ToolbarButtonOn, then an img with ot="SiebToolBarItem". Any mismatch falls
			// through to null.
			IHTMLElement elementChild = null;
			IHTMLElement elementItem = null;
			if (HTMLUtil.IsTagName(element, "li") 
				&& HTMLUtil.ContainsClassName(element, "siebui-toolbar-enable"))
			{
				elementChild = HTMLUtil.GetChildElement(element,0);
				if (elementChild != null 
					&& HTMLUtil.IsTagName(elementChild, "span")
					&& HTMLUtil.ContainsClassName(elementChild, "ToolbarButtonOn"))
				{
					elementItem = HTMLUtil.GetChildElement(elementChild, 0);
					if (elementItem != null
						&& (HTMLUtil.IsTagName(elementItem, "img")
						&& HTMLUtil.AttributeValueIs(elementItem, "ot", "SiebToolBarItem")))
					{
						return elementItem;
					}
				}
			}
			//fall back to span in case the given elemen is inside span
			else if (HTMLUtil.IsTagName(element, "span")
				&& HTMLUtil.ContainsClassName(element, "ToolbarButtonOn"))
			{
				// Same check, starting one level down when the span itself was passed in.
				elementItem = HTMLUtil.GetChildElement(element, 0);
				if (elementItem != null
					&& (HTMLUtil.IsTagName(elementItem, "img")
					&& HTMLUtil.AttributeValueIs(elementItem, "ot", "SiebToolBarItem")))
				{
					return elementItem;
				}
			}
			return null;
		}
		#endregion querying methods

		#region play back

		public static string GetGroupTitle(IHTMLDocument2 doc)
		{
			// the title will be e.g. Opportunities:Negotiations
			// Opportunities is the screen name, Negotiations is the view name
			JsObject res = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(doc, "GALDELIX_OpenUIGetProperties", null);
			List<JsObject> groupList = (List<JsObject>)res.Value;
			return groupList[1].Value.ToString();
		}
		#endregion play back
	
		
	}
}
