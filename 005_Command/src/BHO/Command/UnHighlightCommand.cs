/*
 * Removes the current highlight through the shared action capturer and always reports success; the
 * command takes no attributes, so loading from a dictionary does nothing.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class UnHighlightCommand : CommandBase
    {
        public const string ActionName = "UnHighlight";

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            // Runs on the calling thread, unlike SetSelectedJSElementCommand, which marshals its
            // work onto a window's UI thread.
            IEManager.Instance.ActionCapturer.UnHighlight();

            result.IsSuccess = true;

            return result;
        }
    }
}
