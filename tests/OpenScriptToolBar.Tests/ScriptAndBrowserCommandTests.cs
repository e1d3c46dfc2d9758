using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // One browser in playback, as the IDE plays a script: alerts dismissed and script errors logged (its settings).
    public sealed class ScriptPage : IDisposable
    {
        public const string Html = "<html><head><title>Scripts</title><script>\n" +
            "var t = new Date().getTime(); while (new Date().getTime() - t < 100) {} window.status = 'Loaded';\n" +
            "function add(a, b) { return Number(a) + Number(b); }\n" +
            "function pair() { return ['x', 'y,z']; }\n" +
            "function second(a) { return a.length + ':' + a[1]; }\n" +
            "function info() { return { name: 'box', tags: ['a'], el: document.getElementById('box') }; }\n" +
            "function later() { setTimeout(function () { webdom_handleAsyncResult({ done: 'yes' }); }, 10); return 1; }\n" +
            "function inputs() { return [document.getElementById('a'), document.getElementById('b')]; }\n" +
            "function fail() { throw new Error('boom'); }\n" +
            "</script></head><body><div id=\"box\">Box</div><input id=\"a\"/><input id=\"b\"/><button id=\"bad\">Bad</button>" +
            "<script>document.getElementById('bad').attachEvent('onclick', function () { throw new Error('boom'); });</script></body></html>";

        public readonly ToolbarInIE IE = new ToolbarInIE(Html);

        public ScriptPage()
        {
            IE.Post("<Settings><Setting name=\"AutoDismissAlert\" value=\"true\"/><Setting name=\"LogJavaScriptError\" value=\"true\"/></Settings>");
            Playback(IE);
        }

        // the toolbar handles the IDE's lines in order: once TestConnection is answered, the players are attached
        public static void Playback(ToolbarInIE ie)
        {
            ie.Post("ACTION_PLAYBACK");
            Assert.Contains("IsSuccess=\"True\"", ie.Send("TestConnection"));
        }

        public void Dispose()
        {
            IE.Dispose();
        }
    }

    // The IDE's script and browser commands, each from its IDE line to its reply line.
    [Collection("IE")]
    public class ScriptAndBrowserCommandTests : IClassFixture<ScriptPage>
    {
        private readonly ToolbarInIE _ie;

        public ScriptAndBrowserCommandTests(ScriptPage page)
        {
            _ie = page.IE;
        }

        private string Send(string name, string parameters, string script = null)
        {
            return _ie.Send("<Message name=\"" + name + "\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\" " + parameters + "/>" +
                (script == null ? "" : "<JavaScriptToExecute>" + WebUtility.HtmlEncode(script) + "</JavaScriptToExecute>") + "</Message>");
        }

        private string Call(string name, string function, string parameters = "")
        {
            return Send(name, "JavaScriptFunctionName=\"" + function + "\" " + parameters);
        }

        [Fact]
        public void ExecJavaScriptRunsInThePageAndAnErrorInItFails()
        {
            string reply = Send("ExecJavaScript", "", "var answer = 6 * 7;");
            Assert.Equal("True", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("42", ToolbarInIE.Param(Send("ExecJavaScriptWithResult", "", "return answer;"), "ExecJavaScriptWithResult"));

            reply = Send("ExecJavaScript", "", "noSuchFunction();");
            Assert.Equal("False", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("JavaScript Runtime Error", ToolbarInIE.Param(reply, "ExecJavaScript"));
        }

        [Fact]
        public void ExecJavaScriptWithResultReturnsTheScriptsValueAndFailsOnAScriptThatDoesNotCompile()
        {
            string reply = Send("ExecJavaScriptWithResult", "", "return document.title + ' & ' + document.getElementById('box').innerText;");
            Assert.Equal("True", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("Scripts & Box", ToolbarInIE.Param(reply, "ExecJavaScriptWithResult"));

            reply = Send("ExecJavaScriptWithResult", "", "return (;");
            Assert.Equal("False", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("JavaScript Runtime Error", ToolbarInIE.Param(reply, "ExecJavaScriptWithResult"));
        }

        [Fact]
        public void ExecJSFunctionCallsThePagesFunctionWithTheParameters()
        {
            Assert.Equal("5", ToolbarInIE.Param(Call("ExecJSFunction", "add", "param_0=\"2\" param_1=\"3\""), "ExecJSFunction"));
        }

        [Fact]
        public void ExecJSFunctionPassesABracketedParameterAsAnArrayAndReturnsAnArrayEscapedAndJoined()
        {
            Assert.Equal("2:q", ToolbarInIE.Param(Call("ExecJSFunction", "second", "param_0=\"[p,q]\""), "ExecJSFunction"));
            Assert.Equal("2:q,r", ToolbarInIE.Param(Call("ExecJSFunction", "second", "param_0=\"[p,q%2Cr]\""), "ExecJSFunction"));
            Assert.Equal("[x,y%2Cz]", ToolbarInIE.Param(Call("ExecJSFunction", "pair"), "ExecJSFunction"));
        }

        [Fact]
        public void ExecJSFunctionFailsWhenTheFunctionThrowsOrIsMissing()
        {
            foreach (string function in new[] { "fail", "noSuchFunction" })
            {
                string reply = Call("ExecJSFunction", function);
                Assert.Equal("False", ToolbarInIE.Param(reply, "IsSuccess"));
                Assert.Equal("ExecJSFunction failed", ToolbarInIE.Param(reply, "ExecJSFunction"));
            }
        }

        [Fact]
        public void GetJsObjectReturnsTheConvertedObjectTree()
        {
            string reply = Call("GetJsObject", "info");
            Assert.Equal("javascript successful return", ToolbarInIE.Param(reply, "GetJsObject"));
            Assert.Contains("<JsObject type=\"object\"><JsProperty name=\"name\"><JsObject type=\"string\"><JsValue value=\"box\" /></JsObject></JsProperty>" +
                "<JsProperty name=\"tags\"><JsObject type=\"array\"><JsObject type=\"string\"><JsValue value=\"a\" /></JsObject></JsObject></JsProperty>" +
                "<JsProperty name=\"el\"><JsObject type=\"object\"><Parameter name=\"DataTree\"><Element><Attribute name=\"tag\" value=\"DIV\" /><Attribute name=\"id\" value=\"box\" />", reply);

            reply = Call("GetJsObject", "fail");
            Assert.Equal("False", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("JavaScript Runtime Error", ToolbarInIE.Param(reply, "GetJsObject"));
        }

        [Fact]
        public void AsyncGetJsObjectIsAnsweredOnceWhenThePageHandsOverItsResult()
        {
            // a second script run in the same browser
            _ie.Post("ACTION_STOP");
            ScriptPage.Playback(_ie);

            string reply = Call("GetJsObject", "later", "Async=\"true\"");
            Assert.Equal("GetJsObject", ToolbarInIE.Param(reply, "Source"));
            Assert.Contains("<JsObject type=\"object\"><JsProperty name=\"done\"><JsObject type=\"string\"><JsValue value=\"yes\" />", reply);
            Assert.Equal(IdeConnection.EmptyResult, _ie.Send("TestConnection"));
        }

        [Fact]
        public void GetElementsFromJsFunctionReturnsTheElementsAndFailsOnAnythingElse()
        {
            string reply = Call("GetElementsFromJsFunction", "inputs");
            Assert.Equal("javascript successful return elements count:2", ToolbarInIE.Param(reply, "GetElementsFromJsFunction"));
            Assert.Matches("<Attribute name=\"id\" value=\"a\" />.*<Attribute name=\"id\" value=\"b\" />", reply);

            reply = Call("GetElementsFromJsFunction", "add");
            Assert.Equal("False", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("GetElementsFromJsFunction failed", ToolbarInIE.Param(reply, "GetElementsFromJsFunction"));
        }

        [Fact]
        public void GetJavaScriptErrorReturnsThePagesUncaughtErrorsOnce()
        {
            Send("ExecJavaScript", "", "document.getElementById('bad').click();");

            string reply = Send("GetJavaScriptError", "");
            Assert.StartsWith("Error message:boom, URL:file://", ToolbarInIE.Param(reply, "param1"));
            Assert.Null(ToolbarInIE.Param(reply, "param2"));
            Assert.Null(ToolbarInIE.Param(Send("GetJavaScriptError", ""), "param1"));
        }

        [Fact]
        public void GetDismissedAlertDialogReturnsTheDismissedAlertsOnce()
        {
            Send("ExecJavaScript", "", "alert('first'); alert('second');");

            string reply = Send("GetDismissedAlertDialog", "");
            Assert.Equal("first", ToolbarInIE.Param(reply, "param1"));
            Assert.Equal("second", ToolbarInIE.Param(reply, "param2"));
            Assert.Null(ToolbarInIE.Param(Send("GetDismissedAlertDialog", ""), "param1"));
        }

        [Fact]
        public void GetReadyStateWindowTitleAndStatusBarTextReadTheBrowser()
        {
            Assert.Equal("complete", ToolbarInIE.Param(Send("GetReadyState", ""), "GetReadyState"));
            Assert.Equal("Scripts", ToolbarInIE.Param(Send("GetWindowTitle", ""), "GetWindowTitle"));
            Assert.Equal("Loaded", ToolbarInIE.Param(Send("GetStatusBarText", ""), "GetStatusBarText"));
        }

        [Fact]
        public void GetResponseTimeIsTheTimeOfTheLastPageLoad()
        {
            _ie.Act("refresh");
            string time = "0";
            for (int i = 0; i < 100 && time == "0"; i++, Thread.Sleep(100))
                time = ToolbarInIE.Param(Send("GetResponseTime", ""), "GetResponseTime");
            Assert.InRange(int.Parse(time), 100, 10000);
        }

        [Fact]
        public void GetFocusedWindowAnswersAWindowNode()
        {
            Assert.Contains("<Path><Node type=\"window\"><Attribute name=\"index\" value=\"0\" /></Node></Path>", Send("GetFocusedWindow", ""));
        }

        [Fact]
        public void GetElementPositionAnswersTheElementsRectangle()
        {
            Assert.Contains("<ElementAttributes><Attribute name=\"Left\" value=\"0\" /><Attribute name=\"Top\" value=\"0\" />" +
                "<Attribute name=\"Width\" value=\"100\" /><Attribute name=\"Height\" value=\"20\" /></ElementAttributes>", Send("GetElementPosition", "tag=\"div\" index=\"0\""));
        }

        // Win32 and WinINet are not on Linux: these commands reach them with the browser's window, and the IDE gets a failure
        [Theory]
        [InlineData("SetBrowserLocation", "LocationStatus=\"CustomLocation\" LocationParameters=\"10,20,300,200\"", "ShowWindow")]
        [InlineData("GetNotificationBar", "", "IsIconic")]
        [InlineData("ClearHTTPCaches", "domainName=\"localhost\"", "wininet")]
        [InlineData("ClearPersistenceCookies", "domainName=\"localhost\"", "wininet")]
        public void Win32CommandsReachWin32(string name, string parameters, string entry)
        {
            string reply = Send(name, parameters);
            Assert.Equal(name, ToolbarInIE.Param(reply, "Source"));
            Assert.StartsWith(entry, ToolbarInIE.Param(reply, "ErrorMessage"));
        }

        [Fact]
        public void ScreenCaptureWhileRecordingReachesWin32()
        {
            _ie.Post("ACTION_STOP");
            _ie.Post("ACTION_RECORD");
            _ie.Post("<Message name=\"ScreenCapture\"/>");
            string reply;
            while ((reply = _ie.Next()) != null && ToolbarInIE.Param(reply, "Source") != "ScreenCapture")
            {
            }
            _ie.Post("ACTION_STOP");
            ScriptPage.Playback(_ie);
            Assert.StartsWith("IsIconic", ToolbarInIE.Param(reply, "ErrorMessage"));
        }
    }

    [Collection("IE")]
    public class CloseBrowserTests
    {
        [Fact]
        public void CloseBrowserEndsTheBrowsersProcess()
        {
            using (var ie = new ToolbarInIE(ScriptPage.Html))
            {
                Process browser = Process.GetProcessById(ie.ProcessId);
                ScriptPage.Playback(ie);
                ie.Post("<Message name=\"CloseBrowser\"><Parameter WindowIndex=\"0\"/></Message>");
                Assert.True(browser.WaitForExit(10000));
            }
        }
    }
}
