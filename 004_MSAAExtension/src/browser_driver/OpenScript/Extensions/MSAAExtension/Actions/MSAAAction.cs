/*
 * Base type for recorded MSAA actions. It holds the accessible target object, the parent window
 * handle, the index and the role that identify a control, and loads them from a recorded attribute
 * dictionary. Running an action is a fixed sequence: highlight, the subclass's own work, then
 * unhighlight. It also finds the HTML document the action belongs to, looking in the playback
 * players or the recording collectors depending on the IE manager's current mode.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAAAction : DOMAction
    {
        /// <summary>
        /// Returned by Name until a subclass or caller assigns a different name.
        /// </summary>
        protected string _name = "MSAAAction";
        protected MSAAObject _targetObj = null;
        /// <summary>
        /// Filled from the recorded "Accindex" attribute; stays 0 when that key is absent.
        /// </summary>
        protected int _msaaIndex = 0;
        protected IntPtr _handle = IntPtr.Zero;
        protected string _role = null;

        public override string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public IntPtr Handle
        {
            get { return _handle; }
            set { _handle = value; }
        }

        public MSAAObject TargetObject
        {
            get { return _targetObj; }
            set { _targetObj = value; }
        }

        public string Role
        {
            get { return _role; }
            set { _role = value; }
        }

        public int MSAAIndex
        {
            get { return _msaaIndex; }
            set { _msaaIndex = value; }
        }

        /// <summary>
        /// Finds the document from WindowIndex and DocumentIndex. During playback it indexes the
        /// action player's browser players, otherwise the recorder's browser collectors. Either
        /// index out of range, negative included, gives null instead of an exception.
        /// </summary>
        public IHTMLDocument2 Document
        {
            get
            {
                if (IEManager.IsPlaybacking)
                {
                    if (WindowIndex < 0 || WindowIndex >= IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.Count
                        || DocumentIndex < 0 || DocumentIndex >= IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[WindowIndex].DOMActionPlayers.Count)
                    {
                        return null;
                    }
                    else
                    {
                        IHTMLDocument2 doc = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[WindowIndex].DOMActionPlayers[DocumentIndex].Document;
                        return doc;
                    }
                }
                else
                {
                    if (WindowIndex < 0 || WindowIndex >= IEManager.Instance.ActionRecorder.BrowserActionCollectors.Count
                        || DocumentIndex < 0 || DocumentIndex >= IEManager.Instance.ActionRecorder.BrowserActionCollectors[WindowIndex].DOMActionCollectors.Count)
                    {
                        return null;
                    }
                    else
                    {
                        IHTMLDocument2 doc = IEManager.Instance.ActionRecorder.BrowserActionCollectors[WindowIndex].DOMActionCollectors[DocumentIndex].Document;
                        return doc;
                    }
                }
            }
        }

        public MSAAAction()
        {
        }

        public MSAAAction(MSAAObject obj)
        {
            _targetObj = obj;
        }

        /// <summary>
        /// BeforeRun throws when no target object is set, so RunAction and AfterRun are then
        /// skipped.
        /// </summary>
        public override void Run()
        {
            BeforeRun();
            RunAction();
            AfterRun();
        }

        public override void HighLight()
        {
            ScreenHighlight.HighLight(_targetObj, HighLightMode.Playback);
        }

        /// <summary>
        /// AfterRun calls this after every RunAction that returns normally; it does nothing unless
        /// a subclass overrides it.
        /// </summary>
        public virtual void UnhighLight()
        {
        }

        protected virtual void BeforeRun()
        {
            if (_targetObj != null)
            {
                HighLight();
            }
            else
            {
                throw new Exception("MSAA object is not found.");
            }
        }

        protected virtual void AfterRun()
        {
            UnhighLight();
        }

        /// <summary>
        /// Run calls this between highlight and unhighlight; it is empty in this class, so a plain
        /// MSAAAction performs no operation.
        /// </summary>
        protected virtual void RunAction()
        {
        }

        /// <summary>
        /// Base fields are loaded first. The three MSAA keys below are optional and case-sensitive.
        /// An absent key leaves the field's current value, which is Zero, 0 or null on a new
        /// instance.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey("ParentHandle"))
            {
                // Convert.ToInt32 throws on text that is not a number or does not fit in 32 bits,
                // so the whole load stops there.
                _handle = (IntPtr)Convert.ToInt32(attributes["ParentHandle"]);
            }
            if (attributes.ContainsKey("Accindex"))
            {
                // int.Parse throws FormatException on a non-numeric value.
                _msaaIndex = int.Parse(attributes["Accindex"].ToString());
            }
            if (attributes.ContainsKey("role"))
            {
                _role = attributes["role"].ToString();
            }
        }
    }
}
