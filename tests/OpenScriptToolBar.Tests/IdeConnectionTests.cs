using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // The toolbar's connection as the toolbar starts it (IEManager.InitializeController): the helper service, played here on
    // the helper port (7979: Mono has no machine environment for HELPER_SERVICE_PORT), hands out the port of the IDE, played
    // here too. The toolbar's singletons and the fixed port allow one such connection a process (ToolbarExtensions holds it).
    public class IdeConnection : IDisposable
    {
        public const string EmptyResult = "<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter IsSuccess=\"True\" /></Message>";
        // the attributes naming the browser in the helper-service messages
        public static readonly string Browser = "browserId=\"" + Process.GetCurrentProcess().Id + "\" moduleId=\"oracle.galdelix.scripting.modules.webdom\" browserType=\"IE\"";
        public static readonly string Running = "<Message name=\"SetHelperStatus\" " + Browser + " helperStatus=\"Running\"/>";
        public static readonly string Idle = "<Message name=\"SetHelperStatus\" " + Browser + " helperStatus=\"Idle\"/>";

        public Peer HelperService;
        public Peer Ide;
        public string Registration;
        public string StatusOnStart;

        public IdeConnection()
        {
            // BrowserUtil reads IE's version from the registry, which Mono keeps in files
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "openscript-tests-registry"));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer", "Version", "11.0.9600.16428");

            TcpListener listener = null;
            for (DateTime end = DateTime.Now.AddSeconds(120); listener == null; Thread.Sleep(500))
            {
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, 7979);
                    listener.Start();
                }
                catch (SocketException)
                {
                    listener = null;
                    if (DateTime.Now > end) throw;
                }
            }
            IEManager.Instance.InitializeController(0);
            HelperService = new Peer(listener.AcceptTcpClient());
            listener.Stop();
            Registration = HelperService.Read();
            StatusOnStart = StartConnection();
        }

        // hands out a new IDE port through the helper service, accepts the toolbar's connection there; returns the status it sent
        public string StartConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HelperService.Write("<Message name=\"StartConnection\" port=\"" + ((IPEndPoint)listener.LocalEndpoint).Port + "\"/>");
            string status = HelperService.Read();
            Ide = new Peer(listener.AcceptTcpClient());
            listener.Stop();
            return status;
        }

        public void Dispose()
        {
            Ide.Dispose();
            HelperService.Dispose();
        }
    }

    public class Peer : IDisposable
    {
        private readonly TcpClient _client;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;

        public Peer(TcpClient client)
        {
            _client = client;
            _client.ReceiveTimeout = 10000;
            _reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
        }

        public string Read()
        {
            return _reader.ReadLine();
        }

        public void Write(string line)
        {
            _writer.WriteLine(line);
        }

        // sends the lines and waits until the toolbar has handled them: it handles a connection's lines in order
        public void Send(params string[] lines)
        {
            foreach (string line in lines)
                Write(line);
            Write("TestConnection");
            Assert.Equal(IdeConnection.EmptyResult, Read());
        }

        public void Dispose()
        {
            _client.Close();
        }
    }

    [Collection("Singletons")]
    public class IdeConnectionTests
    {
        private readonly IdeConnection _connection;

        public IdeConnectionTests(ToolbarExtensions extensions)
        {
            _connection = extensions.Connection;
        }

        [Fact]
        public void ToolbarRegistersWithTheHelperServiceAndConnectsToThePortItHandsOut()
        {
            Assert.Equal("<Message name=\"RegisterHelper\" " + IdeConnection.Browser + "/>", _connection.Registration);
            Assert.Equal(IdeConnection.Running, _connection.StatusOnStart);
            Assert.True(OpenScriptController.Instance.IsConnected);
        }

        [Fact]
        public void HelperServiceGetsTheTitleAndTheSignOfLife()
        {
            _connection.HelperService.Write("<Message name=\"GetHelperTitle\"/>");
            Assert.Equal("<Message name=\"SetHelperTitle\" " + IdeConnection.Browser + "/>", _connection.HelperService.Read());
            _connection.HelperService.Write("<Message name=\"CheckHelperAlive\"/>");
            Assert.Equal("<Message name=\"SetHelperAlive\" alive=\"true\"/>", _connection.HelperService.Read());
        }

        [Fact]
        public void TestConnectionIsAnsweredWithAnEmptyResult()
        {
            _connection.Ide.Write("TestConnection");
            Assert.Equal(IdeConnection.EmptyResult, _connection.Ide.Read());
        }

        [Fact]
        public void QueryBrowserIsAnsweredWithTheBrowserProcessId()
        {
            _connection.Ide.Write("QUERY_BROWSER");
            Assert.Equal(Process.GetCurrentProcess().Id.ToString(), _connection.Ide.Read());
        }

        [Fact]
        public void CommandIsExecutedAndItsResultComesBackAsOneLine()
        {
            _connection.Ide.Write("<Message name=\"GetAttribute\"><Parameter WindowIndex=\"0\" tag=\"INPUT\" type=\"text\" index=\"0\" AttrName=\"value\"/></Message>");
            Assert.Equal("<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter Source=\"GetAttribute\" /><Parameter IsSuccess=\"True\" /></Message>", _connection.Ide.Read());
        }

        [Fact]
        public void CommandThatThrowsIsAnsweredWithItsError()
        {
            _connection.Ide.Write("<Message name=\"ExecJavaScript\"><Parameter WindowIndex=\"3\"/></Message>");
            string reply = _connection.Ide.Read();
            Assert.StartsWith("<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter Source=\"ExecJavaScript\" /><Parameter IsSuccess=\"False\" /><Parameter ErrorMessage=\"", reply);
        }

        [Fact]
        public void RecordAndStopSetTheStatusAndTellTheHelperService()
        {
            _connection.Ide.Send("ACTION_RECORD");
            Assert.True(IEManager.IsRecording);
            Assert.Equal(IdeConnection.Running, _connection.HelperService.Read());

            _connection.Ide.Send("ACTION_STOP");
            Assert.True(IEManager.IsIdle);
            Assert.Equal(IdeConnection.Idle, _connection.HelperService.Read());
        }

        [Fact]
        public void CaptureTakesItsModuleFromTheToken()
        {
            _connection.Ide.Send("ACTION_CAPTURE_adf");
            Assert.True(IEManager.IsCapturing);
            Assert.Equal("adf", IEManager.Module);
            Assert.Equal(IdeConnection.Running, _connection.HelperService.Read());

            _connection.Ide.Send("ACTION_CAPTURE");
            Assert.Equal("", IEManager.Module);

            _connection.Ide.Send("ACTION_STOP");
            Assert.Equal(IdeConnection.Idle, _connection.HelperService.Read());
        }

        [Fact]
        public void RecorderModeFollowsTheIde()
        {
            _connection.Ide.Send("RecordHTTPRequest");
            Assert.Equal(RecorderModeType.HttpRequest, ActionRecorder.RecorderMode);
            _connection.Ide.Send("RecordUserAction");
            Assert.Equal(RecorderModeType.UserAction, ActionRecorder.RecorderMode);
        }

        [Fact]
        public void SettingsSetFlagsAndBugWorkaroundsAndAreHandedOn()
        {
            var received = new List<string>();
            GlobalSettings.SettingsReceivedHandler handler = (name, value) => received.Add(name + "=" + value);
            GlobalSettings.OnSettingsReceived += handler;
            try
            {
                _connection.Ide.Send("<Settings><Setting name=\"CaptureHTML\" value=\"true\"/>"
                    + "<Setting name=\"BugWorkaround\" value=\"BUG19561738, BUG1\"/>"
                    + "<Setting name=\"BrowserLogLevel\" value=\"WARN\"/></Settings>");
                Assert.True(GlobalSettings.IsCaptureHTML);
                Assert.True(GlobalSettings.BugWorkaround("BUG19561738"));
                Assert.False(GlobalSettings.BugWorkaround("BUG2"));
                Assert.Equal(new[] { "CaptureHTML=true", "BugWorkaround=BUG19561738, BUG1", "BrowserLogLevel=WARN" }, received);

                _connection.Ide.Send("<Settings><Setting name=\"CaptureHTML\" value=\"false\"/></Settings>");
                Assert.False(GlobalSettings.IsCaptureHTML);
            }
            finally
            {
                GlobalSettings.OnSettingsReceived -= handler;
            }
        }

        [Fact]
        public void FlexMessagesSetTheFlexRecording()
        {
            _connection.Ide.Send("<FlexFTMessage msgid=\"100\"><environment>flex environment</environment></FlexFTMessage>",
                "<FlexFTMessage msgid=\"101\"><Status>RECORDING</Status></FlexFTMessage>");
            Assert.True(ExtensionManager.IsFlexSupportEnabled());

            _connection.Ide.Send("<FlexFTMessage msgid=\"101\"><Status>STOPPED</Status></FlexFTMessage>");
            Assert.False(ExtensionManager.IsFlexSupportEnabled());
        }

        [Fact]
        public void AResultThatFailsToGoOutDoesNotStopTheOnesAfterIt()
        {
            IEManager.Instance.OnResultFired(new ResultBase { JsObject = new JsObject() });
            IEManager.Instance.OnResultFired(new ResultBase());
            Assert.Equal(IdeConnection.EmptyResult, _connection.Ide.Read());
        }

        [Fact]
        public void ExtensionsHearTheIdeLeaveAndComeBack()
        {
            var extension = new ConnectionListener();
            int connected = 0;
            OpenScriptController.OnOpenScriptConnected handler = () => connected++;
            ExtensionManager.Instance.Extensions.Add(extension);
            OpenScriptController.Instance.onOSConnected += handler;
            try
            {
                _connection.Ide.Dispose();
                Assert.True(SpinWait.SpinUntil(() => extension.Events.Count == 1, 10000));
                Assert.False(OpenScriptController.Instance.IsConnected);

                Assert.Equal(IdeConnection.Running, _connection.StartConnection());
                Assert.True(SpinWait.SpinUntil(() => extension.Events.Count == 2, 10000));
                Assert.Equal(new[] { "OnBeforeDisconnected", "OnConnected" }, extension.Events);
                Assert.Equal(1, connected);
                _connection.Ide.Send();
            }
            finally
            {
                OpenScriptController.Instance.onOSConnected -= handler;
                ExtensionManager.Instance.Extensions.Remove(extension);
            }
        }

        private class ConnectionListener : IToolbarExtension
        {
            public readonly List<string> Events = new List<string>();
            public Guid ID { get { return Guid.Empty; } }
            public string Name { get { return "listener"; } }
            public void Initialize(ExtensionManager manager) { }
            public void Terminate() { Events.Add("Terminate"); }
            public void OnPageComplete(SHDocVw.IWebBrowser2 browser, mshtml.IHTMLDocument2 doc) { }
            public void OnBeforeNavigate(string url, bool isTop, string framename) { }
            public void OnQuit(SHDocVw.IWebBrowser2 browser) { }
            public bool OnBeforeCreateAction(Guid extensionGUID, string extensionName, mshtml.IHTMLElement src, Type actionType) { return false; }
            public bool OnMessage(string msg) { return false; }
            public void OnStatusChanged(IEManager.BHOStatus status) { }
            public void OnConnected() { Events.Add("OnConnected"); }
            public void OnBeforeDisconnected() { Events.Add("OnBeforeDisconnected"); }
            public bool OnCommand(Oracle.GALDELIX.OpenScript.IEToolBar.Command.CommandBase command, ref ResultBase result) { return false; }
            public bool OnPlayAction(Oracle.GALDELIX.OpenScript.IEToolBar.Actions.ActionBase action, ref ResultBase result) { return false; }
        }
    }
}
