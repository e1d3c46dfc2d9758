using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // Tests that run the toolbar in stubs/iexplore share the helper service's port (7979 on Mono): one at a time.
    [CollectionDefinition("IE", DisableParallelization = true)]
    public class IECollection
    {
    }

    /// <summary>
    /// The toolbar as its users run it: registered and loaded by stubs/iexplore (a child process, with its own Mono
    /// registry), connected through the helper service's port to this test, which plays the OpenScript IDE.
    /// </summary>
    public sealed class ToolbarInIE : IDisposable
    {
        private const int HelperPort = 7979;
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        // tests/OpenScriptToolBar.Tests/bin/<Configuration>/net48/
        private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Bin.TrimEnd(Path.DirectorySeparatorChar)));
        public static readonly string Root = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N"));
        private readonly TcpListener _helper = new TcpListener(IPAddress.Loopback, HelperPort);
        private readonly TcpListener _ide = new TcpListener(IPAddress.Loopback, 0);
        private readonly BlockingCollection<string> _fromIde = new BlockingCollection<string>();
        private readonly BlockingCollection<string> _fromHelper = new BlockingCollection<string>();
        private readonly Process _ie;
        private StreamWriter _toIde;

        // servers: further COM servers to register beside the toolbar (the assemblies' paths)
        public ToolbarInIE(string html, params string[] servers)
        {
            Directory.CreateDirectory(_dir);
            Page = Path.Combine(_dir, "page.html");
            File.WriteAllText(Page, html);
            foreach (string server in new[] { Build("005_Command") + "OpenScriptToolBar.dll" }.Concat(servers))
                Mono("--register " + Quote(server)).WaitForExit();
            _helper.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _helper.Start();
            _ide.Start();
            _ie = Mono(Quote(Page));
            new Thread(ServeHelper) { IsBackground = true }.Start();
            Socket ide = Accept(_ide);
            NetworkStream stream = new NetworkStream(ide, true);
            _toIde = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            new Thread(() => ReadLines(stream, _fromIde)) { IsBackground = true }.Start();
        }

        public string Page { get; private set; }

        public int ProcessId
        {
            get { return _ie.Id; }
        }

        /// <summary>Sends one line to the toolbar as the IDE does and returns the next line it sends back (null: none).</summary>
        public string Send(string line)
        {
            _toIde.WriteLine(line);
            return Next();
        }

        public void Post(string line)
        {
            _toIde.WriteLine(line);
        }

        public string Next(int timeout = 15000)
        {
            string line;
            return _fromIde.TryTake(out line, timeout) ? line : null;
        }

        public string NextFromHelper(int timeout = 15000)
        {
            string line;
            return _fromHelper.TryTake(out line, timeout) ? line : null;
        }

        /// <summary>A user's action in the browser (stubs/iexplore's action lines: click #id, type #id text, ...).</summary>
        public void Act(string line)
        {
            _ie.StandardInput.WriteLine(line);
        }

        /// <summary>A parameter of a reply line, decoded; null when it has none.</summary>
        public static string Param(string reply, string name)
        {
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(reply ?? "", "<Parameter " + name + "=\"([^\"]*)\" />");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        public static string Build(string project)
        {
            return Path.Combine(Root, project, "bin", Configuration, "net48") + Path.DirectorySeparatorChar;
        }

        private void ServeHelper()
        {
            NetworkStream stream = new NetworkStream(Accept(_helper), true);
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            ReadLines(stream, _fromHelper, line =>
            {
                if (line.Contains("name=\"RegisterHelper\""))
                    writer.WriteLine("<Message name=\"StartConnection\" port=\"" + ((IPEndPoint)_ide.LocalEndpoint).Port + "\"/>");
            });
        }

        private Socket Accept(TcpListener listener)
        {
            IAsyncResult accept = listener.BeginAcceptSocket(null, null);
            if (!accept.AsyncWaitHandle.WaitOne(30000))
                throw new TimeoutException("the toolbar did not connect: " + _ie.StandardError.ReadToEnd());
            return listener.EndAcceptSocket(accept);
        }

        private static void ReadLines(Stream stream, BlockingCollection<string> lines, Action<string> onLine = null)
        {
            try
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                    if (onLine != null)
                        onLine(line);
                }
            }
            catch (IOException)
            {
            }
        }

        private Process Mono(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Quote(Build("stubs/iexplore") + "iexplore.exe") + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = _dir,
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            Process process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            return process;
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        public void Dispose()
        {
            try
            {
                _ie.StandardInput.Close();
                if (!_ie.WaitForExit(10000))
                    _ie.Kill();
            }
            catch (Exception)
            {
            }
            _helper.Stop();
            _ide.Stop();
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
