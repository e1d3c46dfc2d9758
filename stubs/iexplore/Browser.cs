// Stands in for Internet Explorer's browser object (SHDocVw WebBrowser): navigation, history and the browser events.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using SHDocVw;

    /// <summary>
    /// The browser of a window, or of a frame in it. The top one owns the frame window (a Form) and raises the
    /// events for itself and its frames, pDisp being the browser that navigates. Navigate posts the navigation to
    /// the window's thread and returns at once, as IE does.
    /// </summary>
    public class Browser : WebBrowserClass
    {
        // BeforeNavigate2's Flags: an address typed by the user (IE11), a link or a form
        internal const int NavTyped = 256;
        internal const int NavHyperlink = 64;

        private readonly int _hwnd;
        private readonly Label _address;
        private readonly List<string> _history = new List<string>();
        private int _at = -1;
        private string _url = "about:blank";
        private bool _busy;
        private bool _closed;

        internal readonly Form Frame;
        internal readonly Browser Parent;
        internal readonly FrameBaseElement FrameElement;
        internal readonly List<object> Toolbars = new List<object>();
        internal readonly string Name;

        // a window
        internal Browser(string name)
        {
            Name = name;
            Frame = new Form { Text = "Windows Internet Explorer", Width = 800, Height = 600 };
            _address = new Label { Dock = DockStyle.Fill };
            Frame.Controls.Add(_address);
            _hwnd = (int)Frame.Handle;
            Frame.FormClosing += (s, e) =>
            {
                if (!_closed)
                {
                    e.Cancel = true;
                    Close();
                }
            };
        }

        // a frame of a page
        internal Browser(Browser parent, FrameBaseElement element)
        {
            Parent = parent;
            FrameElement = element;
            Name = element.name;
            element.Content = this;
            _hwnd = parent._hwnd;
        }

        internal Window Window { get; private set; }

        internal Browser Top
        {
            get { return Parent == null ? this : Parent.Top; }
        }

        // this browser and those of its frames
        internal IEnumerable<Browser> All
        {
            get
            {
                yield return this;
                if (Window != null)
                {
                    foreach (FrameBaseElement f in Window.Document.AllElements.OfType<FrameBaseElement>().Where(f => f.Content != null))
                    {
                        foreach (Browser b in f.Content.All)
                            yield return b;
                    }
                }
            }
        }

        #region WebBrowserClass

        public override object Document
        {
            get { return Window == null ? null : Window.Document; }
        }

        public override string LocationURL
        {
            get { return _url; }
        }

        public override string LocationName
        {
            get { return Window == null || Window.Document.title.Length == 0 ? _url : Window.Document.title; }
        }

        public override bool Busy
        {
            get { return _busy; }
        }

        public override tagREADYSTATE ReadyState
        {
            get { return Window == null ? tagREADYSTATE.READYSTATE_UNINITIALIZED : _busy ? tagREADYSTATE.READYSTATE_LOADING : tagREADYSTATE.READYSTATE_COMPLETE; }
        }

        public override int HWND
        {
            get { return _hwnd; }
        }

        // the status bar shows what the page's scripts put in window.status
        public override string StatusText
        {
            get { return Window == null ? "" : Convert.ToString(Window.GetExpando("status") ?? ""); }
        }

        public override void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            int flags = Flags == null ? 0 : Convert.ToInt32(Flags);
            string target = TargetFrameName as string;
            byte[] post = PostData as byte[];
            string headers = Headers as string;
            Post(() => NavigateTarget(InternetExplorer.Normalize(URL), target, flags, post, headers));
        }

        public override void GoBack()
        {
            Post(() =>
            {
                if (_at > 0)
                    Go(_history[--_at], 0, null, null, false, false);
            });
        }

        public override void GoForward()
        {
            Post(() =>
            {
                if (_at < _history.Count - 1)
                    Go(_history[++_at], 0, null, null, false, false);
            });
        }

        public override void Refresh()
        {
            Post(() => Go(_url, 0, null, null, false, false));
        }

        public override void Quit()
        {
            Top.Post(Top.Close);
        }

        public override void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
            // OLECMDID_ONUNLOAD asks whether the page may be left: it may
            if (cmdID == OLECMDID.OLECMDID_ONUNLOAD)
                pvaOut = true;
        }

        public override event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public override event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        public override event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public override event DWebBrowserEvents2_DownloadBeginEventHandler DownloadBegin;
        public override event DWebBrowserEvents2_DownloadCompleteEventHandler DownloadComplete;
        public override event DWebBrowserEvents2_WindowClosingEventHandler WindowClosing;
        public override event DWebBrowserEvents_QuitEventHandler DWebBrowserEvents_Event_Quit;

        #endregion

        // each sink is called on its own: one that throws does not keep the event from the others
        private static void Raise(Delegate handlers, Action<Delegate> call)
        {
            foreach (Delegate d in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
            {
                try
                {
                    call(d);
                }
                catch (Exception e)
                {
                    EventTarget.Report("browser event sink " + d.Method.DeclaringType + "." + d.Method.Name + " threw " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        /// <summary>Runs an action on the window's thread, after what is already queued there.</summary>
        internal void Post(Action action)
        {
            Browser top = Top;
            if (top._closed)
                return;
            top.Frame.BeginInvoke((MethodInvoker)(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    EventTarget.Report(e.ToString());
                }
            }));
        }

        /// <summary>Navigates the browser that a link's or form's target names (on the window's thread).</summary>
        internal void NavigateTarget(string url, string target, int flags, byte[] post, string headers)
        {
            if (string.IsNullOrEmpty(target) || target == "_self")
                Go(url, flags, post, headers, true, false);
            else if (target == "_top")
                Top.Go(url, flags, post, headers, true, false);
            else if (target == "_parent")
                (Parent ?? this).Go(url, flags, post, headers, true, false);
            else
            {
                Browser named = target == "_blank" ? null : InternetExplorer.Windows.SelectMany(w => w.All).FirstOrDefault(b => b.Name == target);
                if (named != null)
                    named.Go(url, flags, post, headers, true, false);
                else
                    InternetExplorer.NewWindow(url, flags, target == "_blank" ? null : target, Window);
            }
        }

        /// <summary>
        /// Loads a page, raising BeforeNavigate2, DownloadBegin, NavigateComplete2, then its frames' own navigations,
        /// DownloadComplete and DocumentComplete (a frame loaded with its page raises no Download events of its own).
        /// </summary>
        internal void Go(string url, int flags, byte[] post, string headers, bool addToHistory, bool withParent)
        {
            Browser top = Top;
            object u = url, f = flags, t = Parent == null ? "" : Name, p = post, h = headers;
            bool cancel = false;
            Raise(top.BeforeNavigate2, d => ((DWebBrowserEvents2_BeforeNavigate2EventHandler)d)(this, ref u, ref f, ref t, ref p, ref h, ref cancel));
            if (cancel || top._closed)
                return;
            string referrer = Window == null ? null : Window.Document.url;
            _busy = true;
            if (Window != null)
                Window.Fire("unload");
            if (!withParent)
                Raise(top.DownloadBegin, d => ((DWebBrowserEvents2_DownloadBeginEventHandler)d)());
            string html = Load(url, post, headers);
            _url = url;
            if (addToHistory)
            {
                _history.RemoveRange(_at + 1, _history.Count - _at - 1);
                _history.Add(url);
                _at = _history.Count - 1;
            }
            Window = new Window(this);
            Document document = new Document(this, Window, url, html, referrer);
            Window.Document = document;
            Raise(top.NavigateComplete2, d => ((DWebBrowserEvents2_NavigateComplete2EventHandler)d)(this, ref u));
            Controls.Site(document);
            document.readyState = "interactive";
            document.Fire("readystatechange");
            RunScripts(document);
            foreach (FrameBaseElement frame in document.AllElements.OfType<FrameBaseElement>().ToList())
            {
                string src = frame.Attr("src");
                new Browser(this, frame).Go(string.IsNullOrEmpty(src) ? "about:blank" : document.Resolve(src), 0, null, null, true, true);
            }
            document.readyState = "complete";
            document.Fire("readystatechange");
            Window.Fire("load");
            _busy = false;
            if (!withParent)
                Raise(top.DownloadComplete, d => ((DWebBrowserEvents2_DownloadCompleteEventHandler)d)());
            Raise(top.DocumentComplete, d => ((DWebBrowserEvents2_DocumentCompleteEventHandler)d)(this, ref u));
            if (Parent == null && !_closed)
            {
                Frame.Text = LocationName + " - Windows Internet Explorer";
                _address.Text = url;
            }
        }

        private void RunScripts(Document document)
        {
            foreach (Element script in document.ByTag("script").ToList())
            {
                string type = script.Attr("type") ?? "javascript";
                if (type.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) < 0 && type.IndexOf("jscript", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                try
                {
                    string src = script.Attr("src");
                    Window.Scripts.Execute(src == null ? script.Html.InnerHtml : Load(document.Resolve(src), null, null));
                }
                catch (Exception e)
                {
                    EventTarget.Report(document.url + ": " + e.Message);
                }
            }
        }

        // a file, a web page (GET, or POST with the form's data) or about:blank; what cannot be had gives an error page
        private static string Load(string url, byte[] post, string headers)
        {
            try
            {
                if (url == "about:blank")
                    return "<html><head></head><body></body></html>";
                Uri uri = new Uri(url);
                if (uri.IsFile)
                    return File.ReadAllText(uri.LocalPath);
                using (WebClient web = new WebClient { Encoding = Encoding.UTF8, Proxy = null })
                {
                    web.Headers[HttpRequestHeader.UserAgent] = "Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko";
                    foreach (string line in (headers ?? "").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                        web.Headers.Add(line);
                    return post == null ? web.DownloadString(uri) : web.Encoding.GetString(web.UploadData(uri, "POST", post));
                }
            }
            catch (Exception e)
            {
                EventTarget.Report("cannot load " + url + ": " + e.Message);
                return "<html><head><title>This page can't be displayed</title></head><body>" + WebUtility.HtmlEncode(e.Message) + "</body></html>";
            }
        }

        /// <summary>
        /// Closes the window: WindowClosing when a script closes it (IE raises it for window.close() only; it may cancel),
        /// unload, Quit, then the toolbars are let go.
        /// </summary>
        internal void Close()
        {
            Close(false);
        }

        internal void Close(bool byScript)
        {
            if (_closed)
                return;
            bool cancel = false;
            if (byScript)
                Raise(WindowClosing, d => ((DWebBrowserEvents2_WindowClosingEventHandler)d)(false, ref cancel));
            if (cancel)
                return;
            if (Window != null)
                Window.Fire("unload");
            Raise(DWebBrowserEvents_Event_Quit, d => ((DWebBrowserEvents_QuitEventHandler)d)(ref cancel));
            foreach (object band in Toolbars)
                Registration.Unsite(band);
            _closed = true;
            InternetExplorer.Windows.Remove(this);
            Frame.Close();
        }
    }
}
