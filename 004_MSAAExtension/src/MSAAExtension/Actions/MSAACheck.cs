/*
 * Records and replays a check action on an accessible object. The wanted checked state is saved to
 * and loaded from the attribute dictionary under the "Checked" key. Replay toggles the target
 * through its default action only when the target's current state differs from the wanted one.
 */
using System;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAACheck : MSAAAction
    {
        #region Const String

        public const string ActionName = "Check";
        private const string CheckedAttr = "Checked";

        #endregion

        #region Variables

        private bool _isChecked;

        #endregion

        #region Properties

        public override string Name
        {
            get { return MSAACheck.ActionName; }
        }

        public bool IsChecked
        {
            get { return this._isChecked; }
            set { this._isChecked = value; }
        }

        #endregion

        /// <summary>
        /// Comparing first means replaying twice leaves the same result: if the target already has
        /// the recorded state, invoking the default action would flip it away from that state.
        /// </summary>
        protected override void RunAction()
        {
            if (this._targetObj != null &&
                this._isChecked != this._targetObj.IsChecked())
            {
                this._targetObj.DoDefaultAction();
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            // Without the key, the previous value is kept (false by default). Convert.ToBoolean
            // accepts "True" and "False" in any case, which matches what the store side writes,
            // and it throws on any other text.
            if (attributes.ContainsKey(CheckedAttr))
            {
                this._isChecked = Convert.ToBoolean(attributes[CheckedAttr]);
            }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            attributes.Add(CheckedAttr, this._isChecked.ToString());
        }
    }
}
