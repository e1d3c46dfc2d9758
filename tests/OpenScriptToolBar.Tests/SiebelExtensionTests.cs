using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // A Siebel page in stubs/iexplore: its automation server (stubs/siebel, registered as Siebel's CAS class) is the page's
    // S_CAS object. The toolbar records; the Siebel extension (006) attached to the server when the page completed.
    public sealed class SiebelSession : IDisposable
    {
        public const string Applet = "SiebApplication(\"Sales\").SiebScreen(\"Accounts\").SiebApplet(\"Account Entry\")";
        private const string Objects = "<SiebApplication name=\"Sales\"><SiebScreen name=\"Accounts\"><SiebApplet name=\"Account Entry\" id=\"s_1_l\">"
            + "<SiebText name=\"Name\" id=\"s_1_1_1\" Value=\"Oracle\" IsEncrypted=\"false\"/><SiebText name=\"Password\" id=\"s_1_1_2\" Value=\"\" IsEncrypted=\"true\"/>"
            + "<SiebButton name=\"Save\" id=\"s_1_1_3\"/></SiebApplet></SiebScreen></SiebApplication>";
        private const string Page = "<html><head><title>Accounts</title></head><body>"
            + "<object id=\"S_CAS\" classid=\"clsid:1ADA75A9-D8A5-4377-B089-3C417E37098B\" data=\"objects.xml\"></object><div id=\"s_1_l\">"
            + "<input id=\"s_1_1_1\" type=\"text\" value=\"Oracle\"/><input id=\"s_1_1_2\" type=\"password\"/><button id=\"s_1_1_3\">Save</button></div>"
            + "<span id=\"s_2_1\" RN=\"Account\">Account</span></body></html>";

        public readonly ToolbarInIE IE;
        public readonly string SiebelPage, PlainPage;
        public readonly string Definitions;

        public SiebelSession()
        {
            IE = new ToolbarInIE("<html><body></body></html>", ToolbarInIE.Build("stubs/siebel") + "cascom.dll");
            string dir = Path.GetDirectoryName(IE.Page);
            File.WriteAllText(Path.Combine(dir, "objects.xml"), Objects);
            File.WriteAllText(SiebelPage = Path.Combine(dir, "siebel.html"), Page);
            File.WriteAllText(PlainPage = Path.Combine(dir, "plain.html"), "<html><body><a id=\"open\" href=\"siebel.html\" target=\"_blank\">Accounts</a></body></html>");
            IE.Post("ACTION_RECORD");
            Siebel(Message(10));
            IE.Act("navigate " + SiebelPage);
            Definitions = Await("msgid='32'");
        }

        public static string Message(int id, string body = "")
        {
            return "<SiebelFTMessage msgid='" + id + "' msguuid='u" + id + "'>" + body + "</SiebelFTMessage>";
        }

        // the next line from the toolbar that holds the text (null: none within 15 s)
        public string Await(string text)
        {
            string line;
            while ((line = IE.Next()) != null && !line.Contains(text))
            {
            }
            return line;
        }

        // sends the IDE's lines, then TestConnection: the Siebel messages that the toolbar sends before it answers that
        public List<string> Siebel(params string[] lines)
        {
            foreach (string line in lines)
                IE.Post(line);
            IE.Post("TestConnection");
            List<string> got = new List<string>();
            for (string line; (line = IE.Next()) != IdeConnection.EmptyResult && line != null; )
            {
                if (line.StartsWith("<SiebelFTMessage"))
                    got.Add(line);
            }
            return got;
        }

        // the answer to a GetProperty of the Name field once it is the expected one (the page goes on on its own thread)
        public string AnswerBecomes(string expected)
        {
            string answer = null;
            for (int i = 0; i < 40 && answer != expected; i++, Thread.Sleep(250))
                answer = string.Join("\n", Siebel(Message(21, "<Name>Value</Name><ODS>" + Applet + ".SiebText(\"Name\")</ODS>")));
            return answer;
        }

        public void Dispose()
        {
            IE.Dispose();
        }
    }

    [Collection("IE")]
    public class SiebelExtensionTests : IClassFixture<SiebelSession>
    {
        private const string Name = SiebelSession.Applet + ".SiebText(\"Name\")";
        private const string NotConnected = "<SiebelFTMessage msgid='30' msguuid='u21' ><Code>-1</Code><Error>Not connected to Siebel Application</Error><Results></Results></SiebelFTMessage>";
        private readonly SiebelSession _s;

        public SiebelExtensionTests(SiebelSession session)
        {
            _s = session;
        }

        private static string M(int id, string body = "")
        {
            return SiebelSession.Message(id, body);
        }

        private static string Result(int id, string value)
        {
            return "<SiebelFTMessage msgid='30' msguuid='u" + id + "' ><Code>0</Code><Error></Error><Results>" + value + "</Results></SiebelFTMessage>";
        }

        [Fact]
        public void PageWithTheServerSendsItsObjectDefinitions()
        {
            Assert.StartsWith("<SiebelFTMessage msgid='32' msguuid='' ><CAS><![CDATA[<ObjectDefinitions><Class name=\"SiebApplication\">", _s.Definitions);
            Assert.Contains("<Class name=\"SiebText\"><Property name=\"name\"/><Property name=\"Value\"/><Property name=\"IsEncrypted\"/>", _s.Definitions);
        }

        [Fact]
        public void UserActionOnAnObjectIsRecordedWithItsProperties()
        {
            _s.IE.Act("type #s_1_1_2 secret");
            Assert.Equal("<SiebelFTMessage msgid='1' msguuid='' ><ODS><![CDATA[" + SiebelSession.Applet + ".SiebText(\"Password\")]]></ODS><Action>SetText</Action>"
                + "<Params><Value type='array'><Value type='string'>secret</Value></Value></Params><Properties IsEncrypted=\"true\"/></SiebelFTMessage>", _s.Await("msgid='1'"));
        }

        [Fact]
        public void WebRecorderLeavesTheServersElementsToTheServer()
        {
            // the button is the server's (an s_ id without RN, OT or UN); the span has a repository name and is the web recorder's
            _s.IE.Act("click #s_1_1_3");
            _s.IE.Act("click #s_2_1");
            List<string> before = new List<string>();
            string line;
            while ((line = _s.IE.Next()) != null && !(line.StartsWith("<Message name=\"Click\"") && line.Contains("value=\"s_2_1\"")))
                before.Add(line);
            Assert.NotNull(line);
            Assert.DoesNotContain(before, l => l.Contains("value=\"s_1_1_3\""));
            Assert.Contains(before, l => l.Contains(".SiebButton(\"Save\")]]></ODS><Action>Click</Action>"));
        }

        [Fact]
        public void StopRecordingStopsTheServersRecorderAndStartRecordingStartsIt()
        {
            // RECORDING sets the extension's status back without starting the server's recorder
            Assert.Empty(_s.Siebel(M(11), M(14, "<Status>RECORDING</Status>")));
            _s.IE.Act("click #s_1_1_1");
            Thread.Sleep(500);
            Assert.Empty(_s.Siebel(M(10)));
            _s.IE.Act("click #s_1_1_3");
            Assert.Contains(".SiebButton(\"Save\")]]></ODS><Action>Click</Action><Params></Params></SiebelFTMessage>", _s.Await("msgid='1'"));
        }

        [Fact]
        public void PausedExtensionAnswersNothing()
        {
            try
            {
                Assert.Empty(_s.Siebel(M(14, "<Status>PAUSE</Status>"), M(22, "<ODS>" + SiebelSession.Applet + "</ODS>")));
            }
            finally
            {
                _s.Siebel(M(14, "<Status>RECORDING</Status>"));
            }
        }

        [Fact]
        public void PlaybackInvokesMethodsAndStopPlaybackSilencesTheAnswers()
        {
            try
            {
                // stopped, the extension answers nothing; playing back, it does
                Assert.Equal(new[] { Result(20, ""), Result(21, "<Value type='string'>Acme+Inc</Value>") }, _s.Siebel(
                    M(11),
                    M(21, "<Name>Value</Name><ODS>" + Name + "</ODS>"),
                    M(12, "<Timeout>5000</Timeout>"),
                    M(20, "<ODS>" + Name + "</ODS><Action>SetText</Action><Params><Value type='string'>Acme+Inc</Value></Params>"),
                    M(21, "<Name>Value</Name><ODS>" + Name + "</ODS>"),
                    M(13),
                    M(21, "<Name>Value</Name><ODS>" + Name + "</ODS>")));
            }
            finally
            {
                _s.Siebel(M(10));
            }
        }

        [Fact]
        public void GetDataAnswersWithTheRowsOfTheObject()
        {
            string answer = Assert.Single(_s.Siebel(M(22, "<ODS>" + SiebelSession.Applet + "</ODS>")));
            Assert.StartsWith("<SiebelFTMessage msgid='30' msguuid='u22' ><Code>0</Code><Error></Error><Results><Value type='array'><Value type='array'><Value type='string'>Name</Value>", answer);
            Assert.EndsWith("<Value type='array'><Value type='string'>Save</Value><Value type='string'></Value></Value></Value></Results></SiebelFTMessage>", answer);
        }

        [Fact]
        public void GetPropertiesAnswersWithTheRecordedProperties()
        {
            Assert.Equal(new[] { "<SiebelFTMessage msgid='31' msguuid='u24' ><Properties><IsEncrypted>true</IsEncrypted></Properties></SiebelFTMessage>" },
                _s.Siebel(M(24, "<ODS>" + SiebelSession.Applet + ".SiebText(\"Password\")</ODS>")));
        }

        [Fact]
        public void GetAtPointAnswersWithTheObjectUnderTheMouse()
        {
            try
            {
                _s.Siebel("ACTION_CAPTURE");
                _s.IE.Act("hover #s_1_1_3");
                Thread.Sleep(500);
                Assert.Equal("<SiebelFTMessage msgid='31' msguuid='' ><Properties><ODS>" + SiebelSession.Applet + ".SiebButton(\"Save\")</ODS></Properties></SiebelFTMessage>",
                    string.Join("\n", _s.Siebel(M(23, "<X>10</X><Y>10</Y>"))));
            }
            finally
            {
                _s.Siebel("ACTION_STOP", "ACTION_RECORD");
            }
        }

        [Fact]
        public void ClosingTheWindowLetsTheServerGo()
        {
            try
            {
                _s.IE.Act("navigate " + _s.PlainPage);
                _s.IE.Act("click #open");
                Assert.NotNull(_s.Await("msgid='32'"));
                _s.IE.Act("window 1");
                _s.IE.Act("close");
                Assert.Equal(NotConnected, _s.AnswerBecomes(NotConnected));
            }
            finally
            {
                _s.IE.Act("window 0");
                _s.IE.Act("navigate " + _s.SiebelPage);
                _s.Await("msgid='32'");
            }
        }

        [Fact]
        public void PageWithoutTheServerLetsItGo()
        {
            try
            {
                _s.IE.Act("navigate " + _s.PlainPage);
                Assert.Equal(NotConnected, _s.AnswerBecomes(NotConnected));
            }
            finally
            {
                _s.IE.Act("navigate " + _s.SiebelPage);
                _s.Await("msgid='32'");
            }
        }
    }

    // The IDE's Close: the extension sends nothing more on this connection.
    [Collection("IE")]
    public class SiebelCloseTests
    {
        [Fact]
        public void CloseEndsTheExtensionsAnswers()
        {
            using (var s = new SiebelSession())
            {
                string getData = SiebelSession.Message(22, "<ODS>" + SiebelSession.Applet + "</ODS>");
                Assert.Single(s.Siebel(getData));
                Assert.Empty(s.Siebel(SiebelSession.Message(99), getData));
            }
        }
    }

    // The IDE's Siebel messages as the extension reads them.
    public class SiebelMessageTests
    {
        [Fact]
        public void InvokeMethodKeepsNestedArgumentArrays()
        {
            // siebelFT.invokeAction(id, ods, action, Siebel_Tokenize(...), "a b&"): an array among the arguments
            var invoke = (SMInvokeMethod)SiebelMessage.fromXml("<SiebelFTMessage msgid='20' msguuid='u'><ODS>o</ODS><Action>A</Action><Params><Value type='array'>"
                + "<Value type='array'><Value type='int'>1</Value><Value type='bool'>True</Value></Value><Value type='string'>a+b%26</Value></Value></Params></SiebelFTMessage>");
            Assert.Equal(new object[] { new object[] { 1, true }, "a b&" }, invoke.Args);
        }
    }
}
