/*
 * Replays Enter or Tab key presses on an HTML element by firing scripted keydown, keypress and
 * keyup events that carry the key code. KeyPressed does the work; EnterPressed and TabPressed only
 * change the action name and supply their key code constants. Run highlights the element and
 * queues the events on the thread pool without waiting for them.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Windows.Forms;
using log4net;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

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
            if (Src != null)
            {
                HighLight();
                ThreadPool.QueueUserWorkItem(new WaitCallback(FireKeyEvents));
            }
        }

        // the key of the action (EnterPressed, TabPressed) goes down, is pressed and comes up on the element
        private void FireKeyEvents(Object state)
        {
            try
            {
                // The subclass decides the code: a TabPressed gives 9, and any other instance, a
                // plain KeyPressed included, gives EnterPressed's 13.
                int keyCode = this is TabPressed ? TabPressed.KeyCode : EnterPressed.KeyCode;
                foreach (string eventName in new string[] { "onkeydown", "onkeypress", "onkeyup" })
                {
                    // A fresh event object is created from the element's document for each of the
                    // three events, and the document reference is released on each pass.
                    IHTMLDocument4 doc = Src.document as IHTMLDocument4;
                    object template = null;
                    IHTMLEventObj2 keyEvent = doc.CreateEventObject(ref template) as IHTMLEventObj2;
                    keyEvent.keyCode = keyCode;
                    object eventObject = keyEvent;
                    (Src as IHTMLElement3).FireEvent(eventName, ref eventObject);
                    ComUtil.SafeReleaseComObject(doc);
                }
            }
            catch (Exception e)
            {
                // Any failure stops the rest of the sequence and is only logged at debug level.
                _logger.Debug("FireKeyEvents", e);
            }
        }

        #endregion

        private static ILog _logger = LogManager.GetLogger(typeof(KeyPressed));
    }

    class EnterPressed : KeyPressed
    {
        public const string ActionName = "EnterPressed";
        /// <summary>
        /// Key code carried by each fired key event.
        /// </summary>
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
