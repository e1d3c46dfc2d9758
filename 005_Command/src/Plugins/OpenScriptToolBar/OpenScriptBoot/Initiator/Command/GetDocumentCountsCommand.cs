/*
 * Reports how many browser windows are tracked and how many DOM handlers each one has. During
 * playback it reads the player collections, and otherwise the recorder collectors. The window
 * count is stored under the action name, and each window's count under the action name followed by
 * its index, for example GetDocumentCounts0 and GetDocumentCounts1.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetDocumentCountsCommand : CommandBase
    {
        public const string ActionName = "GetDocumentCounts";

        public override string Name
        {
            get { return ActionName; }
        }

        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;

            // IsSuccess is not set anywhere in this method, so it keeps whatever value ResultBase
            // starts with.
            if (IEManager.IsPlaybacking)
            {
                int windowCount = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection.Count;
                result.Result.Add(ActionName, windowCount.ToString());

                for (int i = 0; i < windowCount; i++)
                {
                    int count = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[i].DOMActionPlayers.Count;
                    result.Result.Add(ActionName + i, count.ToString());
                }
            }
            else
            {
                int windowCount = IEManager.Instance.ActionRecorder.BrowserActionCollectors.Count;
                result.Result.Add(ActionName, windowCount.ToString());

                for (int i = 0; i < windowCount; i++)
                {
                    int count = IEManager.Instance.ActionRecorder.BrowserActionCollectors[i].DOMActionCollectors.Count;
                    // i and i.ToString() produce the same key text, so both branches create
                    // identical key names.
                    result.Result.Add(ActionName + i.ToString(), count.ToString());
                }
            }

            return result;
        }
    }
}
