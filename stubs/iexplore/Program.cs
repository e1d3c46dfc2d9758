// Stands in for Internet Explorer's program (iexplore.exe): open a page with the registered toolbars and play a user's actions.
namespace IEStandIn
{
    using System;
    using System.IO;

    internal static class Program
    {
        // usage: iexplore.exe PAGE [ACTIONS]   (actions from the file, else from standard input)
        //        iexplore.exe --register ASSEMBLY | --unregister ASSEMBLY
        private static int Main(string[] args)
        {
            try
            {
                Registration.WriteBrowserValues();
                if (args.Length == 2 && args[0] == "--register")
                {
                    Registration.Register(args[1]);
                    return 0;
                }
                if (args.Length == 2 && args[0] == "--unregister")
                {
                    Registration.Unregister(args[1]);
                    return 0;
                }
                if (args.Length < 1 || args[0].StartsWith("--"))
                {
                    Console.Error.WriteLine("usage: mono iexplore.exe PAGE [ACTIONS] | --register ASSEMBLY | --unregister ASSEMBLY");
                    return 2;
                }
                InternetExplorer.Open(args[0]);
                using (TextReader actions = args.Length > 1 ? File.OpenText(args[1]) : Console.In)
                    InternetExplorer.Run(actions);
                InternetExplorer.CloseAll();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("iexplore: " + (e.InnerException ?? e));
                Environment.Exit(1);
            }
            // the toolbar's own threads do not keep the process once its windows are closed
            Environment.Exit(0);
            return 0;
        }
    }
}
