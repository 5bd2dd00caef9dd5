/*
 * Runs the README's example of the controls library from the project root and checks what it
 * prints. It copies the README lines that follow the build command, up to the closing code fence,
 * strips their two-space list indent, and writes them to a temporary script. The script runs under
 * bash with -e, and the test checks the exit code and the exact lines printed to standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace WaveEngine.Tests.GtkControls
{
    /// <summary>
    /// The README's example of the controls library, run with the README's own commands that
    /// follow its build line (the test build has built the library).
    /// </summary>
    public class ControlsExampleTests
    {
        [Fact]
        public void TheReadmeExamplePrintsTheSelectionBeforeAndAfterItsPickAndThePeakKey()
        {
            // tests/bin/<configuration>/net48/ -> the project's root
            string root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Parent.Parent.Parent.FullName;
            var readme = File.ReadAllLines(Path.Combine(root, "README.md"));
            // The match must be exact, indent included. If the line is absent, IndexOf returns -1
            // and the script starts from the README's first line.
            int build = Array.IndexOf(readme, "  dotnet build WaveEditor.GTK.Controls/WaveEditor.GTK.Controls.csproj");
            string script = Path.GetTempFileName();
            // The code block sits inside a list item, so both its lines and its closing fence are
            // indented by two spaces; TakeWhile stops at that indented fence.
            File.WriteAllLines(script, readme.Skip(build + 1).TakeWhile(l => l != "  ```").Select(l => l.StartsWith("  ") ? l.Substring(2) : l));

            // With -e, bash stops at the first failing command, so any failure in the example
            // shows up as a non-zero exit code.
            var info = new ProcessStartInfo("bash", "-e \"" + script + "\"")
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            string output;
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child process while the test waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            File.Delete(script);
            // Empty entries are dropped, so a trailing newline adds no element; any other extra
            // line fails the comparison.
            Assert.Equal(
                new[] { "Selected: Linux", "Selected: Linux, Android", "Peak key: Point: (0.5, 0.75); In: Point: (0.25, 1); Out: Point: (0.75, 0.5)" },
                output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
