/*
 * Replays choosing an option in a list or combo box through accessibility calls. Replay first
 * settles which list to search: the target itself, or for a combo box the drop-down list that
 * GetDropList opens and finds. It then picks a child by recorded index, falls back to a
 * case-insensitive name match, highlights the chosen option and invokes its default action. The
 * index and text are saved to and loaded from the attribute dictionary, with -1 marking "no
 * index".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAASelect : MSAAAction
    {
        #region Const String

        public const string ActionName = "Select";
        private const string OptionTextAttr = "optionText";
        private const string OptionIndexAttr = "optionIndex";

        #endregion

        #region Variables

        private string _optionText;
        /// <summary>
        /// -1 means no recorded index, so RunAction goes straight to matching by text.
        /// </summary>
        private int _optionIndex = -1;

        #endregion

        #region Properties

        public override string Name
        {
            get
            {
                return MSAASelect.ActionName;
            }
        }

        public string OptionText
        {
            get
            {
                return this._optionText;
            }
            set
            {
                this._optionText = value;
            }
        }

        public int OptionIndex
        {
            get
            {
                return this._optionIndex;
            }
            set
            {
                this._optionIndex = value;
            }
        }

        #endregion

        #region Methods

        protected override void RunAction()
        {
            if (this._targetObj != null)
            {
                MSAAObject myList = this._targetObj;
                // For a combo box, the options are read from the drop-down list that GetDropList
                // opens and locates, not from the combo box's own children.
                if (this._targetObj.GetRole() == AccRole.RoleType.ComboBox)
                {
                    myList = GetDropList(this._targetObj);
                }

                // GetDropList returns null only when no ListItem is found; a list that never
                // becomes visible throws inside GetDropList instead.
                if (myList == null)
                {
                    throw new Exception("Can not get select list.");
                }

                MSAAObject[] options = myList.GetChildren();
                if (options != null && options.Length > 0)
                {
                    MSAAObject selectOption = null;
                    // The index wins over the text when it is in range; an out-of-range index,
                    // such as 5 with 3 options, quietly falls back to the text match.
                    if (this._optionIndex >= 0 &&
                        this._optionIndex < options.Length)
                    {
                        selectOption = options[this._optionIndex];
                    }
                    else if (!string.IsNullOrEmpty(this._optionText))
                    {
                        for (int i = 0; i < options.Length; i++)
                        {
                            // The comparison ignores case and the first match wins, so when names
                            // repeat, the earliest option is chosen.
                            if (string.Compare(options[i].Name, this._optionText,
                                true) == 0)
                            {
                                selectOption = options[i];
                                break;
                            }
                        }
                    }

                    if (selectOption != null)
                    {
                        ScreenHighlight.HighLight(selectOption, HighLightMode.Playback);
                        selectOption.DoDefaultAction();
                        return;
                    }
                }

                // Reached when the list has no children or when neither the index nor the text
                // matched; a null target skips the whole method with no error.
                throw new Exception("Select item not found.");
            }
        }

        /// <summary>
        /// Opens the combo box if it looks closed, then checks up to 10 times, 300 ms apart (about
        /// 3 seconds in all), for a ListItem under it to become visible, and returns that item's
        /// parent as the list.
        /// </summary>
        private MSAAObject GetDropList(MSAAObject obj)
        {
            MSAAObject[] children = obj.GetChildren();
            MSAAObject lastChild = children[children.Length - 1];
            // A hidden last child is taken to mean the drop-down is closed. If the box has a
            // default action, that action opens it; otherwise every push-button child gets its
            // default action invoked.
            if (!lastChild.IsVisible())
            {
                string defAction = obj.GetDefAction();
                if (!string.IsNullOrEmpty(defAction))
                {
                    obj.DoDefaultAction();
                }
                else
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        MSAAObject child = children[i];
                        if (child.GetRole() == AccRole.RoleType.PushButton)
                        {
                            child.DoDefaultAction();
                        }
                    }
                }
            }

            int index = 0;
            // The list is found through one of its items; the item's parent is what gets returned.
            MSAAObject listItem = ObjectSearcher.SearchObject(obj, "ListItem", true, ref index);

            if (listItem != null)
            {
                for (int i = 0; i < 10; i++)
                {
                    if (IsDropdownListVisible(listItem))
                    {
                        MSAAObject list = listItem.GetParent();
                        return list;
                    }

                    Thread.Sleep(300);
                }

                throw new Exception("Select list is invisible.");
            }

            return null;
        }

        /// <summary>
        /// Counts the list as shown if the item itself or any sibling under its parent reports
        /// visible, so a list whose first item is scrolled out of view still counts.
        /// </summary>
        public bool IsDropdownListVisible(MSAAObject listItem)
        {
            if (listItem != null)
            {
                if (listItem.IsVisible())
                {
                    return true;
                }

                MSAAObject list = listItem.GetParent();
                MSAAObject[] children=list.GetChildren();
                foreach (MSAAObject child in children)
                {
                    if (child.IsVisible())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Absent keys keep the defaults (null text, index -1); Convert.ToInt32 throws on index
        /// text that is not a number.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(OptionTextAttr))
            {
                this._optionText = Convert.ToString(attributes[OptionTextAttr]);
            }

            if (attributes.ContainsKey(OptionIndexAttr))
            {
                this._optionIndex = Convert.ToInt32(attributes[OptionIndexAttr]);
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            attributes.Add(OptionTextAttr, this._optionText);
            attributes.Add(OptionIndexAttr, this._optionIndex.ToString());
        }
    }
}
