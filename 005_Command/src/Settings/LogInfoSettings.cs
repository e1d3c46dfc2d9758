/*
 * Keeps the browser log level and log path received from global settings and applies them to
 * log4net. Init hooks the settings-received event and two status-change handlers. A received level
 * or path is stored at once but applied only when the status is PLAYBACK. Otherwise it is applied
 * by the status-change handlers, which act only in PLAYBACK or IDLE.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Logger = Oracle.GALDELIX.OpenScript.IEToolBar.Util.Logger;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Settings
{
    class LogInfoSettings
    {
        private static ILog _logger = LogManager.GetLogger(typeof(LogInfoSettings));

        /// <summary>
        /// Setting names compared with the name passed to HandleSettingReceived.
        /// </summary>
        public const string BrowserLogLevel = "BrowserLogLevel";
        public const string BrowserLogPath = "BrowserLogPath";

        public enum LogLevels
        {
            NONE,
            DEBUG,
            INFO,
            WARN,
            ERROR            
        }

        /// <summary>
        /// log4net numeric level matching LogLevel; HandleLogLevelChanged uses it to build the root
        /// logger's level.
        /// </summary>
        public static int levelInt;
        public static string LogPath="";
        public static LogLevels LogLevel = LogLevels.INFO;
        /// <summary>
        /// Must run once before settings arrive; calling it again registers every handler again, so
        /// each event would run them more than once.
        /// </summary>
        public static void Init()
        {
            GlobalSettings.OnSettingsReceived += new GlobalSettings.SettingsReceivedHandler(HandleSettingReceived);
            IEManager.Instance.OnStatusChanged += new IEManager.StatusChangedHandler(HandleLogLevelChanged);
            IEManager.Instance.OnStatusChanged += new IEManager.StatusChangedHandler(HandleLogPathChanged);
        }

        public static void HandleSettingReceived(string name, string value)
        {
            if (name.Equals(BrowserLogLevel))
            {
                // Matching is exact and case-sensitive: "debug", "INFO" or any unknown text all
                // select the Info level.
                switch (value)
                {
                    case "DEBUG":
                        levelInt = Level.Debug.Value;
                        LogLevel = LogLevels.DEBUG;
                        break;
                    case "ERROR":
                        levelInt = Level.Error.Value;
                        LogLevel = LogLevels.ERROR;
                        break;
                    case "WARN":
                        levelInt = Level.Warn.Value;
                        LogLevel = LogLevels.WARN;
                        break;
                    case "NONE":
                        levelInt = Level.Off.Value;
                        LogLevel = LogLevels.NONE;
                        break;
                    default:
                        levelInt = Level.Info.Value;
                        LogLevel = LogLevels.INFO;
                        break;
                }
                // During recording or idle the value is only stored; it takes effect when a status
                // change runs HandleLogLevelChanged while the status is PLAYBACK or IDLE.
                if (IEManager.Status == IEManager.BHOStatus.PLAYBACK)
                {
                    HandleLogLevelChanged();
                }
            }
            else if (name.Equals(BrowserLogPath))
            {
                LogPath = value;
                if (IEManager.Status == IEManager.BHOStatus.PLAYBACK)
                {
                    HandleLogPathChanged();
                }
            }
        }
        public static void HandleLogPathChanged()
        {
            // Rebuilds the log setup, which picks up the stored LogPath, only in PLAYBACK or IDLE.
            if (IEManager.Status == IEManager.BHOStatus.PLAYBACK || IEManager.Status == IEManager.BHOStatus.IDLE)
                Logger.SetupLog();
        }
        public static void HandleLogLevelChanged()
        {
            if (IEManager.Status == IEManager.BHOStatus.PLAYBACK || IEManager.Status == IEManager.BHOStatus.IDLE)
            {
                // The Off level is handled by a full log setup instead of by setting the root
                // level.
                if (levelInt == Level.Off.Value)
                {
                    Logger.SetupLog();
                }
                else
                {
                    Hierarchy hierarchy = LogManager.GetRepository() as Hierarchy;
                    // Sets the root logger's threshold; the level name is the enum's text, e.g.
                    // "WARN" with log4net's Warn value.
                    hierarchy.Root.Level = new Level(levelInt, LogLevel + "");
                }
            }
        }
    }
}
