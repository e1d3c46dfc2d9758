/*
 * Browser action that, when run, moves the window at WindowIndex one step forward in its history;
 * it adds no attributes beyond those of BrowserAction.
 */
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions
{
    class BrowserForward: BrowserAction
    {
        public const string ActionName = "BrowserForward";
        public BrowserForward() { }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override void Run()
        {
            if (Browser != null)
            {
                Browser.GoForward();
            }

        }   
    }
}
