using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using Installer.InstallTools.Internationalization;
using Installer.InstallTools.Internationalization.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.InstallTools.Internationalization.Tests
{
    /// <summary>
    /// Runs the jobs through Program.Main on a tree of a neutral file and a culture file in a subfolder.
    /// Run with MONO_IOMAP=all, so the log lands in Logs/ under the working folder.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A GUID-named folder under the temp path, so each test instance (xUnit creates one per
        /// test) starts from its own files.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "ResxLoaderTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Doubled braces keep {0} for a later Format with the file name, while today's short date
        /// is filled in now, so each expected description differs only by file name.
        /// </summary>
        private readonly string m_Description = string.Format("Imported resources from {{0}} on {0:d}", DateTime.Today);

        public JobTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Root, "Sub"));
            WriteResx(Path.Combine(m_Root, "Strings.resx"), "Hello", "Don't go");
            WriteResx(Path.Combine(m_Root, "Sub", "Strings.fr-FR.resx"), "Bonjour", "L'été");
        }

        [Fact]
        public void ConsoleListsEveryEntryBetweenHeaderAndFooter()
        {
            string output;
            string log;

            Assert.Equal(0, Run(out output, out log, m_Root, "-console"));

            string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Resources Strings", lines[0]);
            Assert.Equal("==End of Resources==", lines.Last());
            // ResxFileName carries the full path under m_Root, while the description carries only
            // the bare file name.
            Assert.Equal(string.Format("ResxFileName: '{0}', LanguageSpecifier: '', ResourceSetName: 'Strings', ResourceSetDescription: '{1}', ResourceKeyName: 'Greeting', ResourceKeyComment: 'Shown first', LocalizedValue: 'Hello'",
                Path.Combine(m_Root, "Strings.resx"), string.Format(m_Description, "Strings.resx")), lines[2]);
            Assert.Contains("LanguageSpecifier: 'fr-FR', ResourceSetName: 'Strings'", lines[5]);
            Assert.Equal(7, lines.Length);
        }

        [Fact]
        public void SqlFileHoldsOneExecLinePerEntryAndIsReplaced()
        {
            string output;
            string log;
            string script = Path.Combine(m_Root, "out", "new", "script.sql");

            // Two runs into folders that do not exist yet check that the path is created and that
            // the second run replaces the script instead of appending, since exactly four lines
            // are expected.
            Assert.Equal(0, Run(out output, out log, m_Root, "-sqlfile", script));
            Assert.Equal(0, Run(out output, out log, m_Root, "-sqlfile", script));

            // Single quotes inside values are doubled in the expected lines ('Don''t go'), and
            // only the value takes the N prefix.
            string exec = "EXEC [Internationalization].[WriteLocalizedString] '{0}', 'Strings', '{1}', '{2}', '{3}', N'{4}'";
            string neutral = string.Format(m_Description, "Strings.resx");
            string french = string.Format(m_Description, "Strings.fr-FR.resx");
            Assert.Equal(new[]
            {
                string.Format(exec, "", neutral, "Greeting", "Shown first", "Hello"),
                string.Format(exec, "", neutral, "Farewell", "", "Don''t go"),
                string.Format(exec, "fr-FR", french, "Greeting", "Shown first", "Bonjour"),
                string.Format(exec, "fr-FR", french, "Farewell", "", "L''été"),
            }, File.ReadAllLines(script));
        }

        [Fact]
        public void FailuresReturnOneAndLogTheirCause()
        {
            string output;
            string log;
            string empty = Path.Combine(m_Root, "Empty");
            Directory.CreateDirectory(empty);

            Assert.Equal(1, Run(out output, out log, Path.Combine(m_Root, "Missing"), "-console"));
            Assert.Contains("DirectoryNotFoundException", log);
            Assert.Contains("Missing", log);

            // An empty string after -sqlfile still passes Main's argument check, so this failure
            // is reported past Main and shows up in the log.
            Assert.Equal(1, Run(out output, out log, m_Root, "-sqlfile", ""));
            Assert.Contains("Output file name must be supplied", log);

            Assert.Equal(1, Run(out output, out log, m_Root, "-database", "", "Localization"));
            Assert.Contains("Connection string must be supplied", log);

            // An empty folder is not a failure: the run returns 0, logs that nothing was found and
            // prints no resource header.
            Assert.Equal(0, Run(out output, out log, empty, "-console"));
            Assert.Contains("found no resources", log);
            Assert.DoesNotContain("Resources Strings", output);

            // With no arguments, Main prints the usage line to the console and returns 1 before
            // any loader is built.
            Assert.Equal(1, Run(out output, out log));
            Assert.StartsWith("Usage:", output);
        }

        [Fact]
        public void DatabaseJobInsertsThenUpdatesRowsInTheStandIn()
        {
            string output;
            string log;
            // Port 0 lets the system pick a free port, which is read back through Port for the
            // connection string.
            SqlServerStandIn server = new SqlServerStandIn(0);
            server.Start();
            string connectionString = string.Format("Server=127.0.0.1,{0};User ID=loader;Password=loader", server.Port);

            try
            {
                Assert.Equal(0, Run(out output, out log, m_Root, "-database", connectionString, "Localization"));
                // Only the French greeting changes, so the second run must update that row. The
                // count stays at four because rows are keyed by language, resource set and key.
                WriteResx(Path.Combine(m_Root, "Sub", "Strings.fr-FR.resx"), "Salut", "L'été");
                Assert.Equal(0, Run(out output, out log, m_Root, "-database", connectionString, "Localization"));

                IList<string[]> rows = server.GetRows("Localization");
                Assert.Equal(4, rows.Count);
                Assert.Contains(rows, row => row.SequenceEqual(new[] { "fr-FR", "Strings", string.Format(m_Description, "Strings.fr-FR.resx"), "Greeting", "Shown first", "Salut" }));
                Assert.Contains(rows, row => row[0] == "" && row[3] == "Farewell" && row[5] == "Don't go");
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void DatabaseJobLogsAConnectionError()
        {
            string output;
            string log;
            // A listener is started and stopped only to obtain a free port, so nothing is
            // listening there when the loader connects, and Connect Timeout=2 keeps the failure
            // short.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.Equal(1, Run(out output, out log, m_Root, "-database", string.Format("Server=127.0.0.1,{0};User ID=loader;Password=loader;Connect Timeout=2", port), "Localization"));
            Assert.Contains("Error opening connection to database", log);
            Assert.Contains("SqlException", log);
        }

        [Fact]
        public void ParseFileNameSplitsResourceSetAndLanguage()
        {
            string resourceSetName;
            string languageSpecifier;
            ResxFileReader reader = new ResxFileReader();

            reader.ParseFileName("Strings.resx", out resourceSetName, out languageSpecifier);
            Assert.Equal(new[] { "Strings", "" }, new[] { resourceSetName, languageSpecifier });

            reader.ParseFileName("Strings.fr-FR.resx", out resourceSetName, out languageSpecifier);
            Assert.Equal(new[] { "Strings", "fr-FR" }, new[] { resourceSetName, languageSpecifier });

            reader.ParseFileName("Strings.de.resx", out resourceSetName, out languageSpecifier);
            Assert.Equal(new[] { "Strings", "de" }, new[] { resourceSetName, languageSpecifier });
        }

        private static void WriteResx(string path, string greeting, string farewell)
        {
            using (ResXResourceWriter writer = new ResXResourceWriter(path))
            {
                // Greeting is written through ResXDataNode so it can carry a comment. Farewell has
                // none, which shows up as an empty comment in every output.
                writer.AddResource(new ResXDataNode("Greeting", greeting) { Comment = "Shown first" });
                writer.AddResource("Farewell", farewell);
            }
        }

        /// <summary>
        /// Runs Main, catching what it prints and what it adds to today's log file.
        /// </summary>
        private static int Run(out string output, out string log, params string[] args)
        {
            // A path relative to the working folder, named by today's date as MM_dd_yy. The log
            // checks only work if the logger writes to this same file.
            string logFile = Path.Combine("Logs", string.Format("Log_{0:MM_dd_yy}.txt", DateTime.Today));
            // The log's length before the call, so only bytes added by this run are decoded
            // afterwards. A log that does not exist yet counts as 0.
            int logLength = File.Exists(logFile) ? File.ReadAllBytes(logFile).Length : 0;
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);

            // The finally block restores Console.Out and fills both outs even if Main throws, so
            // later tests do not keep writing into this StringWriter.
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
                byte[] logBytes = File.Exists(logFile) ? File.ReadAllBytes(logFile) : new byte[0];
                log = Encoding.UTF8.GetString(logBytes, logLength, logBytes.Length - logLength);
            }
        }
    }
}
