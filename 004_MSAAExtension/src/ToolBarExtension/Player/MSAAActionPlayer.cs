/*
 * Replays one recorded action on an accessibility object and reports the outcome. MessageBuilder
 * turns the action's message into an MSAAAction, ObjectSearcher finds a root object and searches
 * it by role and MSAA index, and the action runs on that target. Any exception along the way
 * becomes a failed result carrying the exception's message.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Player
{
    public class MSAAActionPlayer
    {

        public static ResultBase RunAction(ActionBase action)
        {

            ResultBase result = new ResultBase();
            result.Source = action;
            result.IsSuccess = true;
            try
            {
                MSAAAction msaaAction = Util.MessageBuilder.CreateMessageInstance(action.Message) as MSAAAction;
                msaaAction.TargetObject = GetTargetObject(msaaAction);

                msaaAction.Run();
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        private static MSAAObject GetTargetObject(MSAAAction action)
        {
            MSAAObject rootContainer = ObjectSearcher.GetRootMSAAObject(action.Handle, action.Document, action.Tag, action.Type,action.Index);

            // SearchObject takes the index by ref, so this local copy keeps the action's own
            // MSAAIndex unchanged.
            int index = action.MSAAIndex;
            return
                    ObjectSearcher.SearchObject(rootContainer,
                    action.Role, ref index);


        }
    }
}
