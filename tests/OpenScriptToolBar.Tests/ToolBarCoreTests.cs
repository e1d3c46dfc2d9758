using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // The toolbar's core: the IDE's messages and the line framing of its sockets.
    public class ToolBarCoreTests
    {
        [Fact]
        public void PathOfAnIdeMessageHoldsItsNodesAndNoMore()
        {
            var path = MessageXMLSerializer.Load("<Message name=\"Click\"><Path><Node type=\"window\"><Attribute name=\"index\" value=\"0\"/></Node>"
                + "<Node type=\"element\"><Attribute name=\"tag\" value=\"A\"/></Node></Path></Message>").Path;
            Assert.Equal(DOMPathNode.NodeType.window, path.Type);
            Assert.Equal("0", path.Attributes["index"]);
            Assert.Equal(DOMPathNode.NodeType.element, path.Next.Type);
            Assert.Equal("A", path.Next.Attributes["tag"]);
            Assert.Null(path.Next.Next);
        }

        [Fact]
        public void EscapeStringEscapesEachCharacterOnce()
        {
            Assert.Equal("a&lt;b &amp; &quot;c&quot;&gt;", MessageXMLSerializer.EscapeString("a<b & \"c\">"));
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
    }
}
