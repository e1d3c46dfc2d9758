/*
 * Replays text entry by writing a stored string as the target accessible object's value; the
 * string is saved to and loaded from the attribute dictionary under the "value" key.
 */
using System;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAASetText : MSAAAction
    {
        #region Const String

        public const string ActionName = "SetText";
        private const string ValueAttr = "value";

        #endregion Const String

        #region Variables

        private string _value;

        #endregion Variables

        #region Properties

        public override string Name
        {
            get { return MSAASetText.ActionName; }
        }

        public string Value
        {
            get { return this._value; }
            set { _value = value; }
        }

        #endregion Properties

        #region Methods

        protected override void RunAction()
        {
            if (this._targetObj != null)
            {
                // A missing value is written as an empty string, so replay clears the field
                // instead of passing null; the field itself is changed too, so a later store
                // writes "".
                if (this._value == null)
                {
                    this._value = string.Empty;
                }

                this._targetObj.SetValue(this._value);
            }
        }

        #endregion Methods

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            // The stored text is taken as it is, with no trimming or conversion.
            if (attributes.ContainsKey(ValueAttr))
            {
                this._value = attributes[ValueAttr];
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            attributes.Add(ValueAttr, this._value);
        }
    }
}
