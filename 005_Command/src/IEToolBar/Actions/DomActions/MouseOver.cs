/*
 * Replays a hover over an HTML element by queuing legacy mousemove, mouseover and mouseenter
 * events on the thread pool. Only the base attributes are loaded or stored. Run neither highlights
 * the element nor waits for the events to fire.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class MouseOver : DOMAction
    {
        public const string ActionName = "MouseOver";

        public MouseOver() : base(null) { }
        
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

        }

        public override void Run()
        {
            if (Src != null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(FireEvents));
            }
        }

        private void FireEvents(Object state)
        {
            // The events fire in move, over, enter order on the pool thread.
            FireEvent("onmousemove");
            FireEvent("onmouseover");
            FireEvent("onmouseenter");
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
        }
    }
}
