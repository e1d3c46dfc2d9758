using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Remote
{
    /// <summary>
    /// The link to the OpenScript IDE: a socket to localhost on the port that the helper service hands out
    /// (StartConnection). Each line received is raised as OnMessage; messages go back one a line.
    /// </summary>
    public class OpenScriptController
    {
        private static ILog _logger = LogManager.GetLogger(typeof(OpenScriptController));
        private const string OPENSCRIPT_ADDR = "localhost";

        private static OpenScriptController _instance;
        private static readonly object _locker = new object();

        private SocketWrapper _socket;
        private bool _initialized;

        public delegate void MessageHandler(string message);
        public event MessageHandler OnMessage;

        public delegate void OnOpenScriptConnected();
        public event OnOpenScriptConnected onOSConnected;

        public static OpenScriptController Instance
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new OpenScriptController();
                    }
                    return _instance;
                }
            }
        }

        private OpenScriptController()
        {
        }

        public bool IsInitialized
        {
            get { return _initialized; }
        }

        public bool IsConnected
        {
            get { return _socket != null && _socket.IsConnected; }
        }

        /// <summary>
        /// Initializes the controller for the browser window hWnd; the connection is made by ConnectOpenScript.
        /// </summary>
        public void Initialize(int hWnd)
        {
            _initialized = true;
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnProcessExit);
            _logger.Debug("OpenScriptController initialized for browser window " + hWnd);
        }

        /// <summary>
        /// Connects to the IDE on localhost:port. Port 0 means the helper service gave no IDE port.
        /// </summary>
        public void ConnectOpenScript(int port)
        {
            if (port <= 0)
            {
                _logger.Warn("No OpenScript port to connect to.");
                return;
            }
            if (IsConnected)
            {
                return;
            }

            SocketWrapper socket = new SocketWrapper(OPENSCRIPT_ADDR, port);
            socket.OnNewMessage += new SocketWrapper.MessageHandler(HandleMessage);
            socket.OnDisconnected += delegate { HandleDisconnected(socket); };
            // set before the reader starts, so that the replies to the IDE's first lines have a socket to go to
            _socket = socket;
            try
            {
                socket.Connect();
            }
            catch (Exception e)
            {
                _socket = null;
                _logger.Error("Connect to OpenScript on port " + port + " failed.", e);
                return;
            }
            _logger.Info("Connected to OpenScript on port " + port);

            ExtensionManager.OnConnected();
            OnOpenScriptConnected handler = onOSConnected;
            if (handler != null)
            {
                handler();
            }
        }

        public void SendMessage(string message)
        {
            SocketWrapper socket = _socket;
            if (socket == null || !socket.IsConnected)
            {
                _logger.Debug("Not connected, message dropped: " + message);
                return;
            }
            socket.SendMessage(message);
        }

        public void SendMessage(MessageBase message)
        {
            if (message == null)
            {
                return;
            }
            SendMessage(MessageXMLSerializer.Save(MessageData.Create(message)));
        }

        private void HandleMessage(string message)
        {
            MessageHandler handler = OnMessage;
            if (handler != null)
            {
                handler(message);
            }
        }

        /// <summary>
        /// The IDE closed the connection: the extensions hear it before the controller lets the socket go.
        /// The helper service may hand out a new port later (StartConnection).
        /// </summary>
        private void HandleDisconnected(SocketWrapper socket)
        {
            if (_socket != socket)
            {
                return;
            }
            _logger.Info("Disconnected from OpenScript.");
            ExtensionManager.OnBeforeDisconnected();
            _socket = null;
        }

        /// <summary>
        /// The end of the browser process: the extensions hear of the disconnection before the socket is closed,
        /// then they are terminated.
        /// </summary>
        private void OnProcessExit(object sender, EventArgs e)
        {
            SocketWrapper socket = _socket;
            if (socket != null && socket.IsConnected)
            {
                ExtensionManager.OnBeforeDisconnected();
                _socket = null;
                socket.Close();
            }
            ExtensionManager.Terminate();
        }
    }
}
