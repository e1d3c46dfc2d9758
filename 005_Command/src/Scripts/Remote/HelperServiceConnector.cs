/*
 * Links the browser process to a helper service on the local machine through a SocketWrapper,
 * exchanging single-element XML Message strings. Init connects if needed and then registers the
 * browser by process ID, GUID, module name and type. If no connection is made, it calls
 * ConnectToOpenScript(0) instead. Incoming messages go to HandleMsg, which starts a connection on
 * a given port, replies with the window title, or answers a liveness check. Every outgoing message
 * is built by BuildMsg and sent only while a socket object exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Remote
{
    public class HelperServiceConnector
    {
        private static ILog _logger = LogManager.GetLogger(typeof(HelperServiceConnector));

        /// <summary>
        /// Both the root element name of every message and the substring HandleMsg looks for before
        /// parsing.
        /// </summary>
        private const string MSG = "Message";

        private const string SERVICE_ADDR = "localhost";
        /// <summary>
        /// Used only when the machine-level HELPER_SERVICE_PORT variable is not set.
        /// </summary>
        private const int SERVICE_PORT = 7979;

        private const string MODULE_NAME = "oracle.galdelix.scripting.modules.webdom";

        private const string START_CONNECTION = "StartConnection";

        private const string REG_BROWSER = "RegisterHelper";

        private const string GETHELPERTITLE = "GetHelperTitle";

        private const string CHECK_HELPER_ALIVE = "CheckHelperAlive";

        private const string SET_HELPER_ALIVE = "SetHelperAlive";

        public HelperServiceConnector()
        {
        }

        public void Init()
        {
            // Registration is sent only after a successful connection; without one, control goes
            // to ConnectToOpenScript with port 0.
            if( !IsConnected() ) {
                ConnectToService();
            }

            if( IsConnected() ) {
                RegisterBrowser();
            }
            else {
                // Start OpenScript Agent, will launch service if needed
                ConnectToOpenScript(0);
            }
        }

        /// <summary>
        /// Null when no connection has been attempted or the last attempt threw; IsConnected then
        /// reports false.
        /// </summary>
        private SocketWrapper _socket = null;

        private void ConnectToService()
        {
            try {
                // Service endpoint
                string servicePortVal = Environment.GetEnvironmentVariable("HELPER_SERVICE_PORT", EnvironmentVariableTarget.Machine);
                // The machine environment variable overrides the default port; a non-numeric value
                // makes Int32.Parse throw, which the catch turns into a null socket.
                if( servicePortVal != null ) {
                    _socket = new SocketWrapper(SERVICE_ADDR, Int32.Parse(servicePortVal));
                }
                else {
                    _socket = new SocketWrapper(SERVICE_ADDR, SERVICE_PORT);
                }                
                // Subscribed before Connect so that messages arriving as soon as the connection
                // opens are handled.
                _socket.OnNewMessage += new SocketWrapper.MessageHandler(HandleMsg);
                _socket.Connect();
            }
            catch( Exception ex ) {
                _logger.Error("ConnectToService error: " + ex.ToString());
                _socket = null;
            }
        }

        private bool IsConnected()
        {
            if( _socket == null ) {
                return false;
            }

            return _socket.IsConnected;
        }

        private void SendMsg(string msg)
        {
            // A null message from BuildMsg, or an empty one, is silently dropped.
            if( _socket != null && !String.IsNullOrEmpty(msg) ) {
                _socket.SendMessage(msg);
            }
        }

        private void HandleMsg(string msg)
        {
            // The index must be greater than 0, so "Message" has to appear after the first
            // character, as in a leading "<Message", which gives index 1; other strings are
            // ignored without parsing.
            if( !String.IsNullOrEmpty(msg) && msg.IndexOf(MSG) > 0 ) {
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities referenced by
                // the message.
                doc.XmlResolver = null;
                doc.LoadXml(msg);
                XmlNode root = doc.DocumentElement;
                if( root.Name.Equals(MSG) ) {
                    string name = root.Attributes["name"].Value;

                    // The final true makes the name comparison case-insensitive; unknown names are
                    // ignored.
                    if( String.Compare(START_CONNECTION, name, true) == 0 ) {
                        // ConnectToOpenScript ignores ports outside its accepted range.
                        int port = int.Parse(root.Attributes["port"].Value);
                        ConnectToOpenScript(port);
                    }
                    else if( String.Compare(GETHELPERTITLE, name, true) == 0 ) {
                        SetBrowserTitle();
                    }
                    else if( String.Compare(CHECK_HELPER_ALIVE, name, true) == 0 ) {
                        SetHelperAlive();
                    }
                }
            }
        }

        public void SetBrowserStatus(BrowserStatus status)
        {
            // The same identity fields are sent in the status, title and registration messages.
            string id = ToolBarUtil.GetProcessID().ToString();
            string guid = ToolBarUtil.GetBrowserGuid();      
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("browserId", id);
            dict.Add("guid", guid);
            dict.Add("moduleId", MODULE_NAME);
            dict.Add("browserType", "IE");
            // The status is sent as the enum member's name.
            dict.Add("helperStatus", status.ToString());
            string msg = BuildMsg("SetHelperStatus", dict);
            SendMsg(msg);
        }

        public void SetHelperAlive()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("alive", "true");
            string msg = BuildMsg(SET_HELPER_ALIVE, dict);
            SendMsg(msg);
        }

        public void SetBrowserTitle()
        {
            string title = BrowserUtil.GetWindowTitle(0);
            // Escaped here because BuildMsg inserts values into the XML unescaped.
            title = MessageXMLSerializer.EscapeString(title);

            string id = ToolBarUtil.GetProcessID().ToString();
            string guid = ToolBarUtil.GetBrowserGuid();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("browserId", id);
            dict.Add("guid", guid);
            dict.Add("moduleId", MODULE_NAME);
            dict.Add("browserType", "IE");
            dict.Add("helperTitle", title);
            string msg = BuildMsg("SetHelperTitle", dict);
            SendMsg(msg);
        }

        private void RegisterBrowser()
        {
            // id is the IE process ID (PID)
            string id = ToolBarUtil.GetProcessID().ToString();
            // The GUID and the process ID together identify this browser to the service.
            string guid = ToolBarUtil.GetBrowserGuid();

            Dictionary<string, string> dict = new Dictionary<string, string>();            
            dict.Add("browserId", id);
            dict.Add("guid", guid);
            dict.Add("moduleId", MODULE_NAME);
            dict.Add("browserType", "IE");

            string msg = BuildMsg(REG_BROWSER, dict);
            SendMsg(msg);
        }
                
        private void ConnectToOpenScript(int port)
        {
            // Accepts ports 0 through 65534; Init relies on 0 being accepted. Any other value does
            // nothing.
            if( port >= 0 && port < 65535 ) {
                // Set status to running
                SetBrowserStatus(BrowserStatus.Running);
                // Now attempt to connect to OpenScript
                OpenScriptController.Instance.ConnectOpenScript(port);
            }
        }

        private static string BuildMsg(string name, Dictionary<string, string> attributes)
        {
            // Returns null for a null name, a null dictionary or an empty one. Empty values are
            // skipped, and keys and values are inserted as they are. For example, name
            // SetHelperAlive with alive=true yields <Message name="SetHelperAlive" alive="true"/>.
            if( name != null && attributes != null && attributes.Count > 0 ) {
                StringBuilder msg = new StringBuilder();
                msg.Append("<" + MSG);
                msg.Append(" name=\"" + name + "\"");
                foreach( KeyValuePair<string, string> pair in attributes ) {
                    string key = pair.Key;
                    string val = pair.Value;
                    if(!String.IsNullOrEmpty(val))
                    {
                        msg.Append(" ");
                        msg.Append(key + "=\"" + val + "\"");                        
                    }
                }

                msg.Append("/>");

                return msg.ToString();
            }
            return null;
        }
    }
}
