/*
 * Captures console output by becoming Console.Out, echoing each forwarded piece of text to the
 * saved previous writer as its own line until Release restores that writer.
 */
using System;
using System.IO;

namespace WaveEditor.Core
{
    public class ConsoleRedirectWriter : RedirectWriter
    {
        private TextWriter consoleTextWriter;

        public ConsoleRedirectWriter()
        {
            this.consoleTextWriter = Console.Out;
            Console.SetOut(this);
            this.OnWrite += (text) => this.consoleTextWriter.WriteLine(text);
        }

        /// <summary>
        /// Reset the console output
        /// </summary>
        public void Release()
        {
            Console.SetOut(this.consoleTextWriter);
        }
    }
}
