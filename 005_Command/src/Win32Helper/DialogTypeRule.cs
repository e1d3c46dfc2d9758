namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    using System;
    using System.Collections.Generic;
    using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;

    /// <summary>
    /// This type provides the methods for creating
    /// the condition of matching dialogs.
    /// </summary>
    public class DialogTypeRule
    {


        /// <summary>
        /// Entries are checked in the order they were added, and the first entry that fails ends
        /// the match.
        /// </summary>
        private List<ControlInfo> _controlList;
        private string _ruleName;
        private int _ruleID;
        private DialogType _ruleType;

        #region Propperties of Fields

        /// <summary>
        /// The matching type for the type rule.
        /// </summary>
        public DialogType RuleType
        {
            get { return _ruleType; }
            set { _ruleType = value; }
        }

        /// <summary>
        /// The name of the type rule.
        /// </summary>
        public string RuleName
        {
            get { return _ruleName; }
            set { _ruleName = value; }
        }

        /// <summary>
        /// Get the ID of the type rule.
        /// </summary>
        public int RuleID
        {
            get { return _ruleID; }
            set { _ruleID = value; }
        }
        #endregion
       #region Basic Methods -------------------
        /// <summary>
        /// Create an instance by default.
        /// </summary>
        public DialogTypeRule()
            : this(null, 0, DialogType.Unknown)
        {
           
        }

        /// <summary>
        /// Create an instance with specified type value.
        /// </summary>
        /// <param name="type">specified type value</param>
        public DialogTypeRule(DialogType type)
            : this(null, 0, type)
        {

        }

        /// <summary>
        /// Create an instance with three parameters.
        /// </summary>
        /// <param name="name">the name of the dialogue type</param>
        /// <param name="id">the specific id</param>
        /// <param name="diaType">the dialog type which is described in enumeration DialogType</param>
        public DialogTypeRule(string name, int id, DialogType diaType)
        {
            _ruleName = name;
            _ruleID = id;
            _ruleType = diaType;
            _controlList = new List<ControlInfo>();
        }

        /// <summary>
        ///  Add control information to the information collection.
        /// </summary>
        /// <param name="type">control type</param>
        /// <param name="count">the count number of controls</param>
        /// <param name="classArr">the class name array</param>
        /// <param name="textArr">the text array</param>
        public void AddControlInfo(ControlType type, int count,string[] classArr,string[] textArr)
        {

            // classArr and textArr are paired by index. When textArr is given, classArr, if
            // present, must be at least as long.
            ControlInfo controlInfo=new ControlInfo();
            controlInfo._type = type;
            controlInfo._count= count;
            controlInfo._text = textArr;
            controlInfo._class = classArr;
            AddControlInfo(controlInfo);
        }

        /// <summary>
        /// Add control information to the information collection.
        /// </summary>
        /// <param name="type">control type</param>
        /// <param name="count">the count number of controls</param>   
        public void AddControlInfo(ControlType type,int count)
        {
            ControlInfo controlInfo = new ControlInfo();
            controlInfo._type = type;
            controlInfo._count = count;
            AddControlInfo(controlInfo);
        }
        /// <summary>
        /// Add control information to the information collection.
        /// </summary>
        /// <param name="ci"></param>
        public void AddControlInfo(ControlInfo ci)
        {
            // An entry already present by ControlInfo's own equality is skipped, so adding the
            // same entry twice keeps only one.
            if (!_controlList.Contains(ci))
            {
                _controlList.Add(ci);
            }
        }
        #endregion ----------------------------

        /// <summary>
        /// Determine whether the dialog matchs the type rule or not.
        /// </summary>
        /// <param name="dialog">the dialog which we need to ckeck</param>
        /// <returns></returns>
        public bool IsMatch(WindowsDialog dialog)
        {
            // A null dialog or a rule with no entries never matches.
            if (dialog != null)
            {
                if (_controlList != null && _controlList.Count > 0)
                {
                    foreach (ControlInfo ci in _controlList)
                    {

                        ControlType type = ci._type;
                        int count = ci._count;
                        List<WindowsControl> wcList = dialog.GetControlsByType(type);
                        // A negative count disables the entry entirely, including its class and
                        // text checks.
                        if (count >= 0)
                        {
                            // A wrong count fails at once only for entries without class or text
                            // arrays. When arrays are given, the count is ignored and the arrays
                            // decide.
                            if (wcList.Count != count)
                            {
                                if (ci._class == null && ci._text == null)
                                {
                                    return false;
                                }
                            }
                            if (ci._class != null || ci._text != null)
                            {
                                int length = 0;
                                // The text array, when present, sets how many pairs are checked,
                                // and the class array is read at the same indexes.
                                int arrayLength = ci._text == null ? ci._class.Length : ci._text.Length;
                                for (int j = 0; j < arrayLength; j++)
                                {
                                    string text = ci._text != null ? ci._text[j] : null;
                                    string c = ci._class != null ? ci._class[j] : null;
                                    // A pair with both parts null or empty counts as matched.
                                    if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(c))
                                    {

                                        length++;
                                    }
                                    else
                                    {
                                        // An empty part starts out already satisfied. The flags
                                        // are not reset for each control, so the text may be found
                                        // on one control and the class on the same or a later one.
                                        // The class is tested only once the text has been found.
                                        bool isText = string.IsNullOrEmpty(text);
                                        bool isClass = string.IsNullOrEmpty(c);
                                        foreach (WindowsControl control in wcList)
                                        {
                                            if (!isText)
                                            {
                                                if (control.Caption.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                                {
                                                    isText = true;
                                                }
                                            }
                                            if (isText)
                                            {
                                                if (!isClass)
                                                {
                                                    if (control.ClassName.IndexOf(c, StringComparison.CurrentCultureIgnoreCase) >= 0)
                                                    {
                                                        isClass = true;
                                                    }
                                                }
                                            }
                                            if (isText && isClass)
                                            {

                                                length++;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Every pair must be matched. For example, text {"OK", null} with
                                // class {null, "Button"} needs a control whose caption contains
                                // "ok" and one whose class name contains "button", ignoring case.
                                if (length < arrayLength)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
