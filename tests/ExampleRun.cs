using System;
using System.IO;
using Xunit;

// Main swaps the console and the trace listeners, and AtlasXmlWriter keeps a static flag.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace xlast2c.Tests
{
    /// <summary>
    /// Runs the program's Main on the example into a temporary folder of each test's own.
    /// </summary>
    public abstract class ExampleRun : IDisposable
    {
        protected static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string ExampleDir = FindExampleDir();
        protected static readonly string ExampleXlast = Path.Combine(ExampleDir, "game.xlast");
        protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "xlast2c-" + Guid.NewGuid().ToString("N"));

        protected ExampleRun()
        {
            Directory.CreateDirectory(TempDir);
        }

        public void Dispose()
        {
            Directory.Delete(TempDir, true);
        }

        private static string FindExampleDir()
        {
            for (string dir = BinDir; dir != null; dir = Path.GetDirectoryName(dir))
            {
                if (File.Exists(Path.Combine(dir, "example", "game.xlast")))
                {
                    return Path.Combine(dir, "example");
                }
            }
            throw new DirectoryNotFoundException("example/game.xlast");
        }

        protected string Temp(string name)
        {
            return Path.Combine(TempDir, name);
        }

        /// <summary>
        /// Main's exit code; what it printed to standard output and error goes to output.
        /// Standard input is empty.
        /// </summary>
        protected static int Run(out string output, params string[] args)
        {
            TextWriter stdout = Console.Out, stderr = Console.Error;
            TextReader stdin = Console.In;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            Console.SetError(captured);
            Console.SetIn(new StringReader(""));
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
                Console.SetIn(stdin);
                output = captured.ToString();
            }
        }

        /// <summary>
        /// Runs Main on the example and returns the text of the file it wrote.
        /// </summary>
        protected string RunAndRead(string writtenFile, params string[] options)
        {
            string[] args = new string[options.Length + 1];
            args[0] = ExampleXlast;
            options.CopyTo(args, 1);
            string output;
            Assert.Equal(0, Run(out output, args));
            return File.ReadAllText(Temp(writtenFile));
        }
    }
}
