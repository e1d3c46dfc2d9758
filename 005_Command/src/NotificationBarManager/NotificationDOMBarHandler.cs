/*
 * Carries out notification bar requests and answers each non-null one with a result. HandleMessage
 * looks up the bar for the request's window index, and only when the bar exists and its window is
 * visible does it perform the click, menu selection or text read chosen by the request's subclass.
 * The result starts as a failure that points back at the request, and it is sent through
 * OpenScriptController whether or not any action ran.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.NotificationBarManager
{
    public class DOMNotificationBarHandler
    {
        private static DOMNotificationBarHandler _instance = null;

        private DOMNotificationBarHandler()
        { 
            
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(DOMNotificationBarHandler));

        public static DOMNotificationBarHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DOMNotificationBarHandler();
                }

                return _instance;
            }
        }

        public void HandleMessage(HandleNotificationBarMessage setting)
        {
            // A null request returns without sending any result.
            if (setting == null)
                return;

            Int32 windowIndex = setting.WindowIndex;

            ResultBase resultObj = new ResultBase();
            resultObj.Source = setting;
            resultObj.IsSuccess = false;

            IENotificationBar bar = IENotificationBar.GetNotificationBar(windowIndex);
            // A missing or hidden bar leaves IsSuccess false with no error message, and that
            // result is still sent.
            if(bar != null && Win32API.IsWindowVisible(bar._notificationBarHandle)){
                //click
                if (setting is HandleNotificationBarButtonMessage)
                {
                    HandleNotificationBarButtonMessage buttonSetting = setting as HandleNotificationBarButtonMessage;
                    // A button name takes precedence; ButtonIndex is used only when the name is
                    // null or empty.
                    if (!String.IsNullOrEmpty(buttonSetting.Button))
                    {
                        resultObj.IsSuccess = bar.clickButton(buttonSetting.Button);
                        if (!resultObj.IsSuccess)
                            resultObj.ErrorMessage = "Error in finding button: "+buttonSetting.Button;
                    }
                    else
                    {
                        resultObj.IsSuccess = bar.clickButton(buttonSetting.ButtonIndex);
                        if (!resultObj.IsSuccess)
                            resultObj.ErrorMessage = "Error in finding button index: "+buttonSetting.ButtonIndex;
                    }
                
                }
                //select
                else if (setting is HandleNotificationBarSelectOptionMessage)
                {
                    HandleNotificationBarSelectOptionMessage selectSetting = setting as HandleNotificationBarSelectOptionMessage;
                    // Names are used only when both button and menu names are set; otherwise both
                    // indexes are used, e.g. Button "Open" with an empty Menu falls back to
                    // ButtonIndex and MenuIndex.
                    if (!String.IsNullOrEmpty(selectSetting.Button) && !String.IsNullOrEmpty(selectSetting.Menu))
                    {
                        resultObj.IsSuccess = bar.selectOption(selectSetting.Button, selectSetting.Menu);
                        if (!resultObj.IsSuccess)
                            resultObj.ErrorMessage = "Error in finding button name: "+selectSetting.Button+" and Menu: "+selectSetting.Menu;
                    }
                    else
                    {
                        resultObj.IsSuccess = bar.selectOption(selectSetting.ButtonIndex, selectSetting.MenuIndex);
                        if (!resultObj.IsSuccess)
                            resultObj.ErrorMessage = "Error in finding button index: "+selectSetting.ButtonIndex+" and Menu index: "+selectSetting.MenuIndex; 
                    }

                }
                //gettext
                else if (setting is HandleNotificationBarGetTextMessage)
                {
                    // Text reads always report success; a request of any other subclass matches no
                    // branch and is answered with the initial failure result.
                    string text = bar.getText();
                    resultObj.IsSuccess = true;
                    resultObj.Result.Add("text", text);
                }
            }
            
            OpenScriptController.Instance.SendMessage(resultObj);
        }
    }
}
