using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // Recording as users run it: ACTION_RECORD, then what the user does in the page comes to the IDE as one line an action.
    [Collection("IE")]
    public class RecordingTests : IClassFixture<RecordingTests.Session>
    {
        private const string Page = "<!DOCTYPE html><html><head><title>Rec</title></head><body>"
            + "<input id=\"q\" type=\"text\" value=\"\"/><input id=\"c\" type=\"checkbox\"/>"
            + "<select id=\"s\"><option>one</option><option value=\"2\">two</option></select>"
            + "<button id=\"go\" type=\"button\">Go</button><button id=\"skip\" type=\"button\">Skip</button>"
            + "<button id=\"alert\" type=\"button\">Alert</button><button id=\"adf\" type=\"button\">ADF</button><script>document.getElementById('alert')"
            + ".addEventListener('click', function () { alert('hello there'); }, false); var adf = document.getElementById('adf');"
            + "adf.attachEvent('onclick', function () { webdom_record(adf, 'click', ['a%20b'], 'adf', 'adfButton', ''); });</script></body></html>";

        // an ADF page script of the IDE's: it has the toolbar ignore what is done on #skip and leaves #adf, a component, to
        // the page's script (webdom_record)
        private const string AdfScript = "<GlobalJS moduleId=\"oracle.galdelix.scripting.modules.adf\">"
            + "function isDOMActionIgnored(element, type) { return element.id == 'skip'; }"
            + "function isADFComponentRecorded(element, e) { return element.id == 'adf'; }"
            + "function ADFUnescapeString(s) { return unescape(s); }</GlobalJS>";

        public class Session : IDisposable
        {
            public readonly ToolbarInIE IE = new ToolbarInIE(Page);
            public readonly string First;

            public Session()
            {
                IE.Post("<Settings><Setting name=\"AutoDismissAlert\" value=\"true\"/></Settings>");
                IE.Post(AdfScript);
                IE.Post("ACTION_RECORD");
                First = Recorded.Expect(IE, "name=\"Navigate\"");
            }

            public void Dispose()
            {
                IE.Dispose();
            }
        }

        private readonly Session _session;
        private readonly ToolbarInIE _ie;

        public RecordingTests(Session session)
        {
            _session = session;
            _ie = session.IE;
        }

        [Fact]
        public void RecordingStartsWithTheCurrentPage()
        {
            Assert.Contains("<Parameter WindowIndex=\"0\" /><Parameter Title=\"Rec\" /><Parameter Url=\"" + new Uri(_ie.Page).AbsoluteUri + "\" />", _session.First);
        }

        [Fact]
        public void AClickIsRecordedOnceWithItsWindowAndPath()
        {
            _ie.Act("click #go");
            string click = Recorded.Expect(_ie, "<Message name=\"Click\">");
            Assert.StartsWith("<Message name=\"Click\"><Parameter AppType=\"HTML\" /><Parameter WindowIndex=\"0\" /><Path><Node type=\"window\"><Attribute name=\"index\" value=\"0\" /><Attribute name=\"title\" value=\"Rec\" /></Node>", click);
            Assert.Contains("<Node type=\"element\"><Attribute name=\"tag\" value=\"BUTTON\" /><Attribute name=\"id\" value=\"go\" />", click);
            // the page is in IE11 mode: both the attached handler and the DOM listener see the click; one line is recorded
            _ie.Act("click #c");
            string check = _ie.Next();
            Assert.Contains("<Message name=\"Check\"><Parameter AppType=\"HTML\" /><Parameter WindowIndex=\"0\" /><Parameter Checked=\"True\" />", check);
            Assert.Contains("<Attribute name=\"id\" value=\"c\" /><Attribute name=\"type\" value=\"checkbox\" />", check);
        }

        [Fact]
        public void TypingIsRecordedAsSetTextWithTheValue()
        {
            _ie.Act("type #q abc");
            Assert.Contains("<Attribute name=\"id\" value=\"q\" />", Recorded.Expect(_ie, "name=\"SetText\"", "<Parameter value=\"abc\" />"));
        }

        [Fact]
        public void ChoosingAnOptionIsRecordedAsSelect()
        {
            _ie.Act("select #s two");
            string select = Recorded.Expect(_ie, "<Message name=\"Select\">");
            Assert.Contains("<Attribute name=\"optionIndex\" value=\"1\" /><Attribute name=\"optionText\" value=\"two\" /><Attribute name=\"optionValue\" value=\"2\" />", select);
            Assert.Contains("<Attribute name=\"id\" value=\"s\" />", select);
        }

        [Fact]
        public void EnterIsRecordedAsEnterPressed()
        {
            _ie.Act("key #q Enter");
            Assert.Contains("<Attribute name=\"id\" value=\"q\" />", Recorded.Expect(_ie, "<Message name=\"EnterPressed\">"));
        }

        [Fact]
        public void ADoubleClickIsRecordedAfterItsClicks()
        {
            _ie.Act("dblclick #go");
            Assert.Contains("<Attribute name=\"id\" value=\"go\" />", Recorded.Expect(_ie, "<Message name=\"DoubleClick\">"));
        }

        [Fact]
        public void ThePageScriptOfAModuleHasActionsIgnored()
        {
            _ie.Act("click #skip");
            _ie.Act("click #go");
            string click = Recorded.Expect(_ie, "<Message name=\"Click\">");
            Assert.Contains("value=\"go\"", click);
        }

        [Fact]
        public void APageScriptRecordsACustomActionOfAModulesComponentWithItsArrayOfParameters()
        {
            _ie.Act("click #adf");
            string custom = Recorded.Expect(_ie, "<Message name=\"Custom_click\">");
            Assert.Contains("<Identification name=\"adfButton\" />", custom);
            Assert.Contains("<CustomAttriubte value=\"a b\" />", custom);
        }

        [Fact]
        public void ARecordingAfterAStopRecordsAgain()
        {
            Recorded.Enter(_ie, "ACTION_STOP");
            _ie.Post(AdfScript);
            Recorded.Enter(_ie, "ACTION_RECORD");
            _ie.Act("click #go");
            Assert.Contains("value=\"go\"", Recorded.Expect(_ie, "<Message name=\"Click\">"));
        }

        [Fact]
        public void AnAlertIsDismissedAndItsTextKeptWhenAutoDismissAlertIsSet()
        {
            _ie.Act("click #alert");
            // the click's line goes before the page's click handler runs: the next action's line comes after it
            _ie.Act("click #go");
            Recorded.Expect(_ie, "<Message name=\"Click\">", "value=\"go\"");
            _ie.Post("<Message name=\"GetDismissedAlertDialog\"><Parameter WindowIndex=\"0\"/></Message>");
            Assert.Contains("<Parameter param1=\"hello there\" />", Recorded.Expect(_ie, "<Parameter Source=\"GetDismissedAlertDialog\" />"));
        }
    }

    // What the browser does while recording: pages, filtered URLs, HTTP requests, closing
    [Collection("IE")]
    public class BrowserRecordingTests
    {
        private const string Page = "<html><head><title>One</title></head><body><a id=\"l\" href=\"two.html?a=b\">two</a>"
            + "<form action=\"two.html\"><input id=\"q\" name=\"q\" value=\"x\"/><input id=\"send\" type=\"submit\"/></form><button id=\"open\">Open</button>"
            + "<script>document.getElementById('open').attachEvent('onclick', function () { window.open('frames.html'); });</script></body></html>";

        private static ToolbarInIE Start(params string[] lines)
        {
            ToolbarInIE ie = new ToolbarInIE(Page);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(ie.Page), "two.html"), "<html><head><title>Two</title></head><body></body></html>");
            foreach (string line in lines)
                ie.Post(line);
            return ie;
        }

        [Fact]
        public void FollowingALinkIsRecordedAsClickThenPageCompleteAndClosingAsCloseWindow()
        {
            using (ToolbarInIE ie = Start("ACTION_RECORD"))
            {
                Recorded.Expect(ie, "name=\"Navigate\"");
                ie.Act("click #l");
                Assert.Contains("<Attribute name=\"id\" value=\"l\" />", Recorded.Expect(ie, "<Message name=\"Click\">"));
                Assert.StartsWith("<Message name=\"PageComplete\"><Parameter AppType=\"HTML\" /><Parameter WindowIndex=\"0\" /><Parameter Title=\"Two\" /><Parameter Url=\"" + new Uri(ie.Page).AbsoluteUri.Replace("page.html", "two.html?a=b") + "\" />", ie.Next());
                ie.Act("close");
                Assert.Equal("<Message name=\"CloseWindow\"><Parameter AppType=\"HTML\" /><Parameter WindowIndex=\"0\" /><Parameter Title=\"Two\" /></Message>", ie.Next());
            }
        }

        [Fact]
        public void AClickInAFrameOfAWindowThatAScriptOpenedCarriesTheWindowAndDocumentIndexes()
        {
            using (ToolbarInIE ie = Start("ACTION_RECORD"))
            {
                string dir = Path.GetDirectoryName(ie.Page);
                File.WriteAllText(Path.Combine(dir, "frames.html"), "<html><body><iframe src=\"two.html\"></iframe><iframe src=\"b.html\"></iframe></body></html>");
                File.WriteAllText(Path.Combine(dir, "b.html"), "<html><body><button id=\"b\">B</button></body></html>");
                Recorded.Expect(ie, "name=\"Navigate\"");
                ie.Act("click #open");
                Recorded.Expect(ie, "name=\"PageComplete\"", "<Parameter WindowIndex=\"1\" />");
                ie.Act("window 1");
                ie.Act("click iframe[1]/#b");
                string click = Recorded.Expect(ie, "<Message name=\"Click\">", "value=\"b\"");
                Assert.Contains("<Parameter WindowIndex=\"1\" /><Path><Node type=\"window\"><Attribute name=\"index\" value=\"1\" />", click);
                Assert.Contains("<Node type=\"document\"><Attribute name=\"index\" value=\"2\" />", click);
            }
        }

        [Fact]
        public void WithCaptureHtmlSetPageCompleteNamesTheSavedPage()
        {
            using (ToolbarInIE ie = Start("<Settings><Setting name=\"CaptureHTML\" value=\"true\"/></Settings>", "ACTION_RECORD"))
            {
                Recorded.Expect(ie, "name=\"Navigate\"");
                ie.Act("click #l");
                Assert.Matches("<Parameter HtmlPath=\"[^\"]+\\.properties\" /><Parameter IsXmlDocument=\"False\" />", Recorded.Expect(ie, "name=\"PageComplete\""));
            }
        }

        [Fact]
        public void AFilteredUrlIsNavigatedAgainWithItsReplacement()
        {
            using (ToolbarInIE ie = Start("<URLs><URL pattern=\"two\\.html\" replacement=\"added=1\"/></URLs>", "ACTION_RECORD"))
            {
                Recorded.Expect(ie, "name=\"Navigate\"");
                ie.Act("click #l");
                Recorded.Expect(ie, "name=\"PageComplete\"", "two.html?a=b&amp;added=1\"");
            }
        }

        [Fact]
        public void InHttpRequestModeEachRequestIsRecordedAsNavigate()
        {
            using (ToolbarInIE ie = Start("RecordHTTPRequest", "ACTION_RECORD"))
            {
                Recorded.Expect(ie, "name=\"Navigate\"");
                ie.Act("click #send");
                string navigate = Recorded.Expect(ie, "name=\"Navigate\"");
                Assert.Contains("two.html?q=x", navigate);
            }
        }
    }

    // Capture: the IDE's capture modes take the element under the mouse (DOMPathCap), CaptureObject returns it
    [Collection("IE")]
    public class CaptureTests : IClassFixture<CaptureTests.Session>
    {
        private const string Page = "<html><head><title>Cap</title></head><body><div id=\"comp\"><span id=\"inner\">x</span></div>"
            + "<button id=\"go\" type=\"button\">Go</button><table id=\"t\"><tr><td id=\"cell\">1</td></tr></table></body></html>";

        private const string Capture = "<Message name=\"CaptureObject\"><Parameter WindowIndex=\"0\"/></Message>";

        public class Session : IDisposable
        {
            public readonly ToolbarInIE IE = new ToolbarInIE(Page);

            public void Dispose()
            {
                IE.Dispose();
            }
        }

        private readonly ToolbarInIE _ie;

        public CaptureTests(Session session)
        {
            _ie = session.IE;
        }

        private string CaptureAt(string mode, string selector)
        {
            Recorded.Enter(_ie, mode);
            _ie.Act("hover body");
            _ie.Act("hover " + selector);
            // the mouse moves in the browser, the IDE's command comes on the toolbar's connection: the one after the other
            Thread.Sleep(500);
            _ie.Post(Capture);
            return Recorded.Expect(_ie, "<Parameter Source=\"CaptureObject\" />");
        }

        [Fact]
        public void CaptureObjectGivesThePathAndPlaceOfTheElementUnderTheMouse()
        {
            string result = CaptureAt("ACTION_CAPTURE", "#go");
            Assert.StartsWith("<Message name=\"CaptureResult\"><Parameter AppType=\"HTML\" /><Parameter Source=\"CaptureObject\" /><Parameter IsSuccess=\"True\" />", result);
            Assert.Contains("<ElementAttributes><Attribute name=\"Left\" value=\"0\" /><Attribute name=\"Top\" value=\"0\" /><Attribute name=\"Width\" value=\"100\" /><Attribute name=\"Height\" value=\"20\" /></ElementAttributes>", result);
            Assert.Contains("<Node type=\"element\"><Attribute name=\"tag\" value=\"BUTTON\" /><Attribute name=\"id\" value=\"go\" />", result);
        }

        [Fact]
        public void ATableTestCapturesTheTableOfTheCell()
        {
            string result = CaptureAt("ACTION_CAPTURE_TABLE_TEST", "#cell");
            Assert.Contains("<Parameter IsSuccess=\"True\" />", result);
            Assert.Contains("<Node type=\"element\"><Attribute name=\"tag\" value=\"TABLE\" /><Attribute name=\"id\" value=\"t\" />", result);
        }

        [Fact]
        public void AModuleCaptureTakesTheComponentThatItsScriptAndIdentificationName()
        {
            Recorded.Enter(_ie, "ACTION_STOP");
            _ie.Post("<GlobalJS moduleId=\"oracle.galdelix.scripting.modules.adf\">function GetCustomComponentTypeById(id) { return id == 'comp' ? 'adfPanel' : ''; }</GlobalJS>");
            _ie.Post("<Identification name=\"adfPanel\"/>");
            try
            {
                string result = CaptureAt("ACTION_CAPTURE_adf", "#inner");
                Assert.Contains("adfPanel", result);
                Assert.Contains("<Attribute name=\"tag\" value=\"DIV\" /><Attribute name=\"id\" value=\"comp\" />", result);
            }
            finally
            {
                // the page scripts of the modules go with ACTION_STOP
                _ie.Post("ACTION_STOP");
            }
        }
    }

    internal static class Recorded
    {
        /// <summary>A control token (ACTION_RECORD, ACTION_CAPTURE...), once the toolbar has taken it up.</summary>
        public static void Enter(ToolbarInIE ie, string token)
        {
            ie.Post(token);
            ie.Post("TestConnection");
            Expect(ie, "<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter IsSuccess=\"True\" /></Message>");
        }

        /// <summary>The next line the toolbar sends that holds all the fragments (the lines before it are passed over).</summary>
        public static string Expect(ToolbarInIE ie, params string[] fragments)
        {
            for (string line = ie.Next(); line != null; line = ie.Next())
            {
                if (fragments.All(line.Contains))
                    return line;
            }
            throw new Xunit.Sdk.XunitException("no line with " + string.Join(" ", fragments));
        }
    }
}
