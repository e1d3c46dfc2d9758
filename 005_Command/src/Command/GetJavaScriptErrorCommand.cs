/*
 * Returns the JavaScript errors supplied by ActionPlayer.GetAndClearJavaScriptErrors as numbered
 * entries. It always reports success, including when the list is empty and the result has no
 * entries.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetJavaScriptErrorCommand : CommandBase
    {
        public const string ActionName = "GetJavaScriptError";
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        protected static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetJavaScriptErrorCommand));

        public override Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = true;
            int index = 0;
            List<string> errors = ActionPlayer.GetAndClearJavaScriptErrors();
            foreach (string error in errors)
            {
                index++;
                // Keys are numbered from one in list order. For example, three errors give param1,
                // param2 and param3.
                result.Result.Add("param" + index, error);
            }
            return result;


        }
    }
}
