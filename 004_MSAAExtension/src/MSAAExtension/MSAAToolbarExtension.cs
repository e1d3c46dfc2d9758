/*
 * Connects MSAA handling to the toolbar's extension interface. It claims commands and actions
 * whose AppType starts with "Acc" (ignoring case): commands are rebuilt from their message text by
 * MessageBuilder and executed, and actions go to MSAAActionPlayer. CaptureObject commands are
 * handled too, when the capture command reports itself supported. A completed page starts the MSAA
 * recorder, and status changes update static recording and capture flags that other code reads
 * through static properties. The boolean returns report whether this extension handled the call.
 */
using System;

using SHDocVw;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Player;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Recorder;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Command;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension
{
    public class MSAAToolbarExtension : IToolbarExtension
    {
        /// <summary>
        /// Fixed identifier returned by ID, shared by every instance.
        /// </summary>
        public static Guid MSAA_GUID = new Guid("46ED5184-5587-4c19-A04A-70C632F8F469");
        public const string MSAA_NAME = "MSAA";

        /// <summary>
        /// Static, so they are shared by all instances. Only OnStatusChanged writes them.
        /// </summary>
        private static bool _isRecording = false;
        private static bool _isCapture = false;



        #region IToolbarExtension成员

        /// <summary>
        /// ActiveX element tag names.
        /// </summary>
        public static string[] ActiveXTags = { "object", "applet", "embed" };

        public Guid ID
        {
            get
            {
                return MSAA_GUID;
            }
        }

        public string Name
        {
            get
            {
                return MSAA_NAME;
            }
        }

        public static bool IsRecording
        {
            get { return _isRecording; }
        }

        public static bool IsCapture
        {
            get { return _isCapture; }
        }

        /// <summary>
        /// Is activeX element or not.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsActiveXElement(IHTMLElement element)
        {
            // Tag names are compared ignoring case, and a null element gives false.
            // MSAAObject.IsActiveX and OnBeforeCreateAction both rely on this test.
            if (element != null)
            {
                string tagName = element.tagName;
                foreach (string tag in ActiveXTags)
                {
                    if (String.Compare(tagName, tag, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Initialize(ExtensionManager manager)
        {
            // the MSAA message table registers "SelectNode" into the toolbar's one: before the IDE's first message
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Util.MessageBuilder).TypeHandle);
        }

        public bool OnBeforeCreateAction(Guid extensionGUID, string extensionName, IHTMLElement src, Type actionType)
        {
            // True only for an ActiveX element reported by the WebDOM extension. Any other
            // extension GUID or a null source gives false.
            if (src != null && extensionGUID.Equals(OpenScriptToolBar.WebDOM_GUID))
            {
                if (IsActiveXElement(src))
                {
                    return true;
                }
            }
            return false;
        }

        public void OnBeforeDisconnected()
        {
        }

        public void OnBeforeNavigate(string url, bool isTop, string framename)
        {
        }

        public void OnConnected()
        {
        }

        public bool OnMessage(string msg)
        {
            return false;
        }

        public void OnPageComplete(IWebBrowser2 browser, IHTMLDocument2 doc)
        {
            // Called for each completed page, with the browser and its document.
            MSAAActionRecorder.StartRecorder(browser, doc);
        }

        public void OnQuit(IWebBrowser2 browser)
        {
        }

        public void OnStatusChanged(IEManager.BHOStatus status)
        {
            // Both flags come from the same status, so at most one is true. Any other status
            // clears both.
            _isRecording = (status == IEManager.BHOStatus.RECORD);
            _isCapture = (status == IEManager.BHOStatus.CAPTURE);
        }

        public void Terminate()
        {
        }
        #endregion

        #region ICommandListener成员

        public bool OnCommand(CommandBase command, ref ResultBase result)
        {
            if (command != null)
            {
                if (command.AppType.StartsWith("Acc", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Any exception, including a null from a message that does not build a
                        // CommandBase, is written into the incoming result object, so callers must
                        // pass a non-null result.
                        CommandBase accCmd = Util.MessageBuilder.CreateMessageInstance(command.Message) as CommandBase;
                        result = accCmd.Execute();
                    }
                    catch (Exception ex)
                    {
                        result.IsSuccess = false;
                        result.ErrorMessage = ex.Message;
                    }
                    // Source is set on both the success and failure paths before the command is
                    // reported as handled.
                    result.Source = command;
                    return true;
                }
                //capture object
                if (String.Compare(command.Name, "CaptureObject", true) == 0)
                {
                    // Creating the command and calling IsSupported happen outside the try block,
                    // so their exceptions reach the caller. An unsupported capture falls through
                    // and returns false.
                    CaptureObjectCommand capObjCmd = Util.MessageBuilder.CreateMessageInstance(command.Message) as CaptureObjectCommand;
                    if (capObjCmd.IsSupported())
                    {
                        try
                        {
                            result = capObjCmd.Execute();
                        }
                        catch (Exception ex)
                        {
                            result.IsSuccess = false;
                            result.ErrorMessage = ex.Message;
                        }
                        result.Source = command;
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region IActionListener成员

        public bool OnPlayAction(ActionBase action, ref ResultBase result)
        {
            if (action != null && action.AppType.StartsWith("Acc", StringComparison.OrdinalIgnoreCase))
            {
                // The player's result replaces the caller's result.
                result = MSAAActionPlayer.RunAction(action);
                return true;
            }
            return false;
        }
        #endregion
    }
}
