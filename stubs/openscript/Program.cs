// Stand-in for the OpenScript IDE and its helper service: it answers the toolbar's RegisterHelper on the helper port
// with StartConnection, accepts the toolbar's IDE connection, sends the lines of a script (a line that starts with
// "helper: " on the helper-service connection instead) and prints every line back.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OpenScriptStandIn
{
    class Program
    {
        const string HelperPrefix = "helper: ";
        static readonly object Out = new object();
        static int _received;
        static StreamWriter _helperWriter;

        // usage: openscript.exe SCRIPT [WAIT_MS] ; the helper port is HELPER_SERVICE_PORT or 7979.
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono openscript.exe SCRIPT [WAIT_MS]");
                return 2;
            }
            string[] script = File.ReadAllLines(args[0]);
            int wait = args.Length > 1 ? int.Parse(args[1]) : 2000;
            int helperPort = int.Parse(Environment.GetEnvironmentVariable("HELPER_SERVICE_PORT") ?? "7979");

            TcpListener ide = new TcpListener(IPAddress.Loopback, 0);
            ide.Start();
            int idePort = ((IPEndPoint)ide.LocalEndpoint).Port;
            TcpListener helper = new TcpListener(IPAddress.Loopback, helperPort);
            helper.Start();
            Print("listening: helper service on " + helperPort + ", IDE on " + idePort);
            new Thread(() => ServeHelper(helper, idePort)) { IsBackground = true }.Start();

            using (TcpClient client = ide.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                Thread reader = new Thread(() => ReadLines(stream, ""));
                reader.IsBackground = true;
                reader.Start();
                Print("connected: toolbar");
                foreach (string line in script)
                {
                    if (line.Trim().Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    int before = _received;
                    Print(">> " + line);
                    if (line.StartsWith(HelperPrefix))
                    {
                        _helperWriter.WriteLine(line.Substring(HelperPrefix.Length));
                    }
                    else
                    {
                        writer.WriteLine(line);
                    }
                    WaitQuiet(before, wait);
                }
                // keep printing what the toolbar sends (recorded actions) until it disconnects
                reader.Join();
            }
            return 0;
        }

        // waits until a reply has come and the toolbar has been quiet for a moment, or until WAIT_MS has passed
        static void WaitQuiet(int before, int wait)
        {
            DateTime end = DateTime.Now.AddMilliseconds(wait);
            int seen = before;
            DateTime last = DateTime.Now;
            while (DateTime.Now < end)
            {
                Thread.Sleep(50);
                if (_received != seen)
                {
                    seen = _received;
                    last = DateTime.Now;
                }
                else if (seen != before && (DateTime.Now - last).TotalMilliseconds > 300)
                {
                    return;
                }
            }
        }

        static void ServeHelper(TcpListener helper, int idePort)
        {
            while (true)
            {
                TcpClient client = helper.AcceptTcpClient();
                new Thread(() =>
                {
                    NetworkStream stream = client.GetStream();
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    _helperWriter = writer;
                    ReadLines(stream, HelperPrefix, line =>
                    {
                        if (line.Contains("name=\"RegisterHelper\""))
                        {
                            writer.WriteLine("<Message name=\"StartConnection\" port=\"" + idePort + "\"/>");
                        }
                    });
                }) { IsBackground = true }.Start();
            }
        }

        static void ReadLines(Stream stream, string prefix, Action<string> handle = null)
        {
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Print(prefix + line);
                    Interlocked.Increment(ref _received);
                    if (handle != null)
                    {
                        handle(line);
                    }
                }
            }
            catch (IOException)
            {
            }
            if (prefix.Length == 0)
            {
                Print("disconnected: toolbar");
            }
        }

        static void Print(string line)
        {
            lock (Out)
            {
                Console.WriteLine(line);
            }
        }
    }
}
