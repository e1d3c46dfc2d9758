/*
 * Plays back native dialog actions. A dialog message (alert, confirm, prompt, login or unknown) is
 * loaded from string attributes and passed to the DOMDialogHandler singleton. The handler matches
 * it to an open WindowsDialog by text or type, acts on it through Win32 or MSAA calls, and answers
 * with a ResultBase sent to OpenScriptController. Each message class stores its fields in an
 * attribute dictionary and reads them back, adding its own keys on top of the shared "Message" key
 * of HandleDialogMessage. The handler keeps the last unknown dialog and its text in static fields
 * between calls.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DialogManager
{
    #region "Dialog Handler"
    public class DOMDialogHandler
    {
        /// <summary>
        /// Created lazily on first access to Instance; the private constructor leaves no other way
        /// to build the handler.
        /// </summary>
        private static DOMDialogHandler _instance = null;
        private static ILog _logger = LogManager.GetLogger(typeof(DOMDialogHandler));

        //store last unknown dialog message text
        private static string _lastUnknownDialogText = null;

        //store last unknown dialog
        private static WindowsDialog _lastUnknownDialog = null;

        private DOMDialogHandler()
        { 
        }

        public static DOMDialogHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DOMDialogHandler();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of setting. A null setting returns without sending
        /// anything. Every other call sends exactly one result, including calls with unmatched
        /// dialogs and unrecognised message types, and that result is a failure unless a branch
        /// sets success.
        /// </summary>
        public void HandleMessage(HandleDialogMessage setting)
        {
            if (setting == null)        
                return;

            ResultBase result = new ResultBase();
            result.Source = setting;
            result.IsSuccess = false;

            if (setting is HandleAlertMessage)
            {
                HandleAlertMessage message = setting as HandleAlertMessage;
                string text = message.Message;

                _logger.Debug("alert text:" + text);
                WindowsDialog dialog = WindowsDialog.GetDialogByText(text);
                if (dialog != null && dialog.Type == DialogType.Alert)
                {
                    // Handling is retried up to 10 times, 300 ms apart, while the dialog still
                    // exists, so a stuck alert costs about 3 seconds; success means the dialog is
                    // gone afterwards, not that a click landed.
                    int handleTimes = 0;

                    while (dialog.IsExist() && handleTimes < 10)
                    {
                        handleTimes++;
                        dialog.HandleAlert();
                        if (handleTimes > 1)
                            _logger.Debug("Alert needs to be handled again");
                        Thread.Sleep(300);
                    }

                    if (dialog.IsExist())
                    {
                        result.IsSuccess = false;
                    }
                    else
                    {
                        result.IsSuccess = true;
                    }
                }
            }
            else if (setting is HandleConfirmMessage)
            {
                HandleConfirmMessage message = setting as HandleConfirmMessage;
                string text = message.Message;

                _logger.Debug("confirm text:" + text);
                WindowsDialog dialog = WindowsDialog.GetDialogByText(text);
                // The dialog must also be of Confirm type; a dialog with the same text but another
                // type is left alone and the result is a failure.
                if (dialog != null && dialog.Type == DialogType.Confirm)
                {
                    _logger.Debug("confirm caption:" + dialog.Caption);
                    // For a dialog with exactly this caption the button is pressed once and
                    // success is reported without checking that the dialog closed; any other
                    // caption uses the same retry-until-gone loop as alerts.
                    if ("Windows Internet Explorer".Equals(dialog.Caption))
                    {
                        dialog.HandleConfirm(message.Button);
                        result.IsSuccess = true;
                    }
                    else
                    {
                        int handleTimes = 0;

                        while (dialog.IsExist() && handleTimes < 10)
                        {
                            dialog.HandleConfirm(message.Button);
                            handleTimes++;
                            if (handleTimes > 1)
                                _logger.Debug("Confirm needs to be handled again");
                            Thread.Sleep(300);
                        }

                        if (dialog.IsExist())
                        {
                            result.IsSuccess = false;
                        }
                        else
                        {
                            result.IsSuccess = true;
                        }
                    }
                }
                
            }
            else if (setting is HandlePromptMessage)
            {
                HandlePromptMessage message = setting as HandlePromptMessage;
                string messageText = message.Message;
                string text = message.Text;
                // Prompts are matched by their message text, not by the text to be typed, and are
                // answered in one attempt, with success reported once the dialog is found.
                WindowsDialog dialog = WindowsDialog.GetDialogByText(messageText);
                

                if (dialog != null && dialog.Type == DialogType.Prompt)
                {
                    dialog.HandlePrompt(text, message.Button);
                    result.IsSuccess = true;
                }
            }
            else if (setting is HandleLoginMessage)
            {
                HandleLoginMessage mesg = setting as HandleLoginMessage;
                // Login dialogs are found by type rather than text, so the message's Message value
                // plays no part in locating them.
                WindowsDialog dialog = WindowsDialog.GetDialogByType(DialogType.Login);
                if (dialog != null)
                {
                    List<WindowsControl> edits = dialog.GetControlsByType(ControlType.Textbox);
                    // Credentials are written only when exactly one field of each kind exists;
                    // otherwise an error is logged and the flow still goes on to the checkbox and
                    // buttons.
                    if (edits != null && edits.Count == 1)
                    {
                        Win32API.SetWindowText(edits[0].Handle, mesg.UserName);
                    }
                    else
                    {
                        _logger.Error("username textbox not found.");
                    }

                    List<WindowsControl> pwds = dialog.GetControlsByType(ControlType.Password);
                    if (pwds != null && pwds.Count == 1)
                    {
                        Win32API.SetWindowText(pwds[0].Handle, mesg.Password);
                    }
                    else
                    {
                        _logger.Error("password textbox not found.");
                    }

                    //Handle checkbox with win32 api firstly, if not found, try MSAA method.
                    string rememberPwd = mesg.RememberPassword;
                    // RememberPassword is optional; when set, it goes through Convert.ToBoolean,
                    // which accepts only "true" or "false" in any letter case and throws on other
                    // text.
                    if (!string.IsNullOrEmpty(rememberPwd))
                    {
                        List<WindowsControl> ckbxs = dialog.GetControlsByType(ControlType.CheckBox);
                        // The first Win32 checkbox is used if any exists; only when none is found
                        // does the code fall back to accessibility objects reached from the
                        // password field.
                        if (ckbxs != null && ckbxs.Count > 0)
                        {
                            ckbxs[0].Check(Convert.ToBoolean(rememberPwd));
                        }
                        else if (pwds != null && pwds.Count > 0)
                        {
                            //try MSAA method
                            MSAAObject accPassword = pwds[0].MSAAObject;
                            // The container is the grandparent of the password field's accessible
                            // object; its child 5 is tried first, then child 4.
                            MSAAObject accContainer = new MSAAObject(accPassword.Parent.accParent as Accessibility.IAccessible);

                            //first try this path to find the remember password checkbox.
                            MSAAObject accCheckbox = accContainer.GetChild(5);
                            if (accCheckbox == null)
                            {
                                accCheckbox = accContainer.GetChild(4);
                                // Child 4 is kept only if its role is a check button; child 5 is
                                // accepted without that role check.
                                if (accCheckbox != null && accCheckbox.GetRole() != AccRole.RoleType.CheckButton)
                                {
                                     accCheckbox.Dispose();
                                     accCheckbox = null;
                                }
                            }

                            if (accCheckbox != null)
                            {
                                // The state string is searched for "Checked"; the box is clicked
                                // only when that differs from the wanted value, so an already
                                // correct box is left alone.
                                bool isChecked = accCheckbox.GetState().IndexOf("Checked") >= 0 ? true : false;
                                if (isChecked != Convert.ToBoolean(rememberPwd))
                                {
                                    _logger.Debug("accCheckbox:" + accCheckbox.Role);
                                    IntPtr checkboxHwnd = accCheckbox.GetHandle();
                                    Rectangle parentRectangle = Win32API.GetWindowRect(checkboxHwnd);
                                    Point checkboxCenter = accCheckbox.GetCenterPoint();
                                    // Subtracting the window rectangle's left and top from the
                                    // centre point gives the click offset inside the checkbox
                                    // window, e.g. centre (420, 310) with the window at (400, 300)
                                    // clicks at (20, 10).
                                    MouseOp.Click(checkboxHwnd, checkboxCenter.X - parentRectangle.Left, checkboxCenter.Y - parentRectangle.Top);
                                }
                                accCheckbox.Dispose();
                            }
                            accContainer.Dispose();
                        }
                    }

                    List<WindowsControl> buttons = dialog.GetControlsByType(ControlType.Button);
                    // OK and Cancel are taken as the last two buttons in control order: with
                    // buttons [Help, OK, Cancel], "OK" picks index 1 and "CANCEL" index 2. The
                    // match is case-sensitive. Fewer than two buttons, or any other button value,
                    // clicks nothing and leaves the result a failure.
                    if (buttons.Count > 1)
                    {
                        WindowsControl button = null;
                        if (mesg.Button.Equals("OK"))
                        {
                            button = buttons[buttons.Count - 2];
                        }
                        else if (mesg.Button.Equals("CANCEL"))
                        {
                            button = buttons[buttons.Count - 1];
                        }

                        if (button != null)
                        {
                            button.Click();
                            result.IsSuccess = true;
                        }
                    }
                }
            }
            else if (setting is HandleUnknownMessage)
            {
                HandleUnknownMessage message = setting as HandleUnknownMessage;
                string text = message.Message;
                string actionType = message.ActionType;

                //reuse the last handled dialog when its text matches, because the external dialog may change its text midway.
                WindowsDialog dialog = null;
                // The cached dialog is reused only when the text matches ignoring case and that
                // dialog still exists; otherwise a fresh lookup by text is done.
                if (string.Compare(_lastUnknownDialogText, text, true) == 0 
                    && _lastUnknownDialog != null
                    && _lastUnknownDialog.IsExist())
                {
                    dialog = _lastUnknownDialog;
                }
                else
                {
                    dialog = WindowsDialog.GetDialogByText(text);
                }
                
                if (dialog != null && dialog.Type == DialogType.Unknown)
                {
                    // Success starts true once a dialog is found. Mouse clicks and unrecognised
                    // action types keep it true, while button, input and select actions replace it
                    // with what the dialog call returns.
                    result.IsSuccess = true;
                    if (string.Compare(actionType, "MouseClick", true) == 0)
                    {
                        // Offsets are passed exactly as loaded, -1 if the message never set them.
                        dialog.MouseClick(message.OffsetX, message.OffsetY);
                    }
                    else if (string.Compare(actionType, "MouseDblClick", true) == 0)
                    {
                        dialog.MouseDblClick(message.OffsetX, message.OffsetY);
                    }
                    else if (string.Compare(actionType, "ButtonClick", true) == 0)
                    {
                        result.IsSuccess = dialog.ClickButton(message.ButtonIndex);
                    }
                    else if (string.Compare(actionType, "InputText", true) == 0)
                    {
                        result.IsSuccess = dialog.SetText(message.TextBoxIndex, message.Text);
                    }
                    else if (string.Compare(actionType, "SelectText", true) == 0)
                    {
                        result.IsSuccess = dialog.SelectText(message.ComboboxIndex, message.Text);
                    }
                    // The dialog and its text are cached after any attempt on a found unknown
                    // dialog, even a failed one, so the next message with the same text can reuse
                    // it.
                    _lastUnknownDialog = dialog;
                    _lastUnknownDialogText = text;
                }
            }


            OpenScriptController.Instance.SendMessage(result);
        }
    }
    #endregion

    #region "External Dialog messages"
    /// <summary>
    /// Only the Message text is serialised at this level; the DOM path is held in memory but is
    /// neither written to nor read from attributes.
    /// </summary>
    public abstract class HandleDialogMessage : MessageBase
    {
        #region constants

        private const string _messageAttribute = "Message";

        #endregion

        protected DomPath.DOMPathNode _domPath;
        protected string _message;

        public DomPath.DOMPathNode Path
        {
            get { return _domPath; }
            set { _domPath = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }

        }

        /// <summary>
        /// A null or empty dictionary leaves every field untouched, and a missing Message key keeps
        /// the current text, which preserves HandleLoginMessage's preset value.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            if (attributes == null || attributes.Count == 0)
                return;

            //load message text
            if (attributes.ContainsKey(_messageAttribute))
                _message = attributes[_messageAttribute];
        }

        /// <summary>
        /// Dictionary.Add throws if the key already exists, so the target dictionary must not
        /// already hold a Message entry; a null message is stored as a null value.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            if (attributes == null)
                return;

            //save message text
            attributes.Add(_messageAttribute, _message);
        }
    }
    #endregion

    #region "Handle Alert Message"
    public class HandleAlertMessage : HandleDialogMessage
    {
        public const string ActionName = "HandleAlert";

        public HandleAlertMessage()
        { }

        public override string Name
        {
            get { return ActionName; }
        }
    }
    #endregion

    #region "Handle Login Message"
    public class HandleLoginMessage : HandleDialogMessage
    {
        public static string LOGIN_DIALOG_TEXT = "Login Dialog";

        public const string ActionName = "HandleLogin";
        public const string ButtonAttribute = "Button";
        public const string UserNameAttribute = "Username";
        public const string PasswordAttribute = "Password";
        public const string RememberPwd = "RememberPassword";

        private string _button = null;
        private string _rememberPwd;
        private string _userName;
        private string _password;

        /// <summary>
        /// Every new login message starts with this preset Message text, which a loaded Message
        /// attribute can later replace.
        /// </summary>
        public HandleLoginMessage() {
            _message = LOGIN_DIALOG_TEXT;
        }

        public string Button
        {
            get { return _button; }
            set { _button = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string RememberPassword
        {
            get { return _rememberPwd; }
            set { _rememberPwd = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        /// <summary>
        /// Base fields load first; Button, Username, Password and RememberPassword are each
        /// replaced only if their key is present.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes == null || attributes.Count == 0)
                return;

            if (attributes.ContainsKey(ButtonAttribute))
                _button = attributes[ButtonAttribute];

            if (attributes.ContainsKey(UserNameAttribute))
                _userName = attributes[UserNameAttribute];

            if (attributes.ContainsKey(PasswordAttribute))
                _password = attributes[PasswordAttribute];

            if (attributes.ContainsKey(RememberPwd))
                _rememberPwd = attributes[RememberPwd];
        }

        /// <summary>
        /// All four keys are always added, with null values for unset fields; the base call already
        /// returns on a null dictionary, and the check here only stops the Adds.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            
            if (attributes == null)
                return;

            //save button
            attributes.Add(ButtonAttribute, _button);
            attributes.Add(UserNameAttribute, _userName);
            attributes.Add(PasswordAttribute, _password);
            attributes.Add(RememberPwd, _rememberPwd);
        }
    }
    #endregion

    #region "Handle Prompt Message"
    public class HandlePromptMessage:HandleDialogMessage
    {
        public const string ActionName = "HandlePrompt";
        public const string ButtonAttribute = "Button";
        /// <summary>
        /// The key is lowercase "text", unlike the capitalised "Button" key.
        /// </summary>
        public const string TextAttribute = "text";

       
        private string _button;
        private string _text;

        public string Button
        {
            get { return _button; }
            set { _button = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes == null || attributes.Count == 0)
                return;

            if (attributes.ContainsKey(ButtonAttribute))
                _button = attributes[ButtonAttribute];

            
            if (attributes.ContainsKey(TextAttribute))
                _text = attributes[TextAttribute];
        }

        /// <summary>
        /// Here the null check comes before the base call; Button and text are always added, even
        /// when null.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            if (attributes == null)
                return;

            base.StoreFieldsToDictionary(attributes);
            //save button

            attributes.Add(ButtonAttribute, _button);
            attributes.Add(TextAttribute, _text);
        }
    }
    #endregion

    #region "Handle Confirm Message"
    public class HandleConfirmMessage : HandleDialogMessage
    {
        public const string ActionName = "HandleConfirm";
        public const string ButtonAttribute = "Button";

        private string _button;

        public string Button
        {
            get { return _button; }
            set { _button = value; }
        }
        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes == null || attributes.Count == 0)
                return;

            if (attributes.ContainsKey(ButtonAttribute))
                _button = attributes[ButtonAttribute];
        }

        /// <summary>
        /// Message is stored first, then Button; a null Button is still stored as a null value.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            if (attributes == null)
                return;

            attributes.Add(ButtonAttribute, _button);
        }
    }
    #endregion

    #region "Handle Unknown Message"
    /// <summary>
    /// Describes one action on a dialog not covered by the other message types; which fields matter
    /// depends on ActionType.
    /// </summary>
    internal class HandleUnknownMessage : HandleDialogMessage
    {
        #region constants

        public const string ActionName = "HandleUnknown";

        public const string ButtonAttribute = "buttonIndex";
        public const string TextAttribute = "text";
        public const string TextIndexAttribute = "textIndex";
        public const string TextTypeAttr = "textType";
        public const string OffsetXAttr = "offsetX";
        public const string OffsetYAttr = "offsetY";
        public const string ActionTypeAttr = "actionType";
        public const string ComboboxIndexAttr = "comboboxIndex";

        #endregion

        /// <summary>
        /// -1 marks the button index and offsets as not loaded; the text box and combobox indexes
        /// default to 0.
        /// </summary>
        private int _buttonIndex = -1;
        private int _textIndex;
        private string _text;
        private string _textType;

        //for unknow dialog
        private int _offsetX = -1;
        private int _offsetY = -1;

        private string _actionType;
        private int _comboboxIndex;

        public HandleUnknownMessage() { }
        
        public int ButtonIndex
        {
            get { return _buttonIndex; }
            set { _buttonIndex = value; }
        }

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public int TextBoxIndex
        {
            get { return _textIndex; }
            set { _textIndex = value; }
        }

        public string TextType
        {
            get { return _textType; }
            set { _textType = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public int OffsetX
        {
            get { return _offsetX; }
            set { _offsetX = value; }
        }

        public int OffsetY
        {
            get { return _offsetY; }
            set { _offsetY = value; }
        }

        public string ActionType
        {
            get { return _actionType; }
            set { _actionType = value; }
        }

        public int ComboboxIndex
        {
            get { return _comboboxIndex; }
            set { _comboboxIndex = value; }
        }

        /// <summary>
        /// Without an actionType key, nothing beyond Message is loaded. Each known type then reads
        /// its required keys by indexer and int.Parse, so a missing key throws KeyNotFoundException
        /// and a non-numeric value throws FormatException. Action type names match ignoring case.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes == null || attributes.Count == 0)
                return;

            //ignore empty node
            if (attributes.ContainsKey(ActionTypeAttr))
            {
                _actionType = attributes[ActionTypeAttr];
            }
            else
            {
                return;
            }

            

            if (string.Compare(_actionType, "MouseClick", true) == 0)
            {
                _offsetX = int.Parse(attributes[OffsetXAttr]);
                _offsetY = int.Parse(attributes[OffsetYAttr]);
            }
            else if (string.Compare(_actionType, "MouseDblClick", true) == 0)
            {
                _offsetX = int.Parse(attributes[OffsetXAttr]);
                _offsetY = int.Parse(attributes[OffsetYAttr]);
            }
            else if (string.Compare(_actionType, "ButtonClick", true) == 0)
            {
                _buttonIndex = int.Parse(attributes[ButtonAttribute]);
            }
            else if (string.Compare(_actionType, "InputText", true) == 0)
            {
                _text = attributes[TextAttribute];
                _textIndex = int.Parse(attributes[TextIndexAttribute]);
            }
            else if (string.Compare(_actionType, "SelectText", true) == 0)
            {
                _text = attributes[TextAttribute];
                _comboboxIndex = int.Parse(attributes[ComboboxIndexAttr]);
            }
        }

        /// <summary>
        /// Mirrors LoadFieldsFromDictionary: actionType is always written, then only the keys for
        /// that type, and InputText also writes textType. An unknown type writes just Message and
        /// actionType.
        /// </summary>
        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            if (attributes == null)
                return;

            base.StoreFieldsToDictionary(attributes);
            attributes.Add(ActionTypeAttr, _actionType);

            if (string.Compare(_actionType, "MouseClick", true) == 0)
            {
                attributes.Add(OffsetXAttr, _offsetX.ToString());
                attributes.Add(OffsetYAttr, _offsetY.ToString());
            }
            else if (string.Compare(_actionType, "MouseDblClick", true) == 0)
            {
                attributes.Add(OffsetXAttr, _offsetX.ToString());
                attributes.Add(OffsetYAttr, _offsetY.ToString());
            }
            else if (string.Compare(_actionType, "ButtonClick", true) == 0)
            {
                attributes.Add(ButtonAttribute, _buttonIndex.ToString());
            }
            else if (string.Compare(_actionType, "InputText", true) == 0)
            {
                attributes.Add(TextAttribute, _text);
                attributes.Add(TextIndexAttribute, _textIndex.ToString());
                attributes.Add(TextTypeAttr, _textType);
            }
            else if (string.Compare(_actionType, "SelectText", true) == 0)
            {
                attributes.Add(TextAttribute, _text);
                attributes.Add(ComboboxIndexAttr, _comboboxIndex.ToString());
            }
        }
    }
    #endregion
}
