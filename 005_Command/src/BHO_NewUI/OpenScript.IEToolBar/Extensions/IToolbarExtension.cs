/*
 * Defines the contract a toolbar extension fulfils: an id and a name, the lifecycle pair
 * Initialize (given the ExtensionManager) and Terminate, and callbacks for page loads, navigation,
 * quitting, action creation, messages, status changes and connection. Callbacks returning bool
 * hand a decision back to the caller, and OnCommand and OnPlayAction can also replace the result
 * through their ref parameter.
 */
using System;
using System.Windows.Forms;
using SHDocVw;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Extensions
{
    public interface IToolbarExtension
    {
        Guid ID { get; }
        string Name { get; }

        /// <summary>
        /// Initialize the extension
        /// </summary>
        /// <param name="manager"></param>
        void Initialize(ExtensionManager manager);

        void Terminate();

        void OnPageComplete(IWebBrowser2 browser, IHTMLDocument2 doc);
        void OnBeforeNavigate(String url, bool isTop, string framename);

        void OnQuit(IWebBrowser2 browser);
        bool OnBeforeCreateAction(Guid extensionGUID, string extensionName, IHTMLElement src, System.Type actionType);

        bool OnMessage(string msg);
        void OnStatusChanged(Oracle.GALDELIX.OpenScript.IEToolBar.Core.IEManager.BHOStatus status);
        void OnConnected();
        void OnBeforeDisconnected();

        bool OnCommand(Command.CommandBase command, ref Result.ResultBase result);
        bool OnPlayAction(Actions.ActionBase action, ref Result.ResultBase result);
    }
}
