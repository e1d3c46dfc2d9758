using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Remote
{
    /// <summary>
    /// A TCP connection that carries one message a line (UTF-8, '\n'); CR and LF inside a message
    /// are written as &#xD; and &#xA;. Each line received is handed to OnNewMessage from a reader thread.
    /// </summary>
    public class SocketWrapper
    {
        private static ILog _logger = LogManager.GetLogger(typeof(SocketWrapper));
        private static readonly Encoding _encoding = new UTF8Encoding(false);

        private string _host;
        private int _port;
        private TcpClient _client;
        private Stream _stream;
        private volatile bool _connected;
        private readonly object _sendLock = new object();

        public delegate void MessageHandler(string msg);
        public event MessageHandler OnNewMessage;

        public delegate void DisconnectedHandler();
        public event DisconnectedHandler OnDisconnected;

        public SocketWrapper(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        public void Connect()
        {
            _client = new TcpClient(_host, _port);
            _stream = _client.GetStream();
            _connected = true;
            Thread reader = new Thread(ReadMessages);
            reader.IsBackground = true;
            reader.Start();
            _logger.Debug("Connected to " + _host + ":" + _port);
        }

        public void SendMessage(string msg)
        {
            if (msg == null || !IsConnected)
            {
                return;
            }

            byte[] bytes = _encoding.GetBytes(msg.Replace("\r", "&#xD;").Replace("\n", "&#xA;") + "\n");
            try
            {
                lock (_sendLock)
                {
                    _stream.Write(bytes, 0, bytes.Length);
                    _stream.Flush();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Send to " + _host + ":" + _port + " failed, closing.", e);
                Close();
            }
        }

        public void Close()
        {
            _connected = false;
            TcpClient client = _client;
            if (client != null)
            {
                client.Close();
            }
        }

        private void ReadMessages()
        {
            try
            {
                StreamReader reader = new StreamReader(_stream, _encoding);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    MessageHandler handler = OnNewMessage;
                    if (handler == null || line.Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        handler(line);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Message handling failed: " + line, e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Connection to " + _host + ":" + _port + " ended.", e);
            }
            Close();
            DisconnectedHandler disconnected = OnDisconnected;
            try
            {
                if (disconnected != null)
                {
                    disconnected();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Disconnection handling failed.", e);
            }
        }
    }
}
