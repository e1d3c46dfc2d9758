/*
 * Builds descriptions of MSHTML elements for a DOM path. A path is a singly linked chain of
 * DOMPathNode objects joined through Next, and each node carries a NodeType, an optional custom
 * type string, an attribute dictionary and a list of per-cell dictionaries. Most of the code is
 * static helpers. GetRelevantAttributes assembles a case-insensitive attribute dictionary from the
 * tag, values specific to the element's kind, the attributes declared in the DOM and a per-tag
 * list of names. Each listed name is read through GetAttribute, which sends it to the inline
 * style, the attribute collection, a typed property or plain getAttribute. Other helpers flatten
 * tables into row, column and value dictionaries, and strip injected marker attributes from HTML.
 * The lookup lists and the tag map are static and are built lazily on first use, then shared by
 * every caller.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System;
using System.Runtime.InteropServices;
using mshtml;
using log4net;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DomPath
{
    /// <summary>
    /// Class DOMPathNode.cs
    /// </summary>
    public class DOMPathNode
    {
        /// <summary>
        /// Kind of step a DOMPathNode stands for in the chain. The node's attribute dictionary is
        /// interpreted according to this kind.
        /// </summary>
        public enum NodeType
        {
            window,
            unknown,
            element,
            document,
            frame,
            dialog,
            // an MSAA object under an ActiveX element or a dialog; its CustomType ("acc" + role) is written as the type
            CustomizedMSAA
        }

        private static ILog _logger = LogManager.GetLogger(typeof(DOMPathNode));

        /// <summary>
        /// Identifying attributes of this node, keyed by attribute name. Dictionaries built by
        /// GetRelevantAttributes use a case-insensitive comparer, but a dictionary assigned through
        /// the setter keeps whatever comparer it was created with.
        /// </summary>
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        /// <summary>
        /// Has the same shape that AppendCells and AppendCustomTableCells return: one dictionary
        /// per cell, keyed by the column, row and value constants below.
        /// </summary>
        private List<Dictionary<string, string>> _elementAttributes = new List<Dictionary<string, string>>();
        public Dictionary<string, string> Attributes
        {
            get
            {
                return this._attributes;
            }
            set
            {
                this._attributes = value;
            }
        }

        /// <summary>
        /// Link to the following step of the path; null marks the last node, which is what
        /// getLastNode looks for.
        /// </summary>
        private DOMPathNode _next;
        public DOMPathNode Next
        {
            get
            {
                return this._next;
            }
            set
            {
                this._next = value;
            }
        }

        private NodeType _type;
        public NodeType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        private string _customType;
        public string CustomType
        {
            get
            {
                return this._customType;
            }
            set
            {
                this._customType = value;
            }
        }

        public List<Dictionary<string, string>> ElementAttributes
        {
            get
            {
                return this._elementAttributes;
            }
            set
            {
                this._elementAttributes = value;
            }
        }

        /// <summary>
        /// Key names used in the attribute dictionaries built below. GetAttribute compares most of
        /// them case-insensitively, so a caller passing "ID" or "Title" reaches the same branch as
        /// "id" or "title".
        /// </summary>
        public const string TagAttribute = "tag";
        public const string IDAttribute = "id";
        public const string TitleAttribute = "title";
        public const string IndexAttribute = "index";
        public const string NameAttribute = "name";
        public const string TextAttribute = "text";
        public const string SrcAttribute = "src";
        public const string TypeAttribute = "type";
        public const string ValueAttribute = "value";
        /// <summary>
        /// Keys of every cell dictionary built by the table helpers. Both hold zero-based numbers
        /// written as strings, so the top-left cell is column "0", row "0".
        /// </summary>
        public const string ColomnAttribute = "column";
        public const string RowAttribute = "row";
        public const string ClassNameAttribute = "className";
        public const string ForAttribute = "for";

        public const string URLAttribute = "url";
        public const string StyleAttribute = "style";
        public const string HTMLAttribute = "html";

        /// <summary>
        /// These three names are part of the fallback ATTRIBUTES list and of most per-tag lists in
        /// TryGetAttributes, together with "_adftrueval", so they are read for nearly every tag.
        /// </summary>
        public const string UNAttribute = "un";
        public const string RNAttribute = "rn";
        public const string OTAttribute = "ot";

        public const string WinClassAttribute = "winClass";
        public const string HandleAttribute = "handle";
        public const string ActionAttribute = "action";

        //Option		
        public const string OptionIndexAttribute = "optionIndex";
        public const string OptionValueAttribute = "optionValue";
        public const string OptionTextAttribute = "optionText";
        public const string OptionSelectedAttribute = "optionSelected";

        /// <summary>
        /// Key under which GetRelevantAttributes stores the text of a table's first cell, as
        /// computed by GetFirstCell.
        /// </summary>
        public const string TableFirstCellAttribute = "firstTableCell";

		//multiple select
		public const string AllItems = "allItems";
		/// <summary>
		/// Selection keys for select elements. GetRelevantAttributes writes them only when
		/// selectedIndex is at least 0; for a single select it writes the selected text alone,
		/// never values or indices.
		/// </summary>
		public const string SelectedText = "selectedText";
		public const string SelectedIndices = "selectedIndices";
		public const string SelectedValues = "selectedValues";
		public const string SelectedItemsCount = "selectedItemsCount";
		
		//attributes for inner text and inner  html
		public const string InnerTextAttribute = "innerText";
		public const string InnerHtmlAttribute = "innerHTML";

		/// <summary>
		/// GetRelevantAttributes stores this key only for button elements, while GetAttribute
		/// returns it for any element whose name matches.
		/// </summary>
		public const string OuterHtmlAttribute = "outerHTML";

        //element
        public const string FormTag = "form";
        /// <summary>
        /// FormTag, InputTag, FrameTag and ButtonTag are also used as keys in ATTRIBUTES_MAP, so
        /// they must stay lowercase to match the lowercased tag lookup.
        /// </summary>
        public const string InputTag = "input";
        public const string FrameTag = "frame";
        public const string ButtonTag = "button";

        //input
        public const string CheckboxType = "checkbox";
        public const string PasswordType = "password";
        public const string SubmitType = "submit";
        public const string ImageType = "image";
        public const string TextType = "text";
        public const string FileType = "file";
        public const string EmailType = "email";
        public const string NumberType = "number";
        public const string SearchType = "search";
        public const string TelType = "tel";
        public const string UrlType = "url";

        //index of IHTMLDocument2[]
        public const string WindowIndex = "WindowIndex";
        public const string DocumentIndex = "DocumentIndex";
        /// <summary>
        /// Fallback name list, used when TryGetAttributes has no entry for the element's tag. It
        /// includes the event handler names, which GetAttribute reads from the attribute collection
        /// when custom attributes are requested.
        /// </summary>
        private static string[] ATTRIBUTES = { "abbr", "accept-charset", "accept", "accesskey", "action", "align", "alink", "alt", "applicationname",
                                               "archive", "autoFlush", "axis", "background", "behavior", "bgcolor","bgproperties",
                                               "border", "bordercolor", "bordercolordark", "bordercolorlight", "borderstyle", "buffer",
                                               "caption", "cellpadding", "cellspacing", "char", "charoff", "charset","checked","cite",
                                               "class", "classid", "clear","code", "codebase", "codetype", "color", "cols","colspan",
                                               "compact", "content", "contentType", "coords", "data","datetime", "declare", "defer",
                                               "dir", "direction", "disabled","dynsrc", "encoding","enctype","errorPage","extends","face",
                                               "file","flush","for","frame","frameborder","framespacing","gutter","headers","height","href",
                                               "hreflang","hspace","http-equiv","icon","id","import","info","isErrorPage","ismap","isThreadSafe",
                                               "label","language","leftmargin","link","longdesc","loop","lowsrc","marginheight","marginwidth",
                                               "maximizebutton","maxlength","media","method","methods","minimizebutton","multiple","name",
                                               "nohref","noresize","noshade","nowrap","object","onabort","onblur","onchange","onclick",
                                               "ondblclick","onfocus","onkeydown","onkeypress","onkeyup","onload","onmousedown","onmousemove",
                                               "onmouseout","onmouseover","onmouseup","onreset","onselect","onsubmit","onunload","page",
                                               "param","profile","prompt","property","readonly","rel","rev","rows","rowspan","rules","runat",
                                               "scheme","scope","scrollamount","scrolldelay","scrolling","selected","session","shape","showintaskbar",
                                               "singleinstance","size","span","src","standby","start","summary","sysmenu","tabindex","target",
                                               "text","title","topmargin","type","urn","usemap","valign","value","valuetype","version","vlink",
                                               "vrml","vspace","width","windowstate","wrap","xmlns:jsp", RNAttribute, UNAttribute, OTAttribute, "_adftrueval"
                                            };


        /// <summary>
        /// Event handler names. When isCustomAttrRequired is true, GetAttribute reads these from
        /// the element's DOM attribute collection; otherwise they fall through to plain
        /// getAttribute.
        /// </summary>
        private static  string[] EventAttrs = { "onabort", "onblur", "onchange", "onclick", "ondblclick", "onfocus", "onkeydown", "onkeypress", "onkeyup", "onload",
                                                   "onmousedown", "onmousemove", "onmouseout", "onmouseover", "onmouseup", "onreset", "onselect", "onsubmit", "onunload" 
                                            };

        /// <summary>
        /// Inline style property names. GetAttribute tries element.style first for any name listed
        /// here, and GetStyleAttrs reports every non-empty one. Names such as "width", "height",
        /// "color" and "border" also appear in attribute lists, so their lookups check the style
        /// before the element.
        /// </summary>
        private static string[] StyleAttrs = { "background", "backgroundAttachment", "backgroundColor", "backgroundImage", "backgroundPosition",
                                                  "backgroundPositionX", "backgroundPositionY", "backgroundRepeat", "border", "borderBottom", "borderBottomColor",
                                                  "borderBottomStyle", "borderBottomWidth", "borderColor", "borderLeft", "borderLeftColor", "borderLeftStyle",
                                                  "borderLeftWidth", "borderRight", "borderRightColor", "borderRightStyle", "borderRightWidth", "borderStyle",
                                                  "borderTop", "borderTopColor", "borderTopStyle", "borderTopWidth", "borderWidth", "clear", "clip", "color", 
                                                  "cssText", "cursor", "display", "filter", "font", "fontFamily", "fontSize", "fontStyle", "fontVariant",
                                                  "fontWeight", "height", "left", "letterSpacing" ,"lineHeight", "listStyle", "listStyleImage",
                                                  "listStylePosition", "listStyleType", "margin", "marginBottom", "marginLeft", "marginRight", "marginTop",
                                                  "overflow", "padding", "paddingBottom", "paddingLeft", "paddingRight", "paddingTop", "pageBreakAfter",
                                                  "pageBreakBefore", "pixelHeight", "pixelLeft", "pixelTop", "pixelWidth", "posHeight", "position",
                                                  "posLeft", "posTop", "posWidth", "styleFloat", "textAlign", "textDecoration", "textDecorationBlink",
                                                  "textDecorationLineThrough", "textDecorationNone", "textDecorationOverline", "textDecorationUnderline",
                                                  "textIndent", "textTransform", "top", "verticalAlign", "visibility", "whiteSpace", "width", "wordSpacing",
                                                  "zIndex", "accelerator", "behavior", "borderCollapse", "bottom", "direction", "imeMode", "layoutGrid",
                                                  "layoutGridChar", "layoutGridLine", "layoutGridMode","layoutGridType", "lineBreak", "overflowX",
                                                  "overflowX", "pixelBottom", "pixelRight", "posBottom", "position", "posRight", "right", "rubyAlign",
                                                  "rubyOverhang", "rubyPosition", "tableLayout", "textAutospace", "textJustify", "unicodeBidi", "wordBreak",
                                                  "layoutFlow", "scrollbar3dLightColor", "scrollbarArrowColor", "scrollbarBaseColor", "scrollbarDarkShadowColor",
                                                  "scrollbarFaceColor", "scrollbarHighlightColor", "scrollbarShadowColor","scrollbarTrackColor", "textAlignLast",
                                                  "textKashidaSpace", "textUnderlinePosition", "wordWrap", "writingMode", "zoom", "minHeight", "textOverflow"
                                            };

        /// <summary>
        /// Both lists start as null and are built from the arrays on the first GetAttribute call
        /// with a usable element and name. After that they are reused for every later call.
        /// </summary>
        private static List<String> _styleAttrsList = null;
        private static List<String> _eventAttrsList = null;

        public DOMPathNode()
        {

        }

        /// <summary>
        /// Walks Next links until a node has none and returns that node. A single node with no Next
        /// returns itself; for a chain A→B→C it returns C.
        /// </summary>
        public DOMPathNode getLastNode()
        {
            DOMPathNode node = this;
            while (node.Next != null)
            {
                node = node.Next;
            }
            return node;
        }


        /// <summary>
        /// Takes the default path: no required-name list and custom DOM attributes included.
        /// </summary>
        public static Dictionary<String, String> GetRelevantAttributes(mshtml.IHTMLElement element)
        {
            return GetRelevantAttributes(element, null, true);
        }

        /// <summary>
        /// Returns null for a null element. A non-empty requiredAttrs restricts the lookup to
        /// exactly those names and skips all kind-specific values and the DOM attribute
        /// enumeration. Otherwise the result collects the id, title, kind-specific values,
        /// className, declared attributes (only when isCustomAttrRequired is true) and then the
        /// per-tag or fallback list. In both modes the name list is finally read through
        /// GetAttribute.
        /// </summary>
        public static Dictionary<String, String> GetRelevantAttributes(mshtml.IHTMLElement element, List<PathAttribute> requiredAttrs, bool isCustomAttrRequired)
        {
            if (element == null)
            {
                return null;
            }
            // Keys ignore case, so "ID", "Id" and "id" are one entry. This lets the ContainsKey
            // checks below see values that were added under a different casing.
            Dictionary<String, String> attributes = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            String tag = element.tagName;
			String[] attrs = null;
			// Added in both modes, so even a required-names result always contains the tag.
			attributes.Add(TagAttribute, tag);
            // Only the names are copied from the PathAttribute objects. They become the list read
            // by the loop near the end, and the whole else branch is skipped.
            if (requiredAttrs != null && requiredAttrs.Count > 0)
            {
                attrs = new String[requiredAttrs.Count];
                for (int i = 0; i < requiredAttrs.Count; i++)
                {
                    attrs[i] = requiredAttrs[i].Name;
                }

            }
            else
            {
                // id and title are stored even when they are null. A later non-empty value for the
                // same key replaces them.
                attributes.Add(IDAttribute, element.id);
                attributes.Add(TitleAttribute, element.title);
                // For these container-like element kinds, the visible text is stored twice, under
                // both innerText and text. Both keys therefore always hold the same value here.
                if (element is IHTMLDivElement || element is IHTMLLabelElement || element is IHTMLTableCell || element is IHTMLLinkElement
                        || element is IHTMLAnchorElement || element is IHTMLSpanElement || element is IHTMLLIElement || element is IHTMLUListElement
                        || element is IHTMLButtonElement || element is IHTMLFontElement || element is IHTMLPhraseElement || element is IHTMLDDElement
                        || element is IHTMLDTElement || element is IHTMLHeaderElement || element is IHTMLTableCaption)
                {
                    String innerText = element.innerText;
                    // When this workaround flag is on, the text is re-read through
                    // DOMPathSearcher.TryGetInnerText, and that value replaces the innerText
                    // property read just above.
                    if (GlobalSettings.BugWorkaround("BUG19561738"))
                    {
                        _logger.Debug("BUG19561738  2entered");
                        innerText = DOMPathSearcher.TryGetInnerText(element);
                    }
                    // Turns null into an empty string, so both text keys are present even for
                    // elements with no text.
                    if (innerText == null)
                        innerText = "";
                    attributes.Add(InnerTextAttribute, innerText);
                    attributes.Add(TextAttribute, innerText);
                }
                else if (element is IHTMLOptionElement)
                {
                    // Option entries get their index, selected state (the bool as text), label
                    // text and value from the typed option interface rather than from attributes.
                    IHTMLOptionElement optionElement = element as IHTMLOptionElement;
                    attributes.Add(OptionIndexAttribute, optionElement.index.ToString());
                    attributes.Add(OptionSelectedAttribute, optionElement.selected.ToString());
                    attributes.Add(OptionTextAttribute, optionElement.text);
                    attributes.Add(OptionValueAttribute, optionElement.value);
                }
                else if (element is IHTMLSelectElement)
                {
                    IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                    // A multiple select gets the full item list and the selected count. The text,
                    // values and indices of the selection are added only when something is
                    // selected.
                    if (selectElement.multiple == true)
                    {
                        attributes.Add(AllItems, HTMLUtil.GetSelectElementAllItems(selectElement));
                        attributes.Add(SelectedItemsCount, HTMLUtil.GetSelectElementSelectedItemsCount(selectElement).ToString());
                        // selectedIndex is -1 when nothing is selected. In that case the selection
                        // keys are left out rather than stored empty.
                        if (selectElement.selectedIndex >= 0)
                        {
                            attributes.Add(SelectedText, HTMLUtil.GetSelectElementSelectedText(selectElement));
                            attributes.Add(SelectedValues, HTMLUtil.GetSelectElementSelectedValues(selectElement));
                            attributes.Add(SelectedIndices, HTMLUtil.GetSelectElementSelectedIndices(selectElement));
                        }
                    }
                    else
                    {
                        // A single select gets the item list and, when there is a selection, only
                        // its text.
                        attributes.Add(AllItems, HTMLUtil.GetSelectElementAllItems(selectElement));
                        if (selectElement.selectedIndex >= 0)
                        {
                            attributes.Add(SelectedText, HTMLUtil.GetSelectElementSelectedText(selectElement));
                        }
                    }


                }




                // Buttons also carry their full outer HTML. This is the only element kind that
                // gets this key here.
                if (element is IHTMLButtonElement)
                {
                    attributes.Add(OuterHtmlAttribute, element.outerHTML);
                }

                // Stored only when not null, which keeps a missing class out of the dictionary.
                if (element.className != null)
                {
                    attributes.Add(ClassNameAttribute, element.className);
                }
                // Looks up the tag's own name list. Tags with no entry fall back to the full
                // ATTRIBUTES list, and that fallback is logged at debug level.
                if (!TryGetAttributes(tag, out attrs))
                {
                    _logger.Debug(String.Format("Attributes definition of tag {0} not found. ", tag));
                    attrs = ATTRIBUTES;
                }
                // Enumerates every attribute object on the DOM node. The try/finally makes sure
                // the collection COM object is released even when enumeration throws.
                if (isCustomAttrRequired)
                {
                    IHTMLDOMNode node = element as IHTMLDOMNode;
                    IHTMLAttributeCollection iHTMLAttributeCollection = node.attributes as IHTMLAttributeCollection;
                    try
                    {
                        if (iHTMLAttributeCollection != null)
                        {
                            foreach (IHTMLDOMAttribute2 attribute in iHTMLAttributeCollection)
                            {
                                // Only attributes actually set on the element are kept. A value
                                // equal to the literal string "null" is dropped, so the result
                                // never holds that text from this step.
                                if (((IHTMLDOMAttribute)attribute).specified && !"null".Equals(attribute.value))
                                {
                                    String name = attribute.name;
                                    // Marker attributes injected by this tool are skipped. The
                                    // attribute is released here because continue bypasses the
                                    // release at the end of the loop body.
                                    if (IsOpenScriptAttribute(attribute.name))
                                    {
                                        ComUtil.SafeReleaseComObject(attribute);
                                        continue;
                                    }
                                    //DO NOT respond its class.extend or class.style value(s).
                                    if (String.Compare(name, "class", true) == 0)
                                    {
                                        // Any casing of "class" is stored under the className key.
                                        // Because keys ignore case, a className already added from
                                        // element.className blocks the enumerated one.
                                        name = ClassNameAttribute;
                                    }
                                    // In this step the first value wins, so the id, title, text
                                    // and option values stored above are not overwritten by
                                    // declared attributes.
                                    if (!attributes.ContainsKey(name))
                                    {
                                        attributes.Add(name, attribute.value);
                                    }
                                }
                                // Releases each enumerated attribute COM object once its value has
                                // been copied.
                                ComUtil.SafeReleaseComObject(attribute);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        _logger.Error("error happened when retrieving all attributes of element: " + element, e);
                    }
                    finally
                    {
                        ComUtil.SafeReleaseComObject(iHTMLAttributeCollection);
                    }

                }

            }

            // Reads every listed name through GetAttribute. Unlike the enumeration above, a
            // non-empty value here replaces whatever an earlier step stored under the same key.
            for (int i = 0; i < attrs.Length; i++)
            {
                String attrName = attrs[i];

                String attrValue = null;
                try
                {
                    // A failure on one name is logged and leaves attrValue null, so that name is
                    // skipped and the remaining names are still read.
                    attrValue = GetAttribute(element, attrName, isCustomAttrRequired);
                }
                catch (Exception e)
                {
                    _logger.Error("error happened when retrieving all attributes of element: " + element, e);
                }
                // Null or empty results never overwrite. For example, an enumerated value "x"
                // followed by a GetAttribute result "" leaves "x", while a result "y" replaces it
                // with "y".
                if (!String.IsNullOrEmpty(attrValue))
                {
                    // Remove then Add replaces the value in place of an existing entry, whose key
                    // may have been added under a different casing.
                    if (attributes.ContainsKey(attrName))
                    {
                        attributes.Remove(attrName);
                        attributes.Add(attrName, attrValue);
                    }
                    else
                    {
                        attributes.Add(attrName, attrValue);
                    }
                }
            }

            // Tables additionally record the text of their first cell, which is null when the
            // table has no rows or cells.
            if (element is IHTMLTable)
            {
                attributes.Add(TableFirstCellAttribute, GetFirstCell(element as IHTMLTable));
            }
            return attributes;
        }

        /// <summary>
        /// Same as the main overload with custom DOM attributes enabled.
        /// </summary>
        public static Dictionary<String, String> GetRelevantAttributes(mshtml.IHTMLElement element, List<PathAttribute> requiredAttrs)
        {
            return GetRelevantAttributes(element, requiredAttrs, true);
        }

        /// <summary>
        /// Flattens a DOM table into one dictionary per cell, in row order and then column order. A
        /// table with 2 rows of 3 cells gives 6 dictionaries, rows "0".."1" and columns "0".."2". A
        /// null table returns null.
        /// </summary>
        public static List<Dictionary<String, String>> AppendCells(IHTMLTable table)
        {
            List<Dictionary<String, String>> rt = new List<Dictionary<String, String>>();
            try
            {
                int row = 0;
                // This null check sits inside the try, so for a null table the method returns null
                // instead of the empty list.
                if (table == null) return null;
                // Rows are counted by hand because foreach over the rows collection gives no
                // index. The counter increases once per row, whatever number of cells it has.
                foreach (object rowObj in table.rows)
                {
                    IHTMLTableRow tablerow = (IHTMLTableRow)rowObj;
                    for (int column = 0; column < tablerow.cells.length; column++)
                    {
                        Dictionary<String, String> cell = new Dictionary<String, String>();
                        // Cells are fetched by zero-based position within the row, so a cell
                        // spanning several columns still uses one position.
                        IHTMLElement cellValue = (IHTMLElement)tablerow.cells.item(column, 0);
                        String text = DOMPathSearcher.GetTableText(cellValue);

                        cell.Add(ColomnAttribute, column.ToString());
                        cell.Add(RowAttribute, row.ToString());

                        // A cell whose text comes back null gets only column and row keys, with no
                        // value key.
                        if (text != null)
                        {
                            cell.Add(ValueAttribute, text);
                        }
                        rt.Add(cell);
                    }
                    row++;
                }
            }
            catch (Exception e)
            {
                // An exception stops the walk. The cells collected before it are still returned,
                // so the list may be partial.
                _logger.Error("Append table test failed.", e);
            }
            return rt;
        }


        /// <summary>
        /// Returns the text of the first cell in the first row, or null when the table is null, has
        /// no rows or its first row has no cells.
        /// </summary>
        public static String GetFirstCell(IHTMLTable table)
        {
            String rt = null;
            try
            {
                if (table == null) return null;
                // The rows collection, the cells collection and the first cell are each released
                // after use.
                IHTMLElementCollection rows = table.rows as IHTMLElementCollection;
                if (rows.length > 0)
                {
                    IHTMLTableRow tableRow = rows.item(0, 0) as IHTMLTableRow;
                    if (tableRow != null)
                    {
                        IHTMLElementCollection cells = tableRow.cells as IHTMLElementCollection;

                        if (cells.length > 0)
                        {
                            IHTMLElement cellValue = (IHTMLElement)cells.item(0, 0);
                            rt = DOMPathSearcher.GetTableText(cellValue);
                            // The cell is released only after its text has been copied into rt.
                            ComUtil.SafeReleaseComObject(cellValue);
                        }
                        ComUtil.SafeReleaseComObject(cells);
                    }
                }
                ComUtil.SafeReleaseComObject(rows);
            }
            catch (Exception e)
            {
                // On failure the exception is logged and rt is returned, which is null unless the
                // cell text had already been read.
                _logger.Error("Append table test failed.", e);
            }
            return rt;
        }

        /// <summary>
        /// Builds cell dictionaries for a table rendered by page script, by calling JavaScript
        /// functions in the element's document with the element's id. A null element returns null;
        /// any failure returns whatever was collected so far.
        /// </summary>
        public static List<Dictionary<String, String>> AppendCustomTableCells(IHTMLElement src)
        {
            if (src == null) return null;
            List<Dictionary<String, String>> rt = new List<Dictionary<String, String>>();
            try
            {
                String srcID = src.id;
                // The first call returns the row count as text, and the second returns the column
                // headers as one pipe-separated string.
                String oRows = JavaScriptExecutionUtil.ExecJavaScriptFunction(src.document as IHTMLDocument2, "GetCustomTableFetchSize", new object[] { srcID });
                String headerColumns = JavaScriptExecutionUtil.ExecJavaScriptFunction(src.document as IHTMLDocument2, "GetCustomTableColumnHeaderAttribute", new object[] { srcID });

                _logger.Debug("oRows:" + oRows);

                // Int16.Parse throws on non-numeric text or on values above 32767. The catch below
                // then logs the error and returns an empty list.
                int oRowsCount = System.Int16.Parse(oRows);
                // The column count is the number of pipe-separated pieces. "Name|Age|City" gives
                // 3, and an empty string still gives 1.
                int columnLength = headerColumns.Split('|').Length;

                // counting header row..
                for (int row = 1; row <= oRowsCount; row++)
                {
                    for (int column = 0; column < columnLength; column++)
                    {
                        // Each cell costs one script call. With 3 rows and 2 columns that is 6
                        // calls, passing rows "1".."3" and columns "0".."1" as strings.
                        String cellValue = JavaScriptExecutionUtil.ExecJavaScriptFunction(src.document as IHTMLDocument2, "GetCustomTableCellValue", new object[] { srcID, row.ToString(), column.ToString() });

                        Dictionary<String, String> cell = new Dictionary<String, String>();
                        cell.Add(ColomnAttribute, column.ToString());

                        // Script rows start at 1 because of the header row, so the stored row is
                        // shifted down by one to match the zero-based rows of AppendCells: script
                        // row 1 is stored as "0".
                        cell.Add(RowAttribute, (row - 1).ToString());

                        if (cellValue != null)
                        {
							
							cell.Add(ValueAttribute, cellValue);
                        }
                        rt.Add(cell);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the failure and returns the list as it stands. Cells gathered before the
                // failing call are kept.
                _logger.Error("Append table test failed.", e);
            }
            return rt;
        }


        /// <summary>
        /// Same as GetRelevantAttributes with no required names, but declared DOM attributes are
        /// not enumerated. Event names in the fallback list are then read through plain
        /// getAttribute.
        /// </summary>
        public static Dictionary<String, String> GetCustomElementAttributes(IHTMLElement element)
        {
            return GetRelevantAttributes(element, null, false);
        }

        /// <summary>
        /// Returns the same dictionary as the overload above. When a script module named for JET is
        /// loaded and IdentificationName begins with "JET", it also adds the element's index.
        /// </summary>
        public static Dictionary<String, String> GetCustomElementAttributes(IHTMLElement element, String IdentificationName)
        {
            Dictionary<String, String> attributes = GetRelevantAttributes(element, null, false);
            // The whole index step depends on this module being registered in GlobalJS; otherwise
            // the plain dictionary is returned.
            if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
            {
                if (!String.IsNullOrEmpty(IdentificationName))
                {
                    // StartsWith here is case-sensitive, so "jet..." does not trigger the index.
                    if (IdentificationName.StartsWith("JET"))
                    {
                        // Asks DOMPathSearcher for the index of this single element and reads the
                        // entry back by the same element reference.
                        Dictionary<IHTMLElement, int> elementsIndex = DOMPathSearcher.GetElementsIndex(new List<IHTMLElement>() { element });
                        // attributes is null only when the element was null, and the check keeps
                        // Add from running on a null dictionary.
                        if (attributes != null)
                        {
                            attributes.Add(IndexAttribute, elementsIndex[element].ToString());
                        }
                    }

                }
            }
            return attributes;
        }

        /// <summary>
        /// Default form: event handler names are read from the attribute collection.
        /// </summary>
        public static String GetAttribute(mshtml.IHTMLElement element, String attrName)
        {
            return GetAttribute(element, attrName, true);
        }

        /// <summary>
        /// Returns an attribute value as a string, or null when the element is null, the name is
        /// empty, no value exists or any step throws. The name decides the source: a style name, an
        /// event name (when isCustomAttrRequired is true), a special name with its own typed
        /// property, or else plain getAttribute.
        /// </summary>
        public static String GetAttribute(mshtml.IHTMLElement element, String attrName, bool isCustomAttrRequired)
        {
			// Rejecting a null element or an empty name here means the shared lists are not built
			// for such calls.
			if (element != null && !String.IsNullOrEmpty(attrName))
            {
                // The arrays are copied into lists once and reused by all later calls.
                if (_styleAttrsList == null)
                {
                    _styleAttrsList = new List<String>();
                    _styleAttrsList.AddRange(StyleAttrs);
                }
                if (_eventAttrsList == null)
                {
                    _eventAttrsList = new List<String>();
                    _eventAttrsList.AddRange(EventAttrs);
                }


                try
                {
                    Object attrValue = null;
                    // List membership is an exact, case-sensitive match, so "Width" does not take
                    // the style branch even though "width" does.
                    if (_styleAttrsList.Contains(attrName))
                    {
                        IHTMLStyle style = element.style;
						// The value is read from the element's inline style object, which is
						// released right after.
						attrValue = style.getAttribute(attrName, 0);
						ComUtil.SafeReleaseComObject(style);
                        // When the inline style has no value for the name, the element's own
                        // attribute of the same name is tried. For example, an img with width="40"
                        // and no inline width returns "40".
                        if (attrValue == null || String.IsNullOrEmpty(attrValue.ToString()))
                        {
							attrValue = element.getAttribute(attrName, 0);
                        }
								
                    }
                    else if (_eventAttrsList.Contains(attrName) && isCustomAttrRequired )
                    {

						// Event names are read from the DOM attribute collection rather than
						// through getAttribute. Both the attribute and the collection are released
						// in the finally block.
						IHTMLDOMNode node = (IHTMLDOMNode)element ;
						IHTMLAttributeCollection coll = (IHTMLAttributeCollection)node.attributes ;
						object name = attrName ;
						// The collection is indexed by the attribute name; a missing attribute
						// gives null, and attrValue then stays null.
						Object attr = coll.item(ref name);
						try
						{
							if (attr != null)
							{
								attrValue = ((IHTMLDOMAttribute2)attr).value;
							}
						}
						catch (Exception e)
						{
							// A failure reading the value is logged as a warning, and the method
							// goes on with attrValue still null.
							_logger.Warn(e);
						}
						finally
						{
							ComUtil.SafeReleaseComObject(attr);
							ComUtil.SafeReleaseComObject(coll);
								
						}
						
                    }
                    else
                    {
                        // From here on names are matched case-insensitively, in order, and the
                        // first matching branch wins.
                        if (String.Compare(attrName, IDAttribute, true) == 0)
                        {
                            attrValue = element.id;
                        }
                        else if (String.Compare(attrName, IndexAttribute, true) == 0)
                        {
                            try
                            {
                                // "index" is read as a DOM attribute node literally named "index",
                                // not as a position. When the element lacks IHTMLElement4 or the
                                // attribute, the cast or access throws and the value becomes null.
                                IHTMLDOMAttribute2 attr = (element as IHTMLElement4).getAttributeNode(attrName) as IHTMLDOMAttribute2;
                                attrValue = attr.value;
                                ComUtil.SafeReleaseComObject(attr);
                            }
                            catch (Exception)
                            {
                                attrValue = null;
                            }

                        }
                        else if (String.Compare(attrName, TitleAttribute, true) == 0)
                        {
                            attrValue = element.title;
                        }
                        else if (String.Compare(attrName, InnerTextAttribute, true) == 0 || String.Compare(attrName, TextAttribute, true) == 0)
                        {
                            // Both "innerText" and "text" return the visible text, and the
                            // workaround flag swaps in the DOMPathSearcher reading, as in
                            // GetRelevantAttributes.
                            attrValue = element.innerText;
                            if (GlobalSettings.BugWorkaround("BUG19561738"))
                            {
                                _logger.Debug("BUG19561738  3entered");
                                attrValue = DOMPathSearcher.TryGetInnerText(element);
                            }
                        }
                        else if (String.Compare(attrName, OptionIndexAttribute, true) == 0)
                        {
                            // The option branches assume an option element. For any other element
                            // the as-cast yields null, the access throws, and the outer catch
                            // turns that into a null result.
                            IHTMLOptionElement option = element as IHTMLOptionElement;
                            attrValue = option.index.ToString();
                        }
                        else if (String.Compare(attrName, OptionSelectedAttribute, true) == 0)
                        {
                            IHTMLOptionElement option = element as IHTMLOptionElement;
                            attrValue = option.selected.ToString();
                        }
                        else if (String.Compare(attrName, OptionTextAttribute, true) == 0)
                        {
                            IHTMLOptionElement option = element as IHTMLOptionElement;
                            attrValue = option.text;
                        }
                        else if (String.Compare(attrName, OptionValueAttribute, true) == 0)
                        {
                            IHTMLOptionElement option = element as IHTMLOptionElement;
                            attrValue = option.value;
                        }
                        else if (String.Compare(attrName, ClassNameAttribute, true) == 0)
                        {
                            attrValue = element.className;
                        }
                        else if (String.Compare(attrName, OuterHtmlAttribute, true) == 0)
                        {
                            attrValue = element.outerHTML;
                        }
                        else if (String.Compare("select", element.tagName, true) == 0 && String.Compare(attrName, AllItems, true) == 0)
                        {
                            // The select branches are guarded by tagName being "select", so on
                            // other tags these names fall through to plain getAttribute.
                            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                            attrValue = HTMLUtil.GetSelectElementAllItems(selectElement);
                        }
                        else if (String.Compare("select", element.tagName, true) == 0 && String.Compare(attrName, SelectedItemsCount, true) == 0)
                        {
                            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                            // The count comes back as a number and becomes text through the
                            // ToString at the end.
                            attrValue = HTMLUtil.GetSelectElementSelectedItemsCount(selectElement);
                        }
                        else if (String.Compare("select", element.tagName, true) == 0 && String.Compare(attrName, SelectedValues, true) == 0)
                        {
                            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                            attrValue = HTMLUtil.GetSelectElementSelectedValues(selectElement);
                        }
                        else if (String.Compare("select", element.tagName, true) == 0 && String.Compare(attrName,SelectedText , true) == 0)
                        {
                            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                            attrValue = HTMLUtil.GetSelectElementSelectedText(selectElement);
                        }
                        else if (String.Compare("select", element.tagName, true) == 0 && String.Compare(attrName, SelectedIndices, true) == 0)
                        {
                            IHTMLSelectElement selectElement = element as IHTMLSelectElement;
                            attrValue = HTMLUtil.GetSelectElementSelectedIndices(selectElement);
                        }
                        else if (String.Compare(attrName, NameAttribute, true) == 0 && element is IHTMLFormElement)
                        {
                            // "name" uses the typed property only for forms; every other element
                            // reads it through getAttribute.
                            attrValue = (element as IHTMLFormElement).name;
                        }
                        else if (String.Compare(attrName, ForAttribute, true) == 0 && element is IHTMLLabelElement)
                        {
                            // "for" maps to the label's htmlFor property, and only on label
                            // elements.
                            attrValue = (element as IHTMLLabelElement).htmlFor;
                        }
                        else if (String.Compare(attrName, TypeAttribute, true) == 0 && element is IHTMLInputElement)
                        {
							// "type" on input elements reads the typed property, so the input's
							// type comes from the element rather than the raw attribute text.
							attrValue = ((IHTMLInputElement)element).type;
                        }
                        else
                        {
                            // Any name not handled above is read with getAttribute and flag 0.
                            attrValue = element.getAttribute(attrName, 0);
                        }
                    }
                    if (attrValue != null)
                    {
                        // Values of any type, such as numbers or booleans, become their ToString
                        // text; null stays null.
                        return attrValue.ToString();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Reached for rejected input, for a null value and for every swallowed exception, so
            // callers cannot tell these cases apart.
            return null;
        }

        #region Element Tag Attributes

        /// <summary>
        /// Maps a lowercase tag name to the attribute names worth reading for it. The map is empty
        /// until the first TryGetAttributes call fills it.
        /// </summary>
        private static Dictionary<String, String[]> ATTRIBUTES_MAP = new Dictionary<String, String[]>();

        /// <summary>
        /// Returns true with the tag's name list when the map has an entry, and false with null
        /// otherwise. A null tag throws at ToLower.
        /// </summary>
        private static bool TryGetAttributes(String tag, out string[] attributes)
        {
            attributes = null;
            // The map is filled only while it is empty, which happens on the first call; every
            // later call goes straight to the lookup.
            if (ATTRIBUTES_MAP.Count == 0)
            {

                // Per-tag name lists. Most begin with the same four names plus "dir" and "lang",
                // followed by attributes typical of that tag.
                string[] attrs = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "addr", "align", "char", "charoff", "colspan",
                                           "height", "nowrap", "rowspan", "width", "valign"};
                string[] attrs1 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "addr", "align", "char", "charoff", "colspan",
                                           "height", "nowrap", "rowspan", "width", "valign"};
                string[] attrs2 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "accept-charset", "accept", "action", "enctype", "method", "name", "target"};
                string[] attrs3 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "accept", "align", "alt", "checked", "disabled", "ismap",
                                           "maxlength", "name", "readonly", "size", "src", "tabindex", "type" , "usemap", "value","lowsrc", "defaultChecked", "defaultValue",
                                           "height", "width", "boarder", "hspace"
                                           };
                string[] attrs4 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "disabled", "charset", "type", "name", "href", "hreflang", "rel", "rel",
                                                "rev", "shape", "tabindex", "target", "type"};
                string[] attrs5 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "alt", "coords", "href", "nohref", "shape", "tabindex", "target" };
                string[] attrs6 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "disabled", "name", "tabindex", "value" };
                string[] attrs7 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "for" };
                string[] attrs8 = { "dir", "lang", "align" };
                string[] attrs9 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "cols", "disabled", "name", "readonly", "rows", "tabindex", "value", "defaultValue" };
                string[] attrs10 = { "dir", "lang", "align" };
                string[] attrs11 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "align", "alt", "archive", "code", "codebase", "height", "hspace", "name", "object", "vspace", "width" };
                string[] attrs12 = { "dir", "align", "frameborder", "height", "longdesc", "marginheight", "marginwidth", "name", "scrolling", "src", "width" };
                string[] attrs13 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "alt", "border", "disabled", "isDisabled", "height", "hspace", "ismap", "longdesc", "name", "src", "usemap", "vspace", "width" };
                string[] attrs14 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "archive", "border", "classid", "codebase", "codetype", "data", "declare", "height", "hspace", "name", "standby", "tabindex", "type", "usemap", "vspace", "width" };
                string[] attrs15 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "border", "borderstyle", "cellpadding", "cellspacing", "frame", "rules", "summary", "width" };
                string[] attrs16 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "noshade", "size", "width" };
                string[] attrs17 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align" };
                string[] attrs18 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align" };
                string[] attrs19 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align" };
                string[] attrs20 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "char", "charoff", "span", "valign", "width" };
                string[] attrs21 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "char", "charoff", "span", "valign", "width" };
                string[] attrs22 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "char", "charoff", "valign" };
                string[] attrs23 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "bgcolor", "char", "charoff", "valign" };

                string[] attrs24 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "alink", "background", "bgcolor", "link" };
                string[] attrs25 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "cite" };
                string[] attrs26 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "cite" };
                string[] attrs27 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "cite", "datetime" };
                string[] attrs28 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "cite", "datetime" };
                string[] attrs29 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "defer", "language", "type" };
                string[] attrs30 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "charset", "href", "hreflang", "media", "rel", "rev", "target", "type" };
                string[] attrs31 = { "color", "face", "size" };
                string[] attrs32 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "color", "face", "size" };
                string[] attrs33 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang" };
                string[] attrs34 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "disabled", "label" };
                string[] attrs35 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "disabled", "label", "selected", "value", "defaultSelected" };
                string[] attrs36 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "disabled", "multiple", "name", "size", "tabindex", "selectedIndex", "value", "length" };
                string[] attrs37 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "frameborder", "longdesc", "marginheight", "marginwidth", "name", "noresize", "scrolling", "src" };
                string[] attrs38 = { "cols", "onload", "onunload", "rows" };
                string[] attrs39 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "align", "char", "charoff", "valign" };
                string[] attrs40 = { "href" };

                string[] attrs41 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "profile" };
                string[] attrs42 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "version", "lang" };
                string[] attrs43 = { "dir", "lang", "content", "http-equiv", "name", "scheme" };
                string[] attrs44 = { "name", "type", "value", "valuetype" };
                string[] attrs45 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "media", "type" };
                string[] attrs46 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang" };
                string[] attrs47 = { "dir", "lang", "compact" };
                string[] attrs48 = { "dir", "lang", "compact" };
                string[] attrs49 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "compact" };
                string[] attrs50 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "compact", "start", "type" };
                string[] attrs51 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "compact", "type" };
                string[] attrs52 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "type", "value" };
                string[] attrs53 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "name" };
                string[] attrs54 = { "lang", "clear" };
                string[] attrs55 = { RNAttribute, UNAttribute, OTAttribute, "_adftrueval", "dir", "lang", "prompt" };
                string[] attrs56 = { "dir", "lang" };
                string[] attrs57 = { "dir", "lang" };

                // Several tags share one array, for example thead and tfoot, or the inline text
                // tags using attrs57. Changing a shared array changes every tag that uses it.
                ATTRIBUTES_MAP.Add("td", attrs);
                ATTRIBUTES_MAP.Add("th", attrs1);
                ATTRIBUTES_MAP.Add(FormTag, attrs2);
                ATTRIBUTES_MAP.Add(InputTag, attrs3);
                ATTRIBUTES_MAP.Add("a", attrs4);
                ATTRIBUTES_MAP.Add("area", attrs5);
                ATTRIBUTES_MAP.Add(ButtonTag, attrs6);
                ATTRIBUTES_MAP.Add("label", attrs7);
                ATTRIBUTES_MAP.Add("legend", attrs8);
                ATTRIBUTES_MAP.Add("textarea", attrs9);
                ATTRIBUTES_MAP.Add("caption", attrs10);
                ATTRIBUTES_MAP.Add("applet", attrs11);
                ATTRIBUTES_MAP.Add("iframe", attrs12);
                ATTRIBUTES_MAP.Add("img", attrs13);
                ATTRIBUTES_MAP.Add("object", attrs14);
                ATTRIBUTES_MAP.Add("table", attrs15);
                ATTRIBUTES_MAP.Add("hr", attrs16);
                ATTRIBUTES_MAP.Add("div", attrs17);
                ATTRIBUTES_MAP.Add("span", attrs18);
                // All six heading levels share the same list.
                ATTRIBUTES_MAP.Add("h1", attrs19);
                ATTRIBUTES_MAP.Add("h2", attrs19);
                ATTRIBUTES_MAP.Add("h3", attrs19);
                ATTRIBUTES_MAP.Add("h4", attrs19);
                ATTRIBUTES_MAP.Add("h5", attrs19);
                ATTRIBUTES_MAP.Add("h6", attrs19);
                ATTRIBUTES_MAP.Add("col", attrs20);
                ATTRIBUTES_MAP.Add("colgroup", attrs21);
                ATTRIBUTES_MAP.Add("tfoot", attrs22);
                ATTRIBUTES_MAP.Add("thead", attrs22);
                ATTRIBUTES_MAP.Add("tr", attrs23);
                ATTRIBUTES_MAP.Add("body", attrs24);
                ATTRIBUTES_MAP.Add("blockquote", attrs25);
                ATTRIBUTES_MAP.Add("q", attrs26);
                ATTRIBUTES_MAP.Add("del", attrs27);
                ATTRIBUTES_MAP.Add("ins", attrs28);
                ATTRIBUTES_MAP.Add("script", attrs29);
                ATTRIBUTES_MAP.Add("link", attrs30);
                ATTRIBUTES_MAP.Add("basefont", attrs31);
                ATTRIBUTES_MAP.Add("font", attrs32);
                ATTRIBUTES_MAP.Add("bdo", attrs33);
                ATTRIBUTES_MAP.Add("optGroup", attrs34);
                ATTRIBUTES_MAP.Add("option", attrs35);
                ATTRIBUTES_MAP.Add("select", attrs36);
                ATTRIBUTES_MAP.Add(FrameTag, attrs37);
                ATTRIBUTES_MAP.Add("frameset", attrs38);
                ATTRIBUTES_MAP.Add("tbody", attrs39);
                ATTRIBUTES_MAP.Add("base", attrs40);
                ATTRIBUTES_MAP.Add("head", attrs41);
                ATTRIBUTES_MAP.Add(HTMLAttribute, attrs42);
                ATTRIBUTES_MAP.Add("meta", attrs43);
                ATTRIBUTES_MAP.Add("param", attrs44);
                ATTRIBUTES_MAP.Add(StyleAttribute, attrs45);
                ATTRIBUTES_MAP.Add(TitleAttribute, attrs46);
                ATTRIBUTES_MAP.Add("dir", attrs47);
                ATTRIBUTES_MAP.Add("dl", attrs48);
                ATTRIBUTES_MAP.Add("menu", attrs49);
                ATTRIBUTES_MAP.Add("ol", attrs50);
                ATTRIBUTES_MAP.Add("ul", attrs51);
                ATTRIBUTES_MAP.Add("li", attrs52);
                ATTRIBUTES_MAP.Add("map", attrs53);
                ATTRIBUTES_MAP.Add("br", attrs54);
                ATTRIBUTES_MAP.Add("isIndex", attrs55);
                ATTRIBUTES_MAP.Add("u", attrs56);
                ATTRIBUTES_MAP.Add("b", attrs57);
                ATTRIBUTES_MAP.Add("tt", attrs57);
                ATTRIBUTES_MAP.Add("i", attrs57);
                ATTRIBUTES_MAP.Add("big", attrs57);
                ATTRIBUTES_MAP.Add("small", attrs57);
                ATTRIBUTES_MAP.Add("dt", attrs57);
                ATTRIBUTES_MAP.Add("dd", attrs57);
            }

            // The tag is lowercased before the lookup, so an upper-case tagName such as "TD" finds
            // the "td" entry.
            if (ATTRIBUTES_MAP.TryGetValue(tag.ToLower(), out attributes))
            {
                return true;
            }
            else
                return false;
        }
        #endregion
        /// <summary>
        /// Returns every non-empty inline style value as "name:value" pairs joined by ", ", in
        /// StyleAttrs order. A style with only color red and display block gives "color:red,
        /// display:block"; an empty style gives "".
        /// </summary>
        public static String GetStyleAttrs(IHTMLStyle style)
        {
            StringBuilder rt = new StringBuilder();
            bool first = true;
            for (int i = 0; i < StyleAttrs.Length; i++)
            {
                String attrName = StyleAttrs[i];
                Object attrValue = null;
                try
                {
                    // A property that fails to read is logged and skipped, and the remaining
                    // properties are still collected.
                    attrValue = style.getAttribute(attrName, 0);
                }
                catch (Exception e)
                {
                    _logger.Error("error happened when retrieving all attributes of a style: ", e);
                }
                if (attrValue != null)
                {
                    String attri = attrValue.ToString();
                    if (!String.IsNullOrEmpty(attri))
                    {
                        // The first flag places the separator only between pairs, so there is
                        // neither a leading nor a trailing comma.
                        if (!first)
                        {
                            rt.Append(", ");
                        }
                        else
                        {
                            first = false;
                        }
                        rt.Append(attrName + ":" + attri);
                    }
                }
            }
            return rt.ToString();
        }

        /// <summary>
        /// Returns the element's HTML without injected marker attributes. An element with inner
        /// content gives only its opening tag, while one whose innerHTML is null gives its whole
        /// outerHTML. A null element returns null.
        /// </summary>
        public static String GetHTML(IHTMLElement element)
        {
            if (element != null)
            {
                // For example, <div id="a"><b>x</b></div> gives <div id="a">. The cut is made at
                // the first ">" in the outer HTML.
                String html = element.innerHTML == null ? element.outerHTML : element.outerHTML.Substring(0, element.outerHTML.IndexOf(">") + 1);
                return RemoveOpenScriptAttributes(html);
            }
            return null;
        }

        /// <summary>
        /// Each pattern matches the marker name with its leading space and a quoted
        /// letters-and-digits value, so removing it leaves the surrounding markup spaced as before.
        /// </summary>
        private static Regex _openScriptAttrsReg = new Regex(@" Oracle_OS_WebDOM_ElementID=""[0-9a-zA-Z]+""", RegexOptions.Compiled);
        private static Regex _openScriptAttrsRegWinhook = new Regex(@" Oracle_OS_WebDOM_HandleByWin32Hook=""[0-9a-zA-Z]+""", RegexOptions.Compiled);
        /// <summary>
        /// Strips both injected markers and any module-specific marker. Null or empty input is
        /// returned unchanged.
        /// </summary>
        public static String RemoveOpenScriptAttributes(String html)
        {
            if (!String.IsNullOrEmpty(html))
            {
                // The regex only runs when the marker name appears past the first character;
                // otherwise the string is left as it is.
                if (html.IndexOf("Oracle_OS_WebDOM_ElementID") > 0)
                {
                    html = _openScriptAttrsReg.Replace(html, "");
                }
                if (html.IndexOf("Oracle_OS_WebDOM_HandleByWin32Hook") > 0)
                {
                    html = _openScriptAttrsRegWinhook.Replace(html, "");
                }
                // Module-specific markers are removed last, and only for non-empty input.
                html = RemoveCustomOpenScriptAttributes(html);
            }
            return html;
        }

        /// <summary>
        /// Removes the synced marker only when the openui module is loaded. With that module
        /// present, html must not be null, because IndexOf is called on it.
        /// </summary>
        public static String RemoveCustomOpenScriptAttributes(String html)
        {
            if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.openui"))
            {
                if (html.IndexOf(SiebelOpenUIExtension.GALDELIX_OPENUI_SYNCED) > 0)
                {
                    html = SiebelOpenUIExtension.OpenScriptAttrsRegOpenUISynced.Replace(html, "");
                }
            }
            return html;
        }

        /// <summary>
        /// Exact, case-sensitive match against the two marker names, used to drop them while
        /// enumerating DOM attributes.
        /// </summary>
        private static bool IsOpenScriptAttribute(String attr)
        {
            return String.Compare("Oracle_OS_WebDOM_ElementID", attr) == 0 || String.Compare("Oracle_OS_WebDOM_HandleByWin32Hook", attr) == 0;
        }

    }
}
