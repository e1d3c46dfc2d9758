/*
 * Root of the message objects. Load stores a MessageData and pushes its parameter dictionary
 * through the virtual LoadFieldsFromDictionary chain; StoreFieldsToDictionary writes fields back
 * out, each level adding its keys after calling its base. AppType is the one key handled here,
 * defaulting to HTML until a dictionary supplies another value.
 */
using System;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    public abstract class MessageBase
    {
        #region Message Attributes Constant Names
        public const string AttrAppType = "AppType";
        #endregion

        protected MessageBase()
        {
        }

        public virtual void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            if (attributes.ContainsKey(AttrAppType))
            {
                _appType = attributes[AttrAppType];
            }
        }

        private string _appType = "HTML";

        #region Properties

        private string _name;
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private MessageData _message;
        public virtual MessageData Message
        {
            get { return _message; }
        }

        public virtual string AppType
        {
            get
            {
                return _appType;
            }
            set
            {
                _appType = value;
            }
        }
        #endregion

        #region Methods
        public virtual void Load(MessageData message)
        {
            // The check runs before anything is assigned, so a failed Load leaves Message and all
            // fields unchanged; subclasses whose Name returns a constant always pass it.
            if (Name == null)
                throw new Exception("Property Name can't be null");

            _message = message;
            Dictionary<String, String> attributes = message.Parameters;

            this.LoadFieldsFromDictionary(attributes);
        }

        /// <summary>
        /// The base version never reports a match; only an override can return true.
        /// </summary>
        public virtual bool Equals(MessageData message)
        {
            return false;
        }

        public virtual void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            if (attributes == null)
                return;
            attributes.Add(AttrAppType, _appType);
        }

        #endregion
    }
}
