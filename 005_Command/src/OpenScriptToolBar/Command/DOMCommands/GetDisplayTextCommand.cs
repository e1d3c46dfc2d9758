/*
 * Returns the visible text of one element. Execute runs GetText synchronously on the window's UI
 * container. GetText searches for the element by tag, type and index, then cleans its innerText.
 * The _success flag is cleared before the call, and it tells Execute whether an element was found.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    class GetDisplayTextCommand : DOMCommand
    {
        public const string ActionName = "GetDisplayText";
        string _text;
        bool _success;

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            // Starts as a failure and stays one if there is no container or no matching element.
            result.IsSuccess = false;

            ContainerControl container = IEManager.UIContainers[WindowIndex];
            if (container != null)
            {
                _success = false;
                container.Invoke(new IEManager.UIJob(GetText));
                if (_success)
                {
                    // A found element with null innerText still counts as success, with a null
                    // value.
                    result.Result.Add(ActionName, _text);
                    result.IsSuccess = true;
                }
            }

            return result;
        }

        public void GetText()
        {
            IHTMLElement element;
            element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX); 
            if (element != null)
            {
                _text = element.innerText;
                // trim repaced leading/tailing whitespaces
                if (_text != null)
                {
                    _text = _text.Replace('\xA0', ' ');
                    _text = _text.Trim();
                }
                _success = true;
            }
        }
    }
}
