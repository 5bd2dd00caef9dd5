/*
 * Starts hidden child processes with redirected output, all using the directory this assembly was
 * loaded from as their working directory. It uses these to grant read and execute permission on a
 * file with chmod. Output and error lines from chmod are echoed to the console with a prefix
 * naming the arguments, and the call blocks until the process exits.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WaveEditor.Exporter.Utils
{
    static class ProcessHelper
    {
        /// <summary>
        /// The directory holding this assembly (where it was loaded from, not a shadow copy of it),
        /// used as the working directory for every started process.
        /// </summary>
        public static readonly string WORKING_DIRECTORY;

        const string CHMODEXECUTABLE = "chmod";

        static ProcessHelper()
        {
            // CodeBase is a URI, so LocalPath turns it into a file system path before the
            // directory is taken.
            var location = new Uri(typeof(ProcessHelper).Assembly.CodeBase).LocalPath;
            WORKING_DIRECTORY = Path.GetDirectoryName(location);
        }

        public static int SetExecutionPermissions(String binaryPath)
        {
            // The a+xr mode adds read and execute permission for the owner, the group and others.
            string arguments = "a+xr " + QuoteArgument(binaryPath);

            using (var process = Process.Start(CreateProcessStartInfo(CHMODEXECUTABLE, arguments)))
            {
                process.EnableRaisingEvents = true;
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.OutputDataReceived += (sender, ev) =>
                {
                    string data = ev.Data;
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        Console.WriteLine("[chmod " + arguments + " OUTPUT]: " + data);
                    }
                };
                process.ErrorDataReceived += (sender, ev) =>
                {
                    string data = ev.Data;
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        Console.WriteLine("[chmod " + arguments + " ERROR]: " + data);
                    }
                };

                // Blocks until chmod ends; the asynchronous reads are then cancelled before the
                // exit code is read.
                process.WaitForExit();

                process.CancelErrorRead();
                process.CancelOutputRead();

                int exitCode = process.ExitCode;

                // Only negative exit codes throw; zero and positive codes are returned for the
                // caller to inspect.
                if (exitCode < 0)
                {
                    throw new System.InvalidOperationException(string.Format("Error setting permissions on {0}. ExitCode: {1}", binaryPath, exitCode));
                }

                return exitCode;
            }
        }

        /// <summary>
        /// Escapes backslashes first, then quotes, and wraps the result in quotes, so a"b becomes
        /// "a\"b". A null argument is treated as empty and gives just a pair of quotes.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            string value = argument ?? string.Empty;
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        public static ProcessStartInfo CreateProcessStartInfo(string filename, string arguments)
        {
            // Redirecting the standard streams requires UseShellExecute to be false. The window is
            // hidden and the working directory is fixed to the assembly folder.
            return new ProcessStartInfo()
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = WORKING_DIRECTORY,
                FileName = filename,
                Arguments = arguments
            };
        }
    }
}
