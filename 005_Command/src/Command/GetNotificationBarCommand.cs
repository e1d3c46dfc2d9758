/*
 * Checks whether the browser window for WindowIndex currently shows a notification bar. It looks
 * up the window handle, displays the window and makes its tab active, then scans the child windows
 * returned by IENotificationBar.GetChildren for one whose window class is "Frame Notification
 * Bar". IsSuccess is true only when such a child is found.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

using HWND = System.IntPtr;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetNotificationBarCommand : CommandBase
    {
        public const string ActionName = "GetNotificationBar";
        protected Dictionary<string, string> _result;
        protected static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetNotificationBarCommand));


        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        public override Result.ResultBase Execute()
        {

            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;
            WebBrowserClass iEBrowser;
            HWND iEHandle;
            BrowserUtil.TryGetBrowserAndHandle(WindowIndex, out iEBrowser, out iEHandle);
            Win32API.DisplayWindow(iEHandle.ToInt32());
            BrowserUtil.SetActiveTab(iEHandle, WindowIndex);
            var notificationBar = IENotificationBar.GetChildren(iEHandle);
            foreach (var hndl in notificationBar) 
            {
                string className = Win32API.GetWindowClass(hndl);

                // The class name is compared ignoring case, and the first match ends the scan with
                // success.
                if (String.Compare(className, "Frame Notification Bar", true) == 0)
                {
                    result.IsSuccess = true;
                    return result;

                }                

            }
            

            // Reaching this line means no child matched, so IsSuccess is still false.
            return result;

        }
    }
}
