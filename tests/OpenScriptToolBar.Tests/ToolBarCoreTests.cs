using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // The toolbar's core: the settings the IDE sends, the line framing of its sockets, its resources.
    public class ToolBarCoreTests
    {
        [Fact]
        public void SettingsMessageSetsFlagsAndBugWorkaroundsAndIsHandedOn()
        {
            var received = new List<string>();
            GlobalSettings.SettingsReceivedHandler handler = (name, value) => received.Add(name + "=" + value);
            GlobalSettings.OnSettingsReceived += handler;
            try
            {
                string message = "<Settings><Setting name=\"CaptureHTML\" value=\"true\"/>"
                    + "<Setting name=\"BugWorkaround\" value=\"BUG19561738, BUG1\"/>"
                    + "<Setting name=\"BrowserLogLevel\" value=\"DEBUG\"/></Settings>";
                Assert.True(GlobalSettings.IsSettingsMessage(message));
                Assert.False(GlobalSettings.IsSettingsMessage("<Identification name=\"ADFTable\"/>"));

                GlobalSettings.HandleSettingsMessage(message);

                Assert.True(GlobalSettings.IsCaptureHTML);
                Assert.True(GlobalSettings.BugWorkaround("BUG19561738"));
                Assert.False(GlobalSettings.BugWorkaround("BUG2"));
                Assert.Equal(new[] { "CaptureHTML=true", "BugWorkaround=BUG19561738, BUG1", "BrowserLogLevel=DEBUG" }, received);

                GlobalSettings.HandleSettingsMessage("<Settings><Setting name=\"CaptureHTML\" value=\"false\"/></Settings>");
                Assert.False(GlobalSettings.IsCaptureHTML);
            }
            finally
            {
                GlobalSettings.OnSettingsReceived -= handler;
            }
        }

        [Fact]
        public void SocketWrapperSendsAndReceivesOneMessageALine()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var socket = new SocketWrapper("localhost", port);
            var received = new List<string>();
            var gotTwo = new ManualResetEvent(false);
            socket.OnNewMessage += msg => { lock (received) { received.Add(msg); if (received.Count == 2) gotTwo.Set(); } };
            socket.Connect();
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                var reader = new StreamReader(peer.GetStream(), Encoding.UTF8);
                var writer = new StreamWriter(peer.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };

                Assert.True(socket.IsConnected);
                socket.SendMessage("<Message name=\"Result\"><DocumentTree>a\r\nb</DocumentTree></Message>");
                Assert.Equal("<Message name=\"Result\"><DocumentTree>a&#xD;&#xA;b</DocumentTree></Message>", reader.ReadLine());

                writer.Write("ACTION_RECORD\n<Message name=\"GetAttribute\"/>\n");
                Assert.True(gotTwo.WaitOne(5000));
                Assert.Equal(new[] { "ACTION_RECORD", "<Message name=\"GetAttribute\"/>" }, received);
            }
            listener.Stop();
        }

        [Fact]
        public void ToolbarResourcesLoad()
        {
            var assembly = typeof(SocketWrapper).Assembly;
            var toolbar = new ResourceManager("Oracle.GALDELIX.OpenScript.IEToolBar.OpenScriptToolBar", assembly);
            Assert.IsAssignableFrom<Image>(toolbar.GetObject("btnConnection.Image"));

            var strings = new ResourceManager("Oracle.GALDELIX.OpenScript.IEToolBar.Resources.OSToolBarResources", assembly);
            Assert.Equal("Idle", strings.GetString("OSToolBar_Idle"));
            Assert.Contains("function webdom_convertJsObjectToBHOAcceptableObject(", strings.GetString("ConvertJsObjectToBHOAcceptableObject"));
        }
    }
}
