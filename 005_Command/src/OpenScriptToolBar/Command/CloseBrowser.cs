/*
 * Defines a browser action that ends the browser by killing processes. Below browser major version
 * 8 it kills the current process. Otherwise it kills the root process, found by the ID from
 * ToolBarUtil, and then the process returned by BrowserUtil.GetBrowserProcess, logging each one
 * first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    internal class CloseBrowser : BrowserAction
    {
        private static ILog _logger = log4net.LogManager.GetLogger(typeof(CloseBrowser));
        public const string ActionName = "CloseBrowser";

        public override string Name
        {
            get { return ActionName; }
        }

        public override void Run()
        {
            if (BrowserUtil.GetBrowserMajorVersion() < 8)
            {
                // In this case only the process running this code is killed.
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                List<Process> processes = new List<Process>();
                try
                {
                    Process rootProcess = Process.GetProcessById((int)ToolBarUtil.GetProcessID());
                    processes.Add(rootProcess);
                }
                catch (Exception e)
                {
                    // If the root process cannot be found, the error is logged and only the
                    // browser process is killed.
                    _logger.Error("Error getting root process", e);
                }
                processes.Add(BrowserUtil.GetBrowserProcess());
                foreach (Process process in processes)
                {
                    _logger.Info("CloseBrowser.Run killing processName:" + process.ProcessName + ", pid:" + process.Id + ", MachineName:" + process.MachineName + ", SessionId:" + process.SessionId);
                    process.Kill();
                }
            }
        }
    }
}
