using System;
using System.Collections.Generic;
using mshtml;
using System.Windows.Forms;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class KeyPressed : DOMAction
    {
        public const string ActionName = "KeyPressed";

        
        public override string Name
        {
            get { return ActionName; }
        }

        public KeyPressed() : base(null) { }
        public KeyPressed(IHTMLElement src) : base(src) { }

        #region IPlayable Member

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override void Run()
        {

        }

        #endregion

    }

    class EnterPressed : KeyPressed
    {
        public const string ActionName = "EnterPressed";
        public const int KeyCode = 13;

        public override string Name
        {
            get { return ActionName; }
        }

        public EnterPressed()
        { 
        
        }
    }

    class TabPressed : KeyPressed
    {
        public const string ActionName = "TabPressed";
        public const int KeyCode = 9;

        public override string Name
        {
            get { return ActionName; }
        }
    }
    
}
