/*
 * The first test runs the built xlast2c.exe under mono as a child process, with the repository's
 * stubs folder first on PATH. The cmd.EXE found there prints its command line, which must contain
 * both paths, the hex argument and config.xml. The second test calls Main in-process without
 * creating xdk.cmd and expects exit code 1 and the path message.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// -xb1, which starts the command interpreter: stubs/cmd.EXE stands in for it.
    /// </summary>
    public class Xb1Tests : ExampleRun
    {
        [Fact]
        public void Xb1StartsTheToolThroughTheInterpreter()
        {
            // Both files exist but are empty.
            File.WriteAllText(Temp("xdk.cmd"), "");
            File.WriteAllText(Temp("package.xml"), "");
            // Run as the README says, so that the stand-in's output can be read.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" -xb1 \"{2}\" \"{3}\" 0x12345678 config.xml",
                Path.Combine(BinDir, "xlast2c.exe"), ExampleXlast, Temp("xdk.cmd"), Temp("package.xml")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // Putting stubs first means that folder's cmd.EXE is found before any other on PATH.
            start.EnvironmentVariables["PATH"] = Path.Combine(Path.GetDirectoryName(ExampleDir), "stubs") + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            Process process = Process.Start(start);
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the child while the test waits on it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Equal(0, process.ExitCode);
            Assert.Contains(string.Format("cmd.EXE /c {0} {1} 0x12345678 config.xml", Temp("xdk.cmd"), Temp("package.xml")), output);
        }

        [Fact]
        public void MissingXdkPathFails()
        {
            File.WriteAllText(Temp("package.xml"), "");
            string output;

            Assert.Equal(1, Run(out output, ExampleXlast, "-xb1", Temp("xdk.cmd"), Temp("package.xml"), "0x12345678", "config.xml"));
            Assert.Contains(string.Format("XDK Path: \"{0}\" did not exist.", Temp("xdk.cmd")), output);
        }
    }
}
