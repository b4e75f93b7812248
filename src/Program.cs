/*
 * Parses the command line into a resource directory and output flags, builds a ResxLoader over a
 * file reader and the database, SQL file and console writers, and returns 0 when LoadResources
 * reports success and 1 otherwise. Every writer is built whatever the flags are, with empty
 * strings for options not given, and the flags passed to LoadResources pick which outputs run.
 */
using System;

namespace Installer.InstallTools.Internationalization
{
    /// <summary>
    /// The start: joins the reader and the three writers, and loads the resources to the chosen outputs.
    /// </summary>
    public static class Program
    {
        private const string c_Usage = "Usage: ResxLoader.exe <resourceDirectory> [-console] [-sqlfile <outputFile>] [-database <connectionString> <database>]";

        public static int Main(string[] args)
        {
            bool outputToConsole = false;
            bool outputToSqlFile = false;
            bool outputToDatabase = false;
            string outputFile = string.Empty;
            string connectionString = string.Empty;
            string database = string.Empty;
            bool argumentsValid = args.Length > 0;

            // Options start after the directory in args[0]. A repeated option overrides its
            // earlier values. A -sqlfile or -database missing its arguments makes the whole line
            // invalid, so 'dir -sqlfile' prints the usage.
            for (int i = 1; argumentsValid && i < args.Length; ++i)
            {
                if (args[i] == "-console")
                {
                    outputToConsole = true;
                }
                else if (args[i] == "-sqlfile" && i + 1 < args.Length)
                {
                    outputToSqlFile = true;
                    outputFile = args[++i];
                }
                else if (args[i] == "-database" && i + 2 < args.Length)
                {
                    outputToDatabase = true;
                    connectionString = args[++i];
                    database = args[++i];
                }
                else
                {
                    argumentsValid = false;
                }
            }

            if (!argumentsValid)
            {
                Console.WriteLine(c_Usage);
                return 1;
            }

            ResxLoader loader = new ResxLoader(new ResxFileReader(),
                new DatabaseResxWriter(connectionString, database),
                new FileResxWriter(new DbLoaderResxDataFormatter(), outputFile),
                new ConsoleResxWriter(new DescriptiveResxDataFormatter()));

            return loader.LoadResources(args[0], outputToDatabase, outputToSqlFile, outputToConsole) ? 0 : 1;
        }
    }
}
