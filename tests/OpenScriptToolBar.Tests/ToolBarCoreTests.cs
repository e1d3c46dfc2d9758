using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // The toolbar's core: the IDE's messages and the results on the wire, the line framing of its sockets, its resources.
    // (MessageBuilder's registry is written by the extensions as they load: the singletons' collection)
    [Collection("Singletons")]
    public class ToolBarCoreTests
    {
        [Fact]
        public void IdeMessageBecomesItsCommandOrActionWithItsFields()
        {
            var command = Assert.IsType<GetAttributeCommand>(MessageBuilder.LoadMessageFromString(
                "<Message name=\"GetAttribute\"><Parameter WindowIndex=\"1\" DocumentIndex=\"2\" tag=\"INPUT\" type=\"text\" index=\"3\" AttrName=\"value\"/></Message>"));
            Assert.Equal(1, command.WindowIndex);
            Assert.Equal(2, command.DocumentIndex);
            Assert.Equal("INPUT", command.Tag);
            Assert.Equal("text", command.Type);
            Assert.Equal(3, command.INDEX);
            Assert.False(command.Async);

            var setText = Assert.IsType<SetText>(MessageBuilder.LoadMessageFromString(
                "<Message name=\"SetText\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\" tag=\"INPUT\" index=\"0\" value=\"abc\"/></Message>"));
            Assert.Equal("abc", setText.Value);

            Assert.Null(MessageBuilder.LoadMessageFromString("<Message name=\"NoSuchCommand\"/>"));
        }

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
        public void ResultGoesOnTheWireWithItsSourceAndValues()
        {
            var command = (GetAttributeCommand)MessageBuilder.LoadMessageFromString("<Message name=\"GetAttribute\"><Parameter WindowIndex=\"0\"/></Message>");
            var result = new ResultBase { Source = command };
            result.Result.Add("GetAttribute", "abc");
            Assert.Equal("<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter Source=\"GetAttribute\" /><Parameter IsSuccess=\"True\" /><Parameter GetAttribute=\"abc\" /></Message>",
                MessageXMLSerializer.Save(MessageData.Create(result)));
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
