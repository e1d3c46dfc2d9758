/*
 * Reports the last response time measured by the browser player attached to the command, as a
 * string under the key "GetResponseTime"; when no browser player is set, the result carries no
 * entry.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetResponseTimeCommand : CommandBase
    {
        #region Constants
        public const string ActionName = "GetResponseTime";
        #endregion

        #region Properties
        public override string Name
        {
            get { return ActionName; }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Handles this command.
        /// </summary>
        public override ResultBase Execute()
        {
            // IsSuccess is never set here, so it keeps whatever default ResultBase gives it.
            ResultBase result = new ResultBase();
            result.Source = this;
            if (BrowserPlayer != null)
            {
                result.Result.Add(ActionName, BrowserPlayer.GetLastResponseTime().ToString());
            }
            return result;
        }
        #endregion
    }
}
