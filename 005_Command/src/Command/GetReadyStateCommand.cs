/*
 * Reports the browser's ready state, read through BrowserUtil on the UI thread, as a string under
 * the action name. WindowIndex is checked against the number of UI containers, but the state
 * itself is read for this.BrowserPlayer.BrowserIndex. Any exception, such as one from a null
 * BrowserPlayer, is swallowed and a failed result is returned.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetReadyStateCommand : CommandBase
    {
        public const string ActionName = "GetReadyState";
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetReadyStateCommand));


        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            try
            {
                // Example: with two containers, indexes 0 and 1 pass; -1 or 2 return a failed
                // result without reading the state.
                if (WindowIndex >= 0 && WindowIndex < IEManager.UIContainers.Count)
                {
                    string isReady = BrowserUtil.GetReadyStateInUIThread(this.BrowserPlayer.BrowserIndex);
                    result.Result.Add(ActionName, isReady);
                    result.IsSuccess = true;
                }
                return result;
            }
            catch (Exception)
            {
                result.IsSuccess = false;
                return result;
            }
        }
    }
}
