/*
 * Plays back recorded messages and reports their results through events. HandleMessage sends
 * actions to RunAction and commands to ExecuteCommand; anything else is ignored. An action is
 * offered first to ExtensionManager, and otherwise goes to the BrowserActionPlayer at the action's
 * window index, waiting up to NewWindowTimeout for that player to appear. Synchronous results go
 * out through the instance event OnResultFired. Async commands fire nothing at once:
 * HandleAsyncResult later builds the result from the static _lastCommand and raises the static
 * OnAsyncResultFired. Static lists gather JavaScript errors and dismissed alert texts under locks,
 * and callers drain them with the GetAndClear methods.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Playback
{
    public class ActionPlayer
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ActionPlayer));
        /// <summary>
        /// Assigned after every non-null action that RunAction completes, whether an extension or a
        /// browser player produced the result.
        /// </summary>
        private ActionBase _lastEvent; // most time it's used as text box change recording
        /// <summary>
        /// Static so the static HandleAsyncResult can read it; every ExecuteCommand overwrites it,
        /// so an async result is paired with the most recently executed command.
        /// </summary>
        private static CommandBase _lastCommand;// most time it's used as async command
                                                // JS alert dialog dismissed during delegate() JS execution

        private static List<string> dismissedAlertDialogs = new List<string>();

        // JS error occurred during delegate() JS execution
        private static List<string> javascriptErrors = new List<string>();

        /// <summary>
        /// A player's position in this list is the window index used by RunActionInBrowser and
        /// DetachBrowser; removing a player shifts the indexes of later players down by one.
        /// </summary>
        private List<BrowserActionPlayer> _browserActionPlayerCollection = new List<BrowserActionPlayer>();

        public delegate void ResultHandler(ResultBase result);

        /// <summary>
        /// Event handler
        /// </summary>
        public event ResultHandler OnResultFired;

        /// <summary>
        /// Static so HandleAsyncResult, which has no instance, can raise it; AttachResultHandler
        /// subscribes the same handler here as on OnResultFired.
        /// </summary>
        public static event ResultHandler OnAsyncResultFired;

        /// <summary>
        /// A javascript error has occured
        /// </summary>
        /// <param name="jsError"></param>
        public static void AddJavaScriptError(string jsError)
        {
            // Locks the list itself, the same object GetAndClearJavaScriptErrors locks, so adding
            // and draining do not interleave.
            lock (javascriptErrors)
            {
                _logger.Debug("AddJavaScriptError:" + jsError);
                javascriptErrors.Add(jsError);
            }
        }

        /// <summary>
        /// Get recorded JavaScript errors and clear
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAndClearJavaScriptErrors()
        {
            lock (javascriptErrors)
            {
                // Copying and clearing inside one lock means an error added concurrently is either
                // in the returned copy or kept for the next call, never lost.
                List<string> errors = new List<string>();
                errors.AddRange(javascriptErrors);
                javascriptErrors.Clear();
                return errors;
            }
        }

        public static void AddDismissedAlertDialog(string dialogText)
        {
            lock (dismissedAlertDialogs)
            {
                dismissedAlertDialogs.Add(dialogText);
            }
        }

        /// <summary>
        /// handle javascript call async result
        /// </summary>
        /// <param name="objResult"></param>
        public static void HandleAsyncResult(JsObject objResult)
        {
            ResultBase result = new ResultBase();
            // With no command recorded, the result is a failure; with a command that is not a
            // GetJsObjectCommand, only Source is set.
            if (_lastCommand != null)
            {
                result.Source = _lastCommand;
                if (_lastCommand is GetJsObjectCommand)
                {
                    GetJsObjectCommand cmd = _lastCommand as GetJsObjectCommand;
                    result.IsSuccess = true;
                    result.WindowIndex = cmd.WindowIndex;
                    result.JsObject = objResult;
                    result.Result.Add("GetJsObject", "javascript successful return");
                }
            }
            else
            {
                _logger.Error("HandleAsyncResult failed!");
                result.IsSuccess = false;
            }
            // Fired in every case, including the failure branch.
            FireAsyncResult(result);
        }

        /// <summary>
        /// Get recorded dialogs dismissed and clear
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAndClearDismissedAlertDialogs()
        {
            lock (dismissedAlertDialogs)
            {
                // The caller receives the existing list itself, and the field is pointed at a
                // fresh list, so later additions never reach the returned list.
                List<string> infoList = dismissedAlertDialogs;
                dismissedAlertDialogs = new List<string>();
                return infoList;
            }
        }

        /// <summary>
        /// Attach event handler
        /// </summary>
        /// <param name="handler"></param>
        public void AttachResultHandler(ResultHandler handler)
        {
            // Only the first handler is attached; later calls are ignored. Removing before adding
            // keeps a single copy of the handler on the shared static event when several instances
            // attach it.
            if (OnResultFired == null)
            {
                OnResultFired += handler;
                OnAsyncResultFired -= handler;
                OnAsyncResultFired += handler;
            }
        }

        public List<BrowserActionPlayer> BrowserActionPlayerCollection
		{
            get { return _browserActionPlayerCollection; }
            set { _browserActionPlayerCollection = value; }
		}
		

		/// <summary>
        /// Create most top BrowserActionRecorder
        /// </summary>
        public void AttachBrowserPlayer()
        {
            // Appending gives the new player the index equal to the count before the add, e.g. the
            // first player gets window index 0.
            BrowserActionPlayer browserPlayer = new BrowserActionPlayer();
            _browserActionPlayerCollection.Add(browserPlayer);
            browserPlayer.RegisterBrowserEvents();
        }


        /// <summary>
        /// Create BrowserActionRecorder of External Dialog
        /// </summary>
        public void AttachDialog(ExternalDialogForm dialog)
        {
            // The dialog is also registered in IEManager.UIContainers, the same list that TreeUtil
            // indexes by window index to reach a UI thread.
            IEManager.UIContainers.Add(dialog);
            BrowserActionPlayer browserPlayer = new BrowserActionPlayer();
            _browserActionPlayerCollection.Add(browserPlayer);
            browserPlayer.RegisterBrowserEvents();
        }

        /// <summary>
        /// Dettach the BrowserActionRecorder from ActionRecorder
        /// </summary>
        public void DetachBrowser(int windowIndex)
        {
            // Locked around the index lookup and removal; the overload taking a player does no
            // locking of its own.
            lock (_browserActionPlayerCollection)
            {
                if (windowIndex >= 0 && windowIndex < _browserActionPlayerCollection.Count)
                {
                    BrowserActionPlayer browserPlayer =
                        _browserActionPlayerCollection[windowIndex];
                    DetachBrowser(browserPlayer);
                }
                else
                {
                    // An out-of-range index only logs; nothing is removed.
                    _logger.Debug("ActionRecorder windowIndex overflow when detach browser " + windowIndex);
                }
            }

        }

        public void DetachBrowser(BrowserActionPlayer browserActionPlayer)
        {
            if (browserActionPlayer != null)
            {
                // Browser events are unregistered before the player leaves the list.
                browserActionPlayer.UnregisterBrowserEvents();
                _browserActionPlayerCollection.Remove(browserActionPlayer);
            }
        }

        public void HandleMessage(MessageBase message)
        {
            if (message is ActionBase)
            {
                RunAction(message as ActionBase);
            }
            else if (message is CommandBase)
            {
                ExecuteCommand(message as CommandBase);
            }
        }

        /// <summary>
        /// PlaybackMessage
        /// </summary>
        /// <param name="action"></param>
        private void RunAction(ActionBase action)
        {
            ResultBase result = new ResultBase();
            try
            {
                // A null action skips this block and ends in the failure result below; if the
                // extension returns true, its result is kept and the browser is not used.
                if (action != null)
                {
                    // allows the extensions to preprocess an action before it is played back; if the the preprocessAction
                    // method returns false, then we continue special playback through Internet Explorer
                    if (!ExtensionManager.OnPlayAction(action, ref result))
                    {
                        result = RunActionInBrowser(action);
                    }

                    _lastEvent = action;
                    FireResult(result);
                    // Returning here skips the failure path that follows the try block.
                    return;
                }
            }
            catch (System.Exception e)
            {
                _logger.Error(e);
            }
            // Reached only for a null action or a caught exception.
            result.IsSuccess = false;
            FireResult(result);
        }

        private ResultBase RunActionInBrowser(ActionBase action)
        {
            int index = action.WindowIndex;
            //browser already there
            if (index >= 0 && index < _browserActionPlayerCollection.Count)
            {
                return _browserActionPlayerCollection[index].RunAction(action);
            }
            else
            {
                //focus
                if (action is Focus && (action as Focus).Handle > 0)
                {
                    ResultBase retVal = new ResultBase();
                    retVal.Source = action;
                    action.Run();
                    return retVal;
                }
                else if (action is WindowClose)
                {
                    // A WindowClose for a window that has no player is answered at once with a
                    // result that carries only its Source.
                    return new ResultBase()
                    {
                        Source = action
                    };
                }
                else
                {
                    // Any other action with an unknown index waits for a new player. If none
                    // exists at that index after the wait (a negative index returns at once), the
                    // indexer throws and RunAction reports failure.
                    WaitForNewWindowOpened(index);
                    return _browserActionPlayerCollection[index].RunAction(action);
                }
            }
        }

        private void ExecuteCommand(CommandBase cmd)
        {
            ResultBase result = new ResultBase();
            result.Source = cmd;
            // Recorded before execution so HandleAsyncResult can find the command when its
            // asynchronous reply arrives.
            _lastCommand = cmd;
            try
            {
                // If an extension handles the command, cmd.Execute is not called and the
                // extension's result is used.
                if (!ExtensionManager.OnCommand(cmd, ref result))
                {
                    result = cmd.Execute();
                }
            }
            catch (Exception e)
            {
                _logger.Error("ExecuteCommand error: " + e.ToString());
                result.IsSuccess = false;
                result.ErrorMessage = e.Message;
            }

            // For async commands, the result built here is not fired, even one filled in by the
            // catch block; the outcome arrives later through HandleAsyncResult.
            if (cmd.Async)
            {
                _logger.Debug("Execute async command... ");
            }
            else
                FireResult(result);
        }

        /// <summary>
        /// In milliseconds, i.e. 10 seconds.
        /// </summary>
        private const int NewWindowTimeout = 10000;

        private void WaitForNewWindowOpened(int newWindowIndex)
        {
            DateTime end = DateTime.Now.AddMilliseconds(NewWindowTimeout);
            // Polls every 100 ms. For example, with one player and index 1, it waits until a
            // second player is attached or about 10 seconds pass, roughly 100 polls.
            while (newWindowIndex >= BrowserActionPlayerCollection.Count && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
        }

        public void FireResult(ResultBase result)
        {
            // Nothing happens when no handler is attached or the result is null.
            if (OnResultFired != null && result != null)
            {
                OnResultFired(result);
            }
        }

        public static void FireAsyncResult(ResultBase result)
        {
            if (OnAsyncResultFired != null && result != null)
            {
                OnAsyncResultFired(result);
            }
        }
    }
}
