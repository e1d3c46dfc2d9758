using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Settings
{
    /// <summary>
    /// GlobalSettings holds the settings sent by the IDE, as
    /// &lt;Settings&gt;&lt;Setting name="CaptureHTML" value="true"/&gt;...&lt;/Settings&gt;.
    /// A flag Is{Name} is set by the setting {Name}; BugWorkaround takes a comma separated list of bug ids.
    /// Every setting is also handed to OnSettingsReceived (BrowserLogLevel, BrowserLogPath, ...).
    /// </summary>
    public static class GlobalSettings
    {
        public const string SettingsTag = "Settings";
        public const string SettingTag = "Setting";
        public const string NameAttr = "name";
        public const string ValueAttr = "value";
        public const string BugWorkaroundSetting = "BugWorkaround";

        private static ILog _logger = LogManager.GetLogger(typeof(GlobalSettings));
        private static List<string> _bugWorkarounds = new List<string>();

        public delegate void SettingsReceivedHandler(string name, string value);
        public static event SettingsReceivedHandler OnSettingsReceived;

        public static bool IsCaptureHTML;
        public static bool IsCaptureScreenShot;
        public static bool IsCaptureURL;
        public static bool IsBrowserHide;
        public static bool IsForceToUseFireEvent;
        public static bool IsRecordMouseClick;
        public static bool IsAutoDismissAlert;
        public static bool IsLogJavaScriptError;
        public static bool IsLogJSEvent;

        public static bool BugWorkaround(string bugId)
        {
            lock (_bugWorkarounds)
            {
                return _bugWorkarounds.Contains(bugId);
            }
        }

        public static bool IsSettingsMessage(string message)
        {
            XmlElement root = LoadRoot(message);
            return root != null && root.Name.Equals(SettingsTag);
        }

        public static void HandleSettingsMessage(string message)
        {
            XmlElement root = LoadRoot(message);
            if (root == null || !root.Name.Equals(SettingsTag))
            {
                return;
            }

            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement setting = node as XmlElement;
                if (setting == null || !setting.Name.Equals(SettingTag) || !setting.HasAttribute(NameAttr))
                {
                    continue;
                }

                string name = setting.GetAttribute(NameAttr);
                string value = setting.GetAttribute(ValueAttr);
                ApplySetting(name, value);

                SettingsReceivedHandler handler = OnSettingsReceived;
                if (handler != null)
                {
                    handler(name, value);
                }
            }
        }

        private static void ApplySetting(string name, string value)
        {
            bool flag = string.Compare(value, "true", true) == 0;
            switch (name)
            {
                case "CaptureHTML": IsCaptureHTML = flag; break;
                case "CaptureScreenShot": IsCaptureScreenShot = flag; break;
                case "CaptureURL": IsCaptureURL = flag; break;
                case "BrowserHide": IsBrowserHide = flag; break;
                case "ForceToUseFireEvent": IsForceToUseFireEvent = flag; break;
                case "RecordMouseClick": IsRecordMouseClick = flag; break;
                case "AutoDismissAlert": IsAutoDismissAlert = flag; break;
                case "LogJavaScriptError": IsLogJavaScriptError = flag; break;
                case "LogJSEvent": IsLogJSEvent = flag; break;
                case BugWorkaroundSetting:
                    lock (_bugWorkarounds)
                    {
                        _bugWorkarounds.Clear();
                        foreach (string id in value.Split(','))
                        {
                            if (id.Trim().Length > 0)
                            {
                                _bugWorkarounds.Add(id.Trim());
                            }
                        }
                    }
                    break;
            }
            _logger.Debug("Setting " + name + "=" + value);
        }

        private static XmlElement LoadRoot(string message)
        {
            if (string.IsNullOrEmpty(message) || message.IndexOf("<" + SettingsTag) < 0)
            {
                return null;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(message)));
            }
            catch (Exception ex)
            {
                _logger.Debug("Settings format error.", ex);
                return null;
            }
            return doc.DocumentElement;
        }
    }
}
