using System;
using SHDocVw;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension {
    public class SiebelFTToolbarExtension : IToolbarExtension
    {
        public static Guid Siebel_GUID = new Guid("{0BFB3679-E7BE-4826-B3AC-9B525F6B3140}");
        public const string Siebel_NAME = "Siebel";
        
        #region IToolbarExtension Members
        
        // ID is a unique identifier for the toolbar extension   
        #region ID
        public Guid ID
        {
            get { return SiebelFTToolbarExtension.Siebel_GUID; }
        }
        #endregion
        
        //Name is used in multiple places:
        //1. Obviously, if the toolbar extension is shown in a listbox of the available extensions,
        //   it is shown by the extension name. (You might or might not want to show the button)
        //2. The toolbar extension name will be used as the Object Identifier.
        //   So it should make sense and clearly indicate what the extension is about.
        #region Name
        public string Name
        {
            get { return SiebelFTToolbarExtension.Siebel_NAME; }
        }
        #endregion

        ///<summary>
	    /// Initialize() will be called when the extension is loaded.
	    ///</summary>
        #region Initialize
        public void Initialize(ExtensionManager manager)
        {
            SiebelManager.Initialize(manager);
        }
        #endregion

        
        ///<summary>
		/// Terminate() is called from Extensionmanager Destructor.
        /// Each extension can do some cleanup here.
	    ///</summary>
        #region Terminate
        public void Terminate()
        {


        }
        #endregion

        // OnPageComplete is called when a page has fully loaded.
        #region OnPageComplete
        public void OnPageComplete(IWebBrowser2 browser, IHTMLDocument2 doc)
        {
            SiebelManager.OnPageComplete(browser, doc);
        }

        #endregion

        public void OnQuit(IWebBrowser2 browser)
        {
            SiebelManager.OnQuit(browser);
        }

        #region OnBeforeNavigate
        public void OnBeforeNavigate(string url, bool isTop, string framename)
        {

        }
        #endregion

        // OnBeforeCreateAction is called when a new action object is to be created.
        // In here you can disable certain actions or make them better match your needs.
        #region OnBeforeCreateAction
        public bool OnBeforeCreateAction(Guid extensionGUID, string extensionName, IHTMLElement src, Type actionType)
        {
            return SiebelManager.IsSiebelElement(src, actionType);
        }
        #endregion

        public bool OnMessage(string msg)
        {
            return SiebelManager.OnMessage(msg);
        }

        public void OnConnected()
        {
            SiebelManager.OnConnected();
        }

        public void OnBeforeDisconnected()
        {
            SiebelManager.OnBeforeDisconnect();
        }

        #region OnStatusChanged
        public void OnStatusChanged(IEManager.BHOStatus status)
        {
            
        }
        #endregion

        #region OnCommand
        public bool OnCommand(CommandBase command, ref ResultBase result)
        {
            return false;
        }
        #endregion
        
        #region OnPlayAction
        public bool OnPlayAction(ActionBase action, ref ResultBase result)
        {
            return false;
        }
        #endregion

        #endregion
    }
}
