/*
 * Dispatches each text message from the IDE. Exact control strings from ControlMessages answer a
 * connection or browser query, or switch the toolbar status or recorder mode. The capture prefix
 * sets capture status and module, and stop or invalid-browser resets the toolbar to idle. Any
 * other text is offered to extensions first, then tried as settings, identification, URL filter or
 * global script, and finally parsed into a message object that is raised through OnMessageParsed.
 */
using System;
using System.CodeDom.Compiler;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;

using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Core
{
    /// <summary>
    /// StringMessageHandler parse string messages to web dom object.
    /// </summary>
    class StringMessageHandler
    {
        public delegate void MessageParsedHandler(MessageBase message);
        public event MessageParsedHandler OnMessageParsed;
        static ILog _logger = LogManager.GetLogger(typeof(StringMessageHandler));

        /// <summary>
        /// OnMessage is triggered when a message is received from IDE.
        /// </summary>
        /// <param name="message">Input String Message</param>
        public void OnMessage(string message)
        {
            if (ControlMessages.TestConnection.Equals(message))
            {
                //just test the connection
                ResultBase result = new ResultBase();
                // An empty result serves as the acknowledgement of a connection test.
                OpenScriptController.Instance.SendMessage(result);
            }
            else if (ControlMessages.QueryBrowser.Equals(message))
            {
                // Replies with this process's ID as plain text.
                OpenScriptController.Instance.SendMessage(ToolBarUtil.GetProcessID().ToString());
            }
            else if (ControlMessages.Record.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.RECORD;
            }
            else if (ControlMessages.RecordUserAction.Equals(message))
            {
                ActionRecorder.RecorderMode = RecorderModeType.UserAction;
            }
            else if (ControlMessages.RecordHTTPRequest.Equals(message))
            {
                ActionRecorder.RecorderMode = RecorderModeType.HttpRequest;
            }
            else if (ControlMessages.Playback.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.PLAYBACK;
            }
            else if (ControlMessages.CaptureObjectTest.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.CAPTURE_IS_OBJECTTEST;
            }
            else if (ControlMessages.CaptureTableTest.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.CAPTURE_IS_TABLE_TEST;
            }
            else if (ControlMessages.CaptureXmlTest.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.CAPTURE_IS_XML_TEST;
            }
            else if (ControlMessages.CaptureObjectDetailsView.Equals(message))
            {
                IEManager.Status = IEManager.BHOStatus.CAPTURE_IS_OBJECT_DETAILS_VIEW;
            }
            else if (message.IndexOf(ControlMessages.Capture) == 0)
            {
                // The specific capture constants above share this prefix, so they must be tested
                // first or they would land here. The module is the text after the prefix and one
                // separator: "ACTION_CAPTURE:forms" (a 14-character prefix) gives Substring(15) =
                // "forms", and the bare prefix gives "".
                IEManager.Status = IEManager.BHOStatus.CAPTURE;
                IEManager.Module = message.Length > ControlMessages.Capture.Length ? message.Substring(ControlMessages.Capture.Length + 1) : "";
            }
            else if (ControlMessages.Stop.Equals(message) || ControlMessages.InvalidBrowser.Equals(message))
            {
                // Stop and invalid-browser share one reset: page scripts are removed, status
                // returns to idle and logging is set up again.
                GlobalJS.RemoveAllScripts();
                IEManager.Status = IEManager.BHOStatus.IDLE;
                _logger.Debug("all script detached." + GlobalJS.IsEnabled);
                Logger.SetupLog();
            }
            else if (ExtensionManager.Instance.Extensions != null)
            {
                // An extension that handles the text returns true, which stops further parsing;
                // otherwise the text gets the same parsing as when no extensions are loaded.
                if (ExtensionManager.OnMessage(message))
                {
                    return;
                }
                ParseMessage(message);
            }
            else
            {
                ParseMessage(message);
            }
        }

        /// <summary>
        /// Tries each loader's recognizer in turn and hands the text to the first one that claims
        /// it, so this order decides the winner when more than one would match.
        /// </summary>
        private void ParseMessage(string message)
        {
            if (GlobalSettings.IsSettingsMessage(message))
            {
                GlobalSettings.HandleSettingsMessage(message);
            }
            else if (Identifications.IsIdentification(message))
            {
                Identifications.LoadIdentification(message);
            }
            else if (URLModifier.IsURLFilter(message))
            {
                URLModifier.Load(message);
            }
            else if (GlobalJS.isGlobalJS(message))
            {
                GlobalJS.Load(message);
            }
            else
            {
                MessageBase webDomMessage = null;
                try
                {
                    webDomMessage = MessageBuilder.LoadMessageFromString(message);
                }
                catch (Exception e)
                {
                    // A parse failure is only logged; the text is then dropped, as is a null
                    // result.
                    _logger.Debug("parse message error.", e);
                }
                if (webDomMessage == null) return;
                NotifyMessageParsed(webDomMessage);
            }
        }

        private void NotifyMessageParsed(MessageBase message)
        {
            // Raises the event synchronously on the caller's thread.
            OnMessageParsed(message);
        }
    }
}
