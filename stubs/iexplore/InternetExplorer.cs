// Stands in for Internet Explorer's process: its windows on one UI thread, and the user's actions handed to them.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// The browser process, usable in-process too: Open starts the UI thread (once) and opens a window on a page with
    /// the registered toolbars; Perform does one action line there, as a user would, and returns when the page has
    /// settled.
    /// </summary>
    public static class InternetExplorer
    {
        private static Control _ui;
        private static int _current;

        internal static readonly List<Browser> Windows = new List<Browser>();

        /// <summary>Opens a window on the page (a file path or a URL) and returns its browser once the page is complete.</summary>
        public static Browser Open(string url)
        {
            Registration.WriteBrowserValues();
            if (_ui == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    _ui = new Control();
                    _ui.CreateControl();
                    IntPtr handle = _ui.Handle;
                    ready.Set();
                    Application.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            Browser browser = null;
            _ui.Invoke((MethodInvoker)(() => browser = NewWindow(Normalize(url), Browser.NavTyped, null, null)));
            return browser;
        }

        // on the UI thread: a window with its toolbars, shown and navigated to the page
        internal static Browser NewWindow(string url, int flags, string name, Window opener)
        {
            Browser browser = new Browser(name);
            Windows.Add(browser);
            browser.Toolbars.AddRange(Registration.LoadToolbars(browser));
            browser.Frame.Show();
            browser.Go(url, flags, null, null, true, false);
            if (browser.Window != null)
                browser.Window.opener = opener;
            return browser;
        }

        /// <summary>
        /// One action line (see UserActions), besides "wait MS" (a pause) and "window N" (later actions go to the N-th
        /// open window). Blank lines and lines starting with # are skipped.
        /// </summary>
        public static void Perform(string line)
        {
            string[] words = line.Trim().Split(' ');
            if (words[0].Length == 0 || words[0].StartsWith("#"))
                return;
            if (words[0] == "wait")
            {
                Thread.Sleep(int.Parse(words[1]));
                return;
            }
            if (words[0] == "window")
            {
                _current = int.Parse(words[1]);
                return;
            }
            _ui.Invoke((MethodInvoker)(() =>
            {
                if (_current < Windows.Count)
                    UserActions.Perform(Windows[_current], line);
                else
                    Console.Error.WriteLine("iexplore: no window " + _current + " for: " + line);
            }));
            // what the action posted (a link's navigation) is done before the next action
            _ui.Invoke((MethodInvoker)(() => { }));
        }

        public static void Run(TextReader actions)
        {
            string line;
            while ((line = actions.ReadLine()) != null)
                Perform(line);
        }

        /// <summary>Closes every window (unload, Quit, the toolbars let go).</summary>
        public static void CloseAll()
        {
            if (_ui != null)
                _ui.Invoke((MethodInvoker)(() => Windows.ToList().ForEach(w => w.Close())));
        }

        /// <summary>A URL as given, or a file path made a file: URL.</summary>
        internal static string Normalize(string url)
        {
            Uri uri;
            if (url.Contains(":") && Uri.TryCreate(url, UriKind.Absolute, out uri))
                return url;
            return new Uri(Path.GetFullPath(url)).AbsoluteUri;
        }
    }
}
