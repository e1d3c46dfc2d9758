/*
 * Asks the action capturer of the IEManager singleton to highlight, and reports success whenever
 * that call returns. LoadFieldsFromDictionary is overridden with an empty body, so no message
 * field is read and the base class's loading is not run.
 */
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class HighlightCommand : CommandBase
    {
        public override string Name
        {
            get { return ActionName; }
        }

        public const string ActionName = "Highlight";

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(HighlightCommand));


        public override void LoadFieldsFromDictionary(System.Collections.Generic.Dictionary<string, string> attributes)
        {

        }

        public override Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;

            _logger.Debug("HighlightCommand Execute");

            // An exception from Highlight is not caught here, so it leaves Execute without a
            // result being returned.
            IEManager.Instance.ActionCapturer.Highlight();

            result.IsSuccess = true;
            return result;
        }
    }
}
