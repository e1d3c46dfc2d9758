/*
 * Replays a choice in an HTML select element and describes the select and its options as a data
 * tree. Run looks for the recorded option in a fixed order: by index with matching text and value,
 * then by text, then by value, then by index alone, and throws if all of these fail. The found
 * option goes through selectOption, which sets the selection directly and queues either legacy or
 * DOM events, depending on the document mode and a global setting. A separate MSAA routine selects
 * through the accessibility tree for lists and combo boxes, with helpers that open the drop-down,
 * pick the item and release child objects.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    public class Select : DOMAction
    {
        /// <summary>
        /// Recorded identity of one option; a null text or value, or an index of -1, means that
        /// part was not recorded.
        /// </summary>
        public class SelectOption
        {
            public String Text = null;
            public String Value = null;
            public int Index = -1;
        }
        public const string ActionName = "Select";

        private SelectOption _selectedOption = new SelectOption();
        public SelectOption SelectedOption
        {
            get { return _selectedOption; }
            set { _selectedOption = value; }
        }

        public Select() : base(null) { }
        public Select(IHTMLElement src) : base(src) { }

        

        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Options written into the data tree by AppendDataTree; Run matches against
        /// SelectedOption, not this list.
        /// </summary>
        private List<SelectOption> _options = new List<SelectOption>();

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes == null)
                return;

            // A fresh option replaces the old one, so fields missing from this dictionary go back
            // to their defaults instead of keeping earlier values.
            SelectedOption = new SelectOption();

            if (attributes.ContainsKey("optionIndex"))
            {
                // Int32.Parse throws a FormatException on non-numeric text.
                SelectedOption.Index  = Int32.Parse(attributes["optionIndex"]);
            }
            if (attributes.ContainsKey("optionText"))
            {
                SelectedOption.Text = attributes["optionText"];
            }
            if (attributes.ContainsKey("optionValue"))
            {
                SelectedOption.Value = attributes["optionValue"];
            }
        }

        public List<SelectOption> Options
        {
            get { return _options; }
        }

        #region IPlayable Member

        public override void Run()
        {
            // Cleared first, and only selectOption sets it true, so a run that throws or finds no
            // option leaves it false.
            _isActionSuccess = false;
            if (Src == null)
                return;

            IHTMLSelectElement select = Src as IHTMLSelectElement;
            IHTMLElement element = select as IHTMLElement;

            HighLight();
            SelectOption TempOption = SelectedOption;
            int TempIndex = TempOption.Index;
            String TempIndexValue = TempOption.Value;
            String TempIndexText = TempOption.Text;
            // Exact match: all three recorded parts must be present, and the option at that index
            // must have the same text and value, compared case-sensitively. For example, index 2
            // with text "B" and value "b" is chosen here only if option 2 has exactly that text
            // and value.
            if (TempIndex >=0 && TempIndexValue != null && TempIndexText != null)
            {
                if (TempIndex < select.length)
                {
                    IHTMLOptionElement option = select.item(TempIndex, 0) as IHTMLOptionElement;
                    if (TempIndexText.Equals(option.text) && TempIndexValue.Equals(option.value))
                    {
                        selectOption(option);
                        ComUtil.SafeReleaseComObject(option);
                        return;
                    }
                    ComUtil.SafeReleaseComObject(option);
                }
                
            }
            // Next, the first option whose text matches is chosen, scanning from index 0; each
            // option's COM reference is released whether it matches or not.
            if (TempIndexText != null)
            {
                for (int i = 0; i < select.length; i++)
                {
                    IHTMLOptionElement option = select.item(i, 0) as IHTMLOptionElement;
                    if (TempIndexText.Equals(option.text))
                    {
                        selectOption(option);
                        ComUtil.SafeReleaseComObject(option);
                        return;
                    }
                    ComUtil.SafeReleaseComObject(option);
                }
            }
            // Next, the first option whose value matches is chosen.
            if (TempIndexValue != null)
            {
                for (int i = 0; i < select.length; i++)
                {
                    IHTMLOptionElement option = select.item(i, 0) as IHTMLOptionElement;
                    if (TempIndexValue.Equals(option.value))
                    {
                        selectOption(option);
                        ComUtil.SafeReleaseComObject(option);
                        return;
                    }
                    ComUtil.SafeReleaseComObject(option);
                }
            }
            // Last resort: the recorded index alone, if it lies within the list. A missing or
            // out-of-range index with no match by text or value throws.
            if (TempIndex >=0 && TempIndex < select.length)
            {
                IHTMLOptionElement option = select.item(TempIndex, 0) as IHTMLOptionElement;
                selectOption(option);
                ComUtil.SafeReleaseComObject(option);
            }
            else
                throw new Exception("Option item not found.");

        }

        private void selectOption(IHTMLOptionElement htmlOption)
        {
            // Set before the option is applied, so success is reported as soon as an option is
            // found; the queued events run later.
            _isActionSuccess = true;
            IHTMLSelectElement select = Src as IHTMLSelectElement;
            IHTMLDocument doc = Src.document as IHTMLDocument;
            int mode = HTMLUtil.GetDocumentMode(doc);
            ComUtil.SafeReleaseComObject(doc);
            // Document modes up to 8, or the global force setting, use legacy fireEvent; later
            // modes use dispatchEvent. For example, mode 8 goes to selectOptionByDOM and mode 9
            // goes to the standard-mode method.
            if (GlobalSettings.IsForceToUseFireEvent || mode <= 8)
            {
                _logger.Debug("selectOptionByDOM IsForceToUseFireEvent:" + GlobalSettings.IsForceToUseFireEvent);
                selectOptionByDOM(select, htmlOption);
            }
            else
            {
                _logger.Debug("selectOptionByDOM_IE9StandardMode IsForceToUseFireEvent:" + GlobalSettings.IsForceToUseFireEvent);
                selectOptionByDOM_IE9StandardMode(select, htmlOption);
            }
        }

        private void selectOptionByDOM(IHTMLSelectElement select, IHTMLOptionElement htmlOption)
        {
            // A multiple select adds the option to the selection; a single select moves
            // selectedIndex to it, which deselects the others.
            if (select.multiple)
                htmlOption.selected = true;
            else
            {
                select.selectedIndex = htmlOption.index;
            }
            // The events are queued after the selection is set, and Run returns without waiting
            // for them.
            ThreadPool.QueueUserWorkItem(new WaitCallback(FireMouseEvent));
        }

        private void selectOptionByDOM_IE9StandardMode(IHTMLSelectElement select, IHTMLOptionElement htmlOption)
        {
            if (select.multiple)
                htmlOption.selected = true;
            else
            {
                select.selectedIndex = htmlOption.index;
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(DispatchMouseEvent));
        }

        /// <summary>
        /// Selects through the accessibility tree instead of the DOM. MSAA child ids start at 1, so
        /// option index 0 is child 1. Roles other than list or combo box select nothing, and the
        /// MSAA object and Src are released at the end.
        /// </summary>
        private void selectOptionByMSAA(IHTMLSelectElement select, IHTMLOptionElement htmlOption)
        {
            MSAAObject MsaaObject = new MSAAObject(Src);
            if (MsaaObject.Role == AccRole.RoleType.List)
            {
                if (select.multiple)
                {
                    MsaaObject.MultiSelect(htmlOption.index + 1);
                }
                else
                {
                    MsaaObject.SingleSelect(htmlOption.index + 1);
                }
            }
            else if (MsaaObject.Role == AccRole.RoleType.ComboBox)
            {
                selectComboBox(MsaaObject, htmlOption.index + 1);
            }
            MsaaObject.Dispose();
            ComUtil.SafeReleaseComObject(Src);
        }

        //using MSAA to select item from comboBox
        private void selectComboBox(MSAAObject msaaObject, int childId)
        {
            //show up the drop down list
            showDropDownList(msaaObject, true);

            MSAAObject[] children = msaaObject.GetChildren();

            //the last one is the drop down list 
            MSAAObject listBoxObject = children[children.Length - 1];

            //select the target item
            listBoxObject.SingleSelect(childId);

            //release all child objects
            releaseMSAAOjectArray(children);

            //hide the drop down list
            showDropDownList(msaaObject, false);
        }

        //show or hide dropdown comboBox
        private void showDropDownList(MSAAObject msaaObject, Boolean showOrHide)
        {

            //the last child object is the drop down list 
            MSAAObject[] children = msaaObject.GetChildren();

            //the last one is the dropdownlist object
            MSAAObject listBoxObject = children[children.Length - 1];


            // The XOR is true only when the current visibility differs from the wanted one. A
            // visible list that should be shown gives false and is left alone; a hidden list that
            // should be shown gives true and is toggled.
            Boolean displayStatus = listBoxObject.IsVisible();
            if (displayStatus ^ showOrHide)
            {
                //want to click the drop down button to hide or show, but found the button can not be found by msaa. 
                //so using default action, if failed, iterate the child objects

                string action = msaaObject.GetDefAction();

                if (!String.IsNullOrEmpty(action))
                {
                    msaaObject.DoDefaultAction();
                }
                else
                {
                    // The first child with the push-button role gets its default action; if no
                    // child has that role, nothing happens.
                    for (int i = 0; i < children.Length; ++i)
                    {
                        MSAAObject childObject = children[i];

                        if (childObject.GetRole() == AccRole.RoleType.PushButton)
                        {
                            childObject.DoDefaultAction();
                            break;
                        }
                    }
                }
            }

            //release all child objects
            releaseMSAAOjectArray(children);
        }

        private void releaseMSAAOjectArray(MSAAObject[] children)
        {
            for (int i = 0; i < children.Length; ++i )
            {
                 MSAAObject childObject = children[i];
                // Only children that are full objects, with child id 0, are disposed;
                // simple-element children with a nonzero id are skipped.
                if (childObject != null && childObject.GetChildID()==0)
                {
                    childObject.Dispose();
                    _logger.Debug( "Disposed child " + i);
                }
            }
        }
        #endregion

        #region IDataTreeGenerator Members

        /// <summary>
        /// Uses RootNode when it is present. Otherwise it builds a node from the select's relevant
        /// attributes, with one child per entry in Options in list order. Nothing is added when
        /// data is null.
        /// </summary>
        public override void AppendDataTree(MessageData data)
        {
            base.AppendDataTree(data);
            if (data != null)
            {
                if (RootNode != null)
                    data.TreeRoots.Add(RootNode);
                else
                {

                    TreeNode selectNode = new TreeNode();
                    selectNode.Attributes = DOMPathNode.GetRelevantAttributes(Src);
                    foreach (SelectOption selectOption in _options)
                    {
                        TreeNode optionNode = new TreeNode();
                        optionNode.Attributes = new Dictionary<string, string>();
                        // These keys match the ones LoadFieldsFromDictionary reads, so an option
                        // node's attributes can be loaded back as a selected option.
                        optionNode.Attributes.Add("optionIndex", selectOption.Index.ToString());
                        optionNode.Attributes.Add("optionText", selectOption.Text);
                        optionNode.Attributes.Add("optionValue", selectOption.Value);
                        selectNode.AddChild(optionNode);
                    }
                    data.TreeRoots.Add(selectNode);
                }

            }
        }

        #endregion

        #region Helper Member

        /// <summary>
        /// Legacy event order: pointer events, then change, then property-change notices for
        /// selectedIndex and for value, then click; Src is released at the end.
        /// </summary>
        private void FireMouseEvent(Object state)
        {
            FireEvent("onmousemove");
            FireEvent("onmouseover");
            FireEvent("onmousedown");
            FireEvent("onmouseup");

            FireEvent("onchange");
            FireEvent("onpropertychange", "selectedIndex");
            FireEvent("onpropertychange", "value");
            FireEvent("onclick");
            ComUtil.SafeReleaseComObject(Src);
        }

        /// <summary>
        /// Standard-mode counterpart that uses DOM event names and no property-change events; a
        /// failure is logged, and Src is still released.
        /// </summary>
        private void DispatchMouseEvent(Object state)
        {
            try
            {
                
                DispatchEvent("mousemove");
                DispatchEvent("mouseover");
                DispatchEvent("mousedown");
                DispatchEvent("mouseup");

                DispatchEvent("change");
                DispatchEvent("click");
            }
            catch (Exception e)
            {
                _logger.Debug("DispatchMouseEvent", e);
            }
            ComUtil.SafeReleaseComObject(Src);
        }

        #endregion
        private static ILog _logger = LogManager.GetLogger(typeof(Select));
    }
}
