/*
 * Returns the alert dialogs recorded as dismissed during playback as numbered result entries,
 * taking them from ActionPlayer through a call that also clears its record.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetDismissedAlertDialogCommand : CommandBase
    {
        protected static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetDismissedAlertDialogCommand));

        public const string ActionName = "GetDismissedAlertDialog";
        public override string Name
        {
            get { return GetDismissedAlertDialogCommand.ActionName; }
        }

        public override ResultBase Execute()
        {            
            // the execute runs in an external thread.  dont run UIThread method.
            var result = new ResultBase();
            result.Source = this;
            // Success is set up front, and no later step changes it.
            result.IsSuccess = true;

            // Keys are numbered from 1: three alerts give param1, param2 and param3, and with none
            // the result is successful but carries no entries.
            int index = 0;
            List<string> alerts = ActionPlayer.GetAndClearDismissedAlertDialogs();
            foreach (string alert in alerts)
            {
                index++;
                result.Result.Add("param" + index.ToString(), alert);
            }
            return result;
        }
    }
}
