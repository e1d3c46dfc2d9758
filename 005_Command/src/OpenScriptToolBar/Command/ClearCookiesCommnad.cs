/*
 * Defines the ClearCookies command. Its Execute resets cookies through CookieUtil, passing the
 * current IEManager status, and returns a result whose only explicitly set field is Source.
 */
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class ClearCookiesCommnad : CommandBase
    {
        public const string ActionName = "ClearCookies";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            CookieUtil.ResetCookies(IEManager.Status);
            
            return result;
        }
    }
}
