/*
 * Defines the messages that act on a browser notification bar and carry their fields as string
 * key/value attributes. The abstract base holds the window index, title and message text common to
 * every notification-bar action. Subclasses add button and menu details and report their action
 * name. Loading and storing call the base first, then read or write their own keys. A message
 * therefore round-trips through one flat dictionary.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.NotificationBarManager
{
    /// <summary>
    /// Base for notification-bar messages; subclasses must call the base load and store so the
    /// shared window, title and message keys are included.
    /// </summary>
    public abstract class HandleNotificationBarMessage : MessageBase 
    {
        #region fields
        /// <summary>
        /// Keys under which the shared fields appear in the attribute dictionary.
        /// </summary>
        public const string _messageAttribute = "Message";
        public const string WindowIndexAttribute = "WindowIndex";
        public const string TitleAttribute = "Title";

        protected int _windowIndex;
        protected string _title;
        protected string _message;
        #endregion

        #region Properties

        public int WindowIndex
        {
            get { return _windowIndex; }
            set { _windowIndex = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        #endregion
        
        #region Load and store fields

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            // A null or empty dictionary leaves every field at its current value; any key that is
            // present overwrites only its own field.
            if (attributes == null || attributes.Count == 0) return;

            if (attributes.ContainsKey(_messageAttribute)) _message = attributes[_messageAttribute];
            // Int32.Parse throws a FormatException on non-numeric text, so a malformed index
            // aborts loading after Message has already been set.
            if (attributes.ContainsKey(WindowIndexAttribute)) _windowIndex = Int32.Parse(attributes[WindowIndexAttribute]);
            if (attributes.ContainsKey(TitleAttribute)) _title = attributes[TitleAttribute];
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            // Dictionary.Add throws if a key already exists, so the dictionary passed in must not
            // already hold these keys; a null title or message is stored as a null value.
            if (attributes == null) return;     
            attributes.Add(_messageAttribute, _message);
            attributes.Add(WindowIndexAttribute, _windowIndex.ToString());
            attributes.Add(TitleAttribute, _title);
        }
        #endregion 
    }

    /// <summary>
    /// Message for clicking a named or indexed button on the notification bar of the given window.
    /// </summary>
    public class HandleNotificationBarButtonMessage : HandleNotificationBarMessage
    {
        #region fields

        /// <summary>
        /// Action name returned by Name, which distinguishes this message from the other
        /// notification-bar actions.
        /// </summary>
        public const string ActionName = "NotificationBarClickButton";
        public const string ButtonNameAttribute = "Button";
        public const string ButtonIndexAttribute = "ButtonIndex";

        private int _buttonIndex;       
        private string _buttonName;

        #endregion

        #region Properties

        public int ButtonIndex
        {
            get { return _buttonIndex; }
            set { _buttonIndex = value; }
        }

        public override String Name
        {
            get { return ActionName; }
        }

        public String Button
        {
            get { return _buttonName; }
            set { _buttonName = value; }
        }
        #endregion

        #region contructors

        public HandleNotificationBarButtonMessage()
        {
        }

        #endregion

        #region Load and store fields

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            // The base handles the shared keys first; the null or empty check is repeated because
            // the base's early return does not stop this override.
            base.LoadFieldsFromDictionary(attributes);
            if (attributes == null || attributes.Count == 0) return;

            if (attributes.ContainsKey(ButtonNameAttribute)) _buttonName = attributes[ButtonNameAttribute];
            // An absent ButtonIndex key leaves the index at its default of 0.
            if (attributes.ContainsKey(ButtonIndexAttribute)) _buttonIndex = Int32.Parse(attributes[ButtonIndexAttribute]);
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            if (attributes == null) return;
            // Button and ButtonIndex are added after the base keys; a key clash with the caller's
            // dictionary throws from Add.
            attributes.Add(ButtonNameAttribute, _buttonName);
            attributes.Add(ButtonIndexAttribute, this._buttonIndex.ToString());          
        }
        #endregion 
    }

    /// <summary>
    /// Message for reading the notification bar's text; it adds no fields, so only the window
    /// index, title and message keys are stored.
    /// </summary>
    class HandleNotificationBarGetTextMessage : HandleNotificationBarMessage
    {
        #region fields
        public const string ActionName = "NotificationBarGetText";       
        #endregion

        #region Properties
        public override String Name
        {
            get { return ActionName; }
        }
        #endregion

        #region contructors

        public HandleNotificationBarGetTextMessage()
        {
        }
        #endregion

    }

    /// <summary>
    /// Message for choosing an item from a button's drop-down menu on the notification bar,
    /// identified by button and menu names or indexes.
    /// </summary>
    public class HandleNotificationBarSelectOptionMessage : HandleNotificationBarMessage
    {
        #region fields

        public const string ActionName = "NotificationBarSelectOption";
        /// <summary>
        /// Same key strings as the button-click message, so both messages use identical attribute
        /// names for the button.
        /// </summary>
        public const string ButtonNameAttribute = "Button";
        public const string ButtonIndexAttribute = "ButtonIndex";
        public const string MenuNameAttribute = "Menu";
        public const string MenuIndexAttribute = "MenuIndex";

        private string _buttonName;
        private string _menuName;
        private int _buttonIndex;
        private int _menuIndex;

        #endregion

       #region Properties

        public int ButtonIndex
        {
            get { return _buttonIndex; }
            set { _buttonIndex = value; }
        }
       
       public int MenuIndex
        {
            get { return _menuIndex; }
            set { _menuIndex = value; }
        }
       
        public String Menu
        {
            get { return _menuName; }
            set { _menuName = value; }
        }

        public override String Name
        {
            get { return ActionName; }
        }

        public String Button
        {
            get { return _buttonName; }
            set { _buttonName = value; }
        }
        #endregion

        #region contructors

        public HandleNotificationBarSelectOptionMessage()
        {
        }

        #endregion

        #region Load and store fields

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes == null || attributes.Count == 0) return;
           
            if (attributes.ContainsKey(ButtonNameAttribute)) _buttonName = attributes[ButtonNameAttribute];
            if (attributes.ContainsKey(MenuNameAttribute)) _menuName = attributes[MenuNameAttribute];               
            if (attributes.ContainsKey(ButtonIndexAttribute)) _buttonIndex = Int32.Parse(attributes[ButtonIndexAttribute]);
            if (attributes.ContainsKey(MenuIndexAttribute)) _menuIndex = Int32.Parse(attributes[MenuIndexAttribute]);            
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            if (attributes == null) return;

            // Indexes are written as decimal strings that Int32.Parse reads back on load; an unset
            // index is stored as "0".
            attributes.Add(ButtonIndexAttribute, this._buttonIndex.ToString());
            attributes.Add(ButtonNameAttribute, this._buttonName);
            attributes.Add(MenuNameAttribute, this._menuName);
            attributes.Add(MenuIndexAttribute, this._menuIndex.ToString());

        }

        #endregion
    }
}
