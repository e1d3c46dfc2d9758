/*
 * Returns the browser window's object tree, as produced by BrowserUtil.SaveObjectTree, as one
 * string. The constructor sets WindowIndex and DocumentIndex to -1, so unless WindowIndex is later
 * set to 0 or more, Execute skips the work and fails. A null or empty tree also leaves IsSuccess
 * false.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetObjectTreeCommand : CommandBase
    {
        public const string ActionName = "GetObjectTree";
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        public GetObjectTreeCommand()
        {
            base.WindowIndex = -1;
            base.DocumentIndex = -1;
        }
        public override Oracle.GALDELIX.OpenScript.IEToolBar.Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            if (WindowIndex >= 0)
            {
                string tree = BrowserUtil.SaveObjectTree(WindowIndex);
                if (!string.IsNullOrEmpty(tree))
                {
                    result.Result.Add(ActionName, tree);
                    result.IsSuccess = true;
                }

            }
            return result;
        }
    }
}
