/*
 * Replays a click by invoking the target accessible object's default action; when no target was
 * resolved, replay does nothing instead of failing.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions
{
    public class MSAAClick : MSAAAction
    {
        public const string ActionName = "Click";

        public override string Name
        {
            get { return MSAAClick.ActionName; }
        }

        protected override void RunAction()
        {
            if (this._targetObj != null)
            {
                this._targetObj.DoDefaultAction();
            }
        }
    }
}
