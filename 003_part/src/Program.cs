/*
 * Entry point: given a WSDL location and an output directory as the first two arguments, it runs
 * the parser; with fewer arguments it exits.
 */
namespace DotNetParser
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                return;
            }
            string filename = args[0];
            string outputDir = args[1];

            Parser parser = new Parser();
            parser.Execute(filename, outputDir);
        }
    }
}
