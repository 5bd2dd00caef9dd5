/*
 * Starts the example program under mono as a child process and gathers its standard output and
 * error into one shared buffer. It drives the program with synthetic key presses through XTest
 * until the program prints that Space was pressed. It then sends Escape and expects the process to
 * end on its own, with exit code 0, within 15 seconds. XTest.Type opens its own display connection
 * for each key, so it needs nothing beyond a reachable X display.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace WaveEngine.Tests.Adapter
{
    /// <summary>
    /// The example program runs in its OpenGL window on the test's X display; keys typed into the
    /// window (through the X server's XTEST extension) reach the game through the adapter's
    /// input manager.
    /// </summary>
    public class ExampleProgramTests
    {
        [Fact]
        public void KeysTypedInTheWindowReachTheGameAndEscapeExits()
        {
            var output = new StringBuilder();
            // The example executable must sit beside the test assembly.
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WaveEngine.Adapter.Example.exe");
            var start = new ProcessStartInfo("mono", "\"" + program + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = Process.Start(start))
            {
                // Both handlers run on reader threads, so every append to the buffer and every
                // read of it takes a lock on it.
                process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.BeginOutputReadLine();
                process.ErrorDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.BeginErrorReadLine();

                // The window takes a moment to open: type Space until the game reports it.
                var deadline = DateTime.UtcNow.AddSeconds(30);
                // The loop ends on whichever comes first: the message appears, 30 seconds pass, or
                // the process exits. Each round takes about 600 ms, 100 ms of key hold plus 500 ms
                // of sleep.
                while (!Contains(output, "Space pressed") && DateTime.UtcNow < deadline && !process.HasExited)
                {
                    XTest.Type("space");
                    Thread.Sleep(500);
                }

                XTest.Type("Escape");
                // If the process is still running after 15 seconds it is killed, and exited stays
                // false, which fails the assertion below.
                bool exited = process.WaitForExit(15000);
                if (!exited)
                {
                    process.Kill();
                }

                // The collected output is the failure message, so a missing Space line shows what
                // the program printed instead.
                Assert.True(Contains(output, "Space pressed"), output.ToString());
                Assert.True(exited, "the program did not exit on Escape");
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static bool Contains(StringBuilder output, string text)
        {
            lock (output)
            {
                return output.ToString().Contains(text);
            }
        }

        /// <summary>
        /// Key presses through the X server's test extension, with the pointer over the middle of
        /// the screen, where the window opens.
        /// </summary>
        private static class XTest
        {
            public static void Type(string keyName)
            {
                // A null name makes Xlib use the DISPLAY environment variable, and a zero handle
                // means no display was reached, so the test fails here.
                IntPtr display = XOpenDisplay(null);
                Assert.NotEqual(IntPtr.Zero, display);
                try
                {
                    int screen = XDefaultScreen(display);
                    // The pointer moves to the screen centre first so the key event lands in the
                    // window that opened there.
                    XTestFakeMotionEvent(display, screen, XDisplayWidth(display, screen) / 2, XDisplayHeight(display, screen) / 2, 0);
                    uint keycode = XKeysymToKeycode(display, XStringToKeysym(keyName));
                    // The key is pressed, flushed so the server receives it, held for 100 ms, then
                    // released and flushed again. Without the flushes the events could stay in
                    // Xlib's output buffer.
                    XTestFakeKeyEvent(display, keycode, true, 0);
                    XFlush(display);
                    Thread.Sleep(100);
                    XTestFakeKeyEvent(display, keycode, false, 0);
                    XFlush(display);
                }
                finally
                {
                    // The connection is closed even when an assertion or a native call throws.
                    XCloseDisplay(display);
                }
            }

            [DllImport("libX11.so.6")]
            private static extern IntPtr XOpenDisplay(string name);

            [DllImport("libX11.so.6")]
            private static extern int XCloseDisplay(IntPtr display);

            [DllImport("libX11.so.6")]
            private static extern int XDefaultScreen(IntPtr display);

            [DllImport("libX11.so.6")]
            private static extern int XDisplayWidth(IntPtr display, int screen);

            [DllImport("libX11.so.6")]
            private static extern int XDisplayHeight(IntPtr display, int screen);

            [DllImport("libX11.so.6")]
            private static extern IntPtr XStringToKeysym(string name);

            [DllImport("libX11.so.6")]
            private static extern uint XKeysymToKeycode(IntPtr display, IntPtr keysym);

            [DllImport("libX11.so.6")]
            private static extern int XFlush(IntPtr display);

            /// <summary>
            /// Every call passes a delay of 0, so each event takes effect at once.
            /// </summary>
            [DllImport("libXtst.so.6")]
            private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, ulong delay);

            [DllImport("libXtst.so.6")]
            private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);
        }
    }
}
