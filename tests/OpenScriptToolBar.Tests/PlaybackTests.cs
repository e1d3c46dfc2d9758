using System;
using System.IO;
using System.Threading;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // One toolbar in playback (ACTION_PLAYBACK) for the tests of a class: each test acts on elements of its own.
    public class PlaybackSession : IDisposable
    {
        public readonly ToolbarInIE IE;

        public PlaybackSession(string html)
        {
            IE = new ToolbarInIE(html);
            IE.NextFromHelper();
            IE.NextFromHelper();
            IE.Post("ACTION_PLAYBACK");
            IE.NextFromHelper();
        }

        // an action or command of the IDE on window 0 (its page, or a frame's document); returns the toolbar's reply
        public string Play(string name, string parameters, int document = 0)
        {
            return IE.Send("<Message name=\"" + name + "\"><Parameter WindowIndex=\"0\" DocumentIndex=\"" + document + "\" " + parameters + "/></Message>");
        }

        // the title that the page's handlers give an element when an action reaches them (some actions fire their
        // events after the reply, from a thread of their own: asked again until it comes)
        public string Title(string element, string expected, int document = 0)
        {
            return Until("GetAttribute", element + " AttrName=\"title\"", "GetAttribute=\"" + expected + "\"", document);
        }

        // asks until the reply holds what is expected (or 5 s have passed)
        public string Until(string name, string parameters, string expected, int document = 0)
        {
            string reply = null;
            for (int i = 0; i < 50 && (reply == null || !reply.Contains(expected)); i++, Thread.Sleep(100))
                reply = Play(name, parameters, document);
            return reply;
        }

        public void Dispose()
        {
            IE.Dispose();
        }
    }

    public class DomPlayback : PlaybackSession
    {
        // the page's handlers (attached by its script: the Internet Explorer stand-in runs no inline handlers) mark their element
        public DomPlayback() : base(@"<html><head><title>Playback</title></head><body>
<button id=""click"">B</button><button id=""mouse"">M</button><button id=""rec"">R</button><input id=""check"" type=""checkbox""/>
<select id=""select""><option value=""a"">A</option><option value=""b"">B</option></select>
<input id=""text"" type=""text""/><input id=""focus"" type=""text""/><input id=""keys"" type=""text""/>
<div id=""dbl"">D</div><div id=""over"">O</div><div id=""scroll"">S</div><div id=""menu"">C</div>
<script>
function mark(id, type, title) {
  var el = document.getElementById(id);
  el.attachEvent('on' + type, function () { el.setAttribute('title', title(el, window.event)); });
}
mark('click', 'click', function () { return 'clicked'; });
mark('mouse', 'click', function () { return 'mouse'; });
mark('rec', 'click', function (el) {
  webdom_record(el, 'click', [1], 'id', 'button', 'loc');
  webdom_recordCustomAction('m', el, el, 'button', 'click', [1], [], []);
  webdom_flexRecord(document, 'id', 'click', [], 'false');
  return 'recording:' + webdom_isRecording();
});
mark('check', 'click', function (el) { return 'checked:' + el.checked; });
mark('select', 'change', function (el) { return el.value; });
mark('text', 'change', function (el) { return el.value; });
mark('focus', 'focus', function () { return 'focused'; });
mark('keys', 'keyup', function (el, e) { return (el.getAttribute('title') || '') + e.keyCode; });
mark('dbl', 'dblclick', function () { return 'dbl'; });
mark('over', 'mouseover', function () { return 'over'; });
mark('scroll', 'scroll', function (el) { return el.scrollLeft + ',' + el.scrollTop; });
mark('menu', 'contextmenu', function () { return 'menu'; });
</script></body></html>")
        {
        }
    }

    [Collection("IE")]
    public class DomPlaybackTests : IClassFixture<DomPlayback>
    {
        private const string Success = "<Parameter IsSuccess=\"True\" />";
        private readonly DomPlayback _s;

        public DomPlaybackTests(DomPlayback session)
        {
            _s = session;
        }

        [Fact]
        public void ClickClicksTheElement()
        {
            Assert.Contains("<Parameter Source=\"Click\" />" + Success, _s.Play("Click", "tag=\"BUTTON\" index=\"0\""));
            Assert.Contains("GetAttribute=\"clicked\"", _s.Title("tag=\"BUTTON\" index=\"0\"", "clicked"));
        }

        [Fact]
        public void MouseClickClicksTheElement()
        {
            Assert.Contains(Success, _s.Play("MouseClick", "tag=\"BUTTON\" index=\"1\" offsetX=\"3\" offsetY=\"4\" screenX=\"1\" screenY=\"1\""));
            Assert.Contains("GetAttribute=\"mouse\"", _s.Title("tag=\"BUTTON\" index=\"1\"", "mouse"));
        }

        // the recording functions that the toolbar's scripts give the page answer during playback too
        [Fact]
        public void PageScriptsCallTheRecordingCallbacksDuringPlayback()
        {
            Assert.Contains(Success, _s.Play("Click", "tag=\"BUTTON\" index=\"2\""));
            Assert.Contains("GetAttribute=\"recording:false\"", _s.Title("tag=\"BUTTON\" index=\"2\"", "recording:false"));
        }

        [Fact]
        public void CheckChecksTheCheckbox()
        {
            Assert.Contains(Success, _s.Play("Check", "tag=\"INPUT\" type=\"checkbox\" index=\"0\" Checked=\"true\""));
            Assert.Contains("GetAttribute=\"checked:true\"", _s.Title("tag=\"INPUT\" type=\"checkbox\" index=\"0\"", "checked:true"));
        }

        [Fact]
        public void SelectChoosesTheOption()
        {
            Assert.Contains(Success, _s.Play("Select", "tag=\"SELECT\" index=\"0\" optionIndex=\"1\" optionText=\"B\" optionValue=\"b\""));
            Assert.Contains("GetAttribute=\"b\"", _s.Title("tag=\"SELECT\" index=\"0\"", "b"));
        }

        [Fact]
        public void SetTextTypesTheText()
        {
            Assert.Contains(Success, _s.Play("SetText", "tag=\"INPUT\" type=\"text\" index=\"0\" value=\"typed\""));
            Assert.Contains("GetAttribute=\"typed\"", _s.Title("tag=\"INPUT\" type=\"text\" index=\"0\"", "typed"));
        }

        // the window of a browser that is not hidden is brought to the front through Win32 first
        [Fact]
        public void FocusFocusesTheElementOfAHiddenBrowser()
        {
            _s.IE.Post("<Settings><Setting name=\"BrowserHide\" value=\"true\"/></Settings>");
            Assert.Contains(Success, _s.Play("Focus", "tag=\"INPUT\" type=\"text\" index=\"1\" FocusElement=\"true\""));
            Assert.Contains("GetAttribute=\"focused\"", _s.Title("tag=\"INPUT\" type=\"text\" index=\"1\"", "focused"));
        }

        [Fact]
        public void EnterAndTabPressedPressTheirKeys()
        {
            Assert.Contains(Success, _s.Play("EnterPressed", "tag=\"INPUT\" type=\"text\" index=\"2\""));
            Assert.Contains("GetAttribute=\"13\"", _s.Title("tag=\"INPUT\" type=\"text\" index=\"2\"", "13"));
            Assert.Contains(Success, _s.Play("TabPressed", "tag=\"INPUT\" type=\"text\" index=\"2\""));
            Assert.Contains("GetAttribute=\"139\"", _s.Title("tag=\"INPUT\" type=\"text\" index=\"2\"", "139"));
        }

        [Fact]
        public void DoubleClickDoubleClicksTheElement()
        {
            Assert.Contains(Success, _s.Play("DoubleClick", "tag=\"DIV\" index=\"0\""));
            Assert.Contains("GetAttribute=\"dbl\"", _s.Title("tag=\"DIV\" index=\"0\"", "dbl"));
        }

        [Fact]
        public void MouseOverMovesTheMouseOverTheElement()
        {
            Assert.Contains(Success, _s.Play("MouseOver", "tag=\"DIV\" index=\"1\""));
            Assert.Contains("GetAttribute=\"over\"", _s.Title("tag=\"DIV\" index=\"1\"", "over"));
        }

        [Fact]
        public void ScrollScrollsTheElement()
        {
            Assert.Contains(Success, _s.Play("Scroll", "tag=\"DIV\" index=\"2\" scrollLeft=\"5\" scrollTop=\"40\""));
            Assert.Contains("GetAttribute=\"5,40\"", _s.Title("tag=\"DIV\" index=\"2\"", "5,40"));
        }

        [Fact]
        public void ShowContextMenuOpensTheElementsMenu()
        {
            Assert.Contains(Success, _s.Play("ShowContextMenu", "tag=\"DIV\" index=\"3\""));
            Assert.Contains("GetAttribute=\"menu\"", _s.Title("tag=\"DIV\" index=\"3\"", "menu"));
        }

        // the menu item is chosen with the mouse and MSAA (Win32): here the action ends without them, and the toolbar goes on
        [Fact]
        public void ClickContextMenuWithoutWin32LeavesTheToolbarRunning()
        {
            Assert.Contains(Success, _s.Play("ClickContextMenu", "tag=\"DIV\" index=\"3\" contextMenuItem=\"Copy\" contextMenuItemIndex=\"0\""));
            Assert.Contains(Success, _s.Play("GetAttribute", "tag=\"DIV\" index=\"3\" AttrName=\"title\""));
        }

        [Fact]
        public void AnElementThatIsNotThereFails()
        {
            Assert.Contains("<Parameter IsSuccess=\"False\" /><Parameter Click=\"Can't playback event: &#xD;&#xA;Click\" />", _s.Play("Click", "tag=\"BUTTON\" index=\"9\""));
        }

        // a playback that stops gives the page its alert back; the next one on the page dismisses alerts again
        [Fact]
        public void AnotherPlaybackOnThePageDismissesItsAlertsAgain()
        {
            _s.IE.Post("<Settings><Setting name=\"AutoDismissAlert\" value=\"true\"/></Settings>");
            _s.IE.Post("ACTION_STOP");
            _s.IE.Post("ACTION_PLAYBACK");
            _s.IE.Send("TestConnection");
            _s.IE.Send("<Message name=\"ExecJavaScript\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\"/><JavaScriptToExecute>alert('hi')</JavaScriptToExecute></Message>");
            Assert.Contains("param1=\"hi\"", _s.Play("GetDismissedAlertDialog", ""));
        }

        // the dialogs and the notification bar are found and handled through Win32: without it, no dialog and no bar
        [Fact]
        public void DialogAndNotificationBarMessagesAreAnswered()
        {
            Assert.Contains("<Parameter Source=\"HandleAlert\" /><Parameter IsSuccess=\"False\" />", _s.IE.Send("<Message name=\"HandleAlert\"><Parameter Message=\"Hello\"/></Message>"));
            Assert.Contains("<Parameter Source=\"NotificationBarGetText\" /><Parameter IsSuccess=\"False\" />", _s.Play("NotificationBarGetText", ""));
        }

        // an action for a window that does not open fails after a while, and the next one is played
        [Fact]
        public void AnActionForAWindowThatDoesNotOpenFails()
        {
            Assert.Contains("<Parameter IsSuccess=\"False\" />", _s.IE.Send("<Message name=\"Click\"><Parameter WindowIndex=\"3\" DocumentIndex=\"0\" tag=\"BUTTON\" index=\"0\"/></Message>"));
            Assert.Contains(Success, _s.Play("GetAttribute", "tag=\"BUTTON\" index=\"0\" AttrName=\"title\""));
        }
    }

    public class BrowserPlayback : PlaybackSession
    {
        public BrowserPlayback() : base("<html><head><title>Start</title></head><body>start</body></html>")
        {
        }

        // writes a page beside the first one and returns its URL
        public string Page(string name, string body = null)
        {
            string path = Path.Combine(Path.GetDirectoryName(IE.Page), name + ".html");
            File.WriteAllText(path, "<html><head><title>" + name + "</title></head><body>" + (body ?? name) + "</body></html>");
            return new Uri(path).AbsoluteUri;
        }

        public string Navigate(string url)
        {
            return Play("Navigate", "Url=\"" + url + "\"");
        }

        // waits until the page of the URL is complete
        public string PageComplete(string url)
        {
            return Play("PageComplete", "Url=\"" + url + "\" MatchOption=\"Exact\"");
        }
    }

    [Collection("IE")]
    public class BrowserPlaybackTests : IClassFixture<BrowserPlayback>
    {
        private const string Success = "<Parameter IsSuccess=\"True\" />";
        private readonly BrowserPlayback _s;

        public BrowserPlaybackTests(BrowserPlayback session)
        {
            _s = session;
        }

        [Fact]
        public void NavigateLoadsThePageAndPageCompleteWaitsForIt()
        {
            string url = _s.Page("navigated");
            Assert.Contains("<Parameter Source=\"Navigate\" />" + Success, _s.Navigate(url));
            Assert.Contains("<Parameter Source=\"PageComplete\" />" + Success, _s.PageComplete(url));
            Assert.Contains("GetPageTitle=\"navigated\"", _s.Play("GetPageTitle", ""));
        }

        [Fact]
        public void BrowserBackAndForwardGoThroughTheHistory()
        {
            string first = _s.Page("first"), second = _s.Page("second");
            _s.Navigate(first);
            _s.PageComplete(first);
            _s.Navigate(second);
            _s.PageComplete(second);
            Assert.Contains("<Parameter Source=\"BrowserBack\" />" + Success, _s.Play("BrowserBack", ""));
            Assert.Contains(Success, _s.PageComplete(first));
            Assert.Contains("<Parameter Source=\"BrowserForward\" />" + Success, _s.Play("BrowserForward", ""));
            Assert.Contains(Success, _s.PageComplete(second));
        }

        // PageComplete waits for a page that completes after it was asked for: without the reload, no answer comes
        [Fact]
        public void BrowserRefreshReloadsThePage()
        {
            string url = _s.Page("refreshed");
            _s.Navigate(url);
            _s.PageComplete(url);
            Assert.Contains("<Parameter Source=\"BrowserRefresh\" />" + Success, _s.Play("BrowserRefresh", ""));
            Assert.Contains(Success, _s.PageComplete(url));
        }

        // the documents of a page: 0 the page, 1 its frame
        [Fact]
        public void AnActionInAFrameRunsOnTheFramesDocument()
        {
            _s.Page("inner", "<button id=\"b\">B</button><script>var b = document.getElementById('b'); " +
                "b.attachEvent('onclick', function () { b.setAttribute('title', 'frame'); });</script>");
            string url = _s.Page("outer", "<button>Top</button><iframe src=\"inner.html\"></iframe>");
            _s.Navigate(url);
            _s.PageComplete(url);
            Assert.Contains(Success, _s.Play("Click", "tag=\"BUTTON\" index=\"0\"", 1));
            Assert.Contains("GetAttribute=\"frame\"", _s.Title("tag=\"BUTTON\" index=\"0\"", "frame", 1));
        }

        // in a standards-mode page (IE9 and later) the actions dispatch DOM events instead of firing IE's
        [Fact]
        public void InAStandardsModePageActionsDispatchDomEvents()
        {
            string url = _s.Page("standards", "<input id=\"t\" type=\"text\"/><div id=\"d\">C</div><script>var t = document.getElementById('t'), " +
                "d = document.getElementById('d'); t.addEventListener('change', function () { t.setAttribute('title', t.value); }, false); " +
                "d.addEventListener('contextmenu', function (e) { d.setAttribute('title', 'menu' + e.button); }, false);</script>");
            File.WriteAllText(new Uri(url).LocalPath, "<!DOCTYPE html>" + File.ReadAllText(new Uri(url).LocalPath));
            _s.Navigate(url);
            _s.PageComplete(url);
            Assert.Contains(Success, _s.Play("SetText", "tag=\"INPUT\" type=\"text\" index=\"0\" value=\"typed\""));
            Assert.Contains("GetAttribute=\"typed\"", _s.Title("tag=\"INPUT\" type=\"text\" index=\"0\"", "typed"));
            Assert.Contains(Success, _s.Play("ShowContextMenu", "tag=\"DIV\" index=\"0\""));
            Assert.Contains("GetAttribute=\"menu2\"", _s.Title("tag=\"DIV\" index=\"0\"", "menu2"));
        }

        // a link opens a second window: an action for window 1 waits until it is there; CloseWindow closes it again
        [Fact]
        public void ActionsPlayInTheWindowThatOpensAndCloseWindowClosesIt()
        {
            string popup = _s.Page("popup", "<button id=\"b\">B</button><script>var b = document.getElementById('b'); " +
                "b.attachEvent('onclick', function () { b.setAttribute('title', 'popup'); });</script>");
            string url = _s.Page("opener", "<a href=\"popup.html\" target=\"_blank\">open</a>");
            _s.Navigate(url);
            _s.PageComplete(url);
            Assert.Contains(Success, _s.Play("Click", "tag=\"A\" index=\"0\""));
            Assert.Contains(Success, _s.IE.Send("<Message name=\"PageComplete\"><Parameter WindowIndex=\"1\" Url=\"" + popup + "\"/></Message>"));
            Assert.Contains(Success, _s.IE.Send("<Message name=\"Click\"><Parameter WindowIndex=\"1\" DocumentIndex=\"0\" tag=\"BUTTON\" index=\"0\"/></Message>"));
            Assert.Contains("GetAttribute=\"popup\"", _s.IE.Send("<Message name=\"GetAttribute\"><Parameter WindowIndex=\"1\" DocumentIndex=\"0\" tag=\"BUTTON\" index=\"0\" AttrName=\"title\"/></Message>"));
            Assert.Contains("<Parameter Source=\"CloseWindow\" />" + Success, _s.IE.Send("<Message name=\"CloseWindow\"><Parameter WindowIndex=\"1\"/></Message>"));
            Assert.Contains("GetWindowCount=\"1\"", _s.Until("GetWindowCount", "", "GetWindowCount=\"1\""));
        }

        // the page's frames and their URLs are written to a properties file (beside the browser: no TEMP here)
        [Fact]
        public void CapturePageSavesThePage()
        {
            string url = _s.Page("captured");
            _s.Navigate(url);
            _s.PageComplete(url);
            string reply = _s.Play("CapturePage", "Url=\"" + url + "\" Title=\"captured\"");
            Assert.Contains("<Parameter Source=\"CapturePage\" />" + Success, reply);
            string file = reply.Split(new[] { "HTML_FILES_PATH=\"" }, StringSplitOptions.None)[1].Split('"')[0];
            Assert.Contains("0.URL=" + url, File.ReadAllText(Path.Combine(Path.GetDirectoryName(_s.IE.Page), file)));
        }
    }
}
